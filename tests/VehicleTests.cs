/*
 * Renders vehicles, implement sections and sprayer output in a map window and checks pixel colours
 * at chosen map points. It also tests how Transform.Apply composes a child pose with its parent.
 * The Background, Blue and At helpers are shared with NavigationTests.
 */
using System.Numerics;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Xunit;

namespace Mapa3DLight.Tests;

public class VehicleTests
{
    /// <summary>
    /// RGB triples in the same form as the values map.Pixel returns, so they can be compared
    /// directly.
    /// </summary>
    internal static readonly (byte, byte, byte) Background = (51, 51, 51);
    internal static readonly (byte, byte, byte) Blue = (0, 0, 255);

    internal static Transform At(float x, float y)
    {
        // Places a pose at (x, y) on the ground plane with no rotation and unit scale.
        return new Transform(new Vector3(x, y, 0), Quaternion.Identity, Vector3.One);
    }

    [Fact]
    public Task BasicoDrawsTheVisibleVehiclesAndTheirSectionsByState() => MapWindow.Run(async map =>
    {
        map.IMapa.SetGraphicsType(GraphicsType.Basico);
        map.IMapa.SetVehicle(1, At(3, 2), true);
        // Section states are paired with transforms by index: the one at -1 is on and the one at
        // +1 is off.
        map.IMapa.SetImplement(1, 1, new[] { At(-1, 0), At(1, 0) }, new[] { true, false }, true);
        map.IMapa.SetVehicle(2, At(-10, 0), false);
        await map.NextFrame();

        // The vehicle is at (3, 2), so (2.5, 3) is the blue spot at offset (-0.5, 1).
        Assert.Equal(Blue, map.Pixel(map.ToPixel(2.5f, 3)));
        // Each section is a unit quad behind its place in the vehicle's frame.
        Assert.Equal((0, 255, 0), map.Pixel(map.ToPixel(2, 1.5f)));
        // The section placed at +1 is off, so its quad at (4, 1.5) is drawn red, while the one at
        // -1 is drawn green.
        Assert.Equal((255, 0, 0), map.Pixel(map.ToPixel(4, 1.5f)));
        // Vehicle 2 was set invisible, so the spot where its arrow would be stays background.
        Assert.Equal(Background, map.Pixel(map.ToPixel(-10.5f, 1)));
    });

    [Fact]
    public Task PulverizadorSpraysBehindTheNozzlesOfTheVehicleWhereverItGoes() => MapWindow.Run(async map =>
    {
        map.IMapa.SetGraphicsType(GraphicsType.Pulverizador);
        map.IMapa.SetVehicle(1, At(5, 8), true);
        // Ten frames are rendered so the spray has time to build up behind the nozzles before it
        // is counted.
        for (int i = 0; i < 10; i++)
            await map.NextFrame();

        Assert.Equal((241, 121, 24), map.Pixel(map.ToPixel(5, 11)));
        Assert.True(SprayPixels(map, 5, 8) > 1000);
        Assert.Equal(0, SprayPixels(map, 0, 0));

        // After the vehicle moves, spray appears at the new place and none remains at the old one.
        map.IMapa.SetVehicle(1, At(-5, -4), true);
        await map.NextFrame();

        Assert.True(SprayPixels(map, -5, -4) > 1000);
        Assert.Equal(0, SprayPixels(map, 5, 8));
    });

    [Fact]
    public void ApplyPlacesAChildInItsRotatedTranslatedParent()
    {
        Transform parent = new Transform(new Vector3(5, 5, 0), Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathF.PI / 2), Vector3.One);
        Transform child = new Transform(new Vector3(0, -1, 0), Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathF.PI / 2), Vector3.One);

        Transform placed = child.Apply(parent);

        // Rotating (0, -1) a quarter turn about Z gives (1, 0), and adding the parent's (5, 5)
        // gives (6, 5, 0).
        Assert.True(Vector3.Distance(new Vector3(6, 5, 0), placed.Position) < 1e-5f);
        // The child's own turn comes first, then the parent's.
        Vector3 point = new Vector3(1, 2, 3);
        Vector3 expected = Vector3.Transform(point, child.ToMatrix() * parent.ToMatrix());
        Assert.True(Vector3.Distance(expected, Vector3.Transform(point, placed.ToMatrix())) < 1e-5f);
        // ApplyPoint must agree with transforming the point by the combined matrix.
        Assert.True(Vector3.Distance(expected, placed.ApplyPoint(point)) < 1e-5f);
    }

    /// <summary>
    /// The pixels lighter than the background in the band behind the boom of a sprayer at x, y.
    /// </summary>
    private static int SprayPixels(MapWindow map, float x, float y)
    {
        int count = 0;
        // Steps of 0.1 give about 221 by 51 samples over a 22-by-5 band from 6 to 1 units behind
        // the vehicle. Because the float steps accumulate error, the exact count at each edge can
        // vary.
        for (float dx = -11; dx <= 11; dx += 0.1f)
            for (float dy = -6; dy <= -1; dy += 0.1f)
                count += map.Pixel(map.ToPixel(x + dx, y + dy)).R > Background.Item1 ? 1 : 0;
        return count;
    }
}
