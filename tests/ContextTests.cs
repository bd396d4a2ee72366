/*
 * Draws a vehicle and a filled square, keeps two pixels from the frame, then takes the control out
 * of its window and puts it back; after the next frame both pixels must be unchanged and the
 * control must return the same IMapa3DLight object.
 */
using Solribex.Apresentacao.Mapa3DLight.Avalonia;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Xunit;
using static Mapa3DLight.Tests.LayerTests;
using static Mapa3DLight.Tests.VehicleTests;

namespace Mapa3DLight.Tests;

public class ContextTests
{
    [Fact]
    public Task TheMapComesBackWhenTheControlReturnsToItsWindow() => MapWindow.Run(async map =>
    {
        IMapa3DLight mapa = map.IMapa;
        mapa.SetGraphicsType(GraphicsType.Basico);
        mapa.SetVehicle(1, At(3, 2), true);
        mapa.AddPolygon(Square(-15, 0, 10), 5);
        await map.NextFrame();
        // (-10, 5) is the centre of the square from -15 to -5 and 0 to 10.
        var before = (map.Pixel(map.ToPixel(2.5f, 3)), map.Pixel(map.ToPixel(-10, 5)));
        Assert.Equal(Blue, before.Item1);
        Assert.NotEqual(Background, before.Item2);

        // Setting the content to null removes the control from the window, and setting it again
        // adds it back, so the map has to draw its shapes again after that.
        map.Window.Content = null;
        map.Window.Content = map;
        await map.NextFrame();

        Assert.Equal(before, (map.Pixel(map.ToPixel(2.5f, 3)), map.Pixel(map.ToPixel(-10, 5))));
        Assert.Same(mapa, map.IMapa);
    });
}
