/*
 * Drives a map window with simulated pointer input and window resizing, and checks the outcome
 * either through the map's Click event or through pixel colours read back from rendered frames.
 * The tests share the vehicle colours and the At helper with VehicleTests through a static import.
 */
using System.Numerics;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Xunit;
using static Mapa3DLight.Tests.VehicleTests;

namespace Mapa3DLight.Tests;

public class NavigationTests
{
    [Fact]
    public Task APressTellsTheMapPointUnderIt() => MapWindow.Run(async map =>
    {
        // Stays null unless a Click is raised, so the NotNull check fails when the press and
        // release produce no click.
        Vector2? clicked = null;
        map.IMapa.Click += point => clicked = point;

        // Pressing and releasing on the same pixel with no move in between counts as a click, and
        // the reported point should convert back to (5, 2) within 1e-4.
        map.Press(map.ToPixel(5, 2));
        map.Release(map.ToPixel(5, 2));

        Assert.NotNull(clicked);
        Assert.True(Vector2.Distance(new Vector2(5, 2), clicked.Value) < 1e-4f, $"{clicked}");
        await Task.CompletedTask;
    });

    [Fact]
    public Task DraggingMovesTheMapWithThePointer() => MapWindow.Run(async map =>
    {
        map.IMapa.SetGraphicsType(GraphicsType.Basico);
        map.IMapa.SetVehicle(1, new Transform(), true);
        // With the vehicle at the origin, (-0.5, 1) is a spot the Basico vehicle paints blue, as
        // the Basico test checks at the same offset from (3, 2).
        Vector2 arrow = map.ToPixel(-0.5f, 1);
        Vector2 delta = new Vector2(60, -40);

        map.Press(map.ToPixel(0, 0));
        // The drag is split into two moves so the map follows each step. The total move of (60,
        // -40) pixels should shift the drawing by exactly that many pixels.
        map.Move(map.ToPixel(0, 0) + delta / 2);
        map.Move(map.ToPixel(0, 0) + delta);
        map.Release(map.ToPixel(0, 0) + delta);
        await map.NextFrame();

        Assert.Equal(Blue, map.Pixel(arrow + delta));
        Assert.Equal(Background, map.Pixel(arrow));
    });

    [Fact]
    public Task AResizedMapKeepsItsScaleAndFillsTheControl() => MapWindow.Run(async map =>
    {
        map.IMapa.SetGraphicsType(GraphicsType.Basico);
        map.IMapa.SetVehicle(1, At(5, 0), true);
        await map.NextFrame();
        // Pixel offset of the blue spot from the frame centre, measured before resizing.
        Vector2 fromCenter = map.ToPixel(4.5f, 1) - new Vector2(map.FrameWidth / 2f, map.FrameHeight / 2f);
        Assert.Equal(Blue, map.Pixel(map.ToPixel(4.5f, 1)));

        map.Window.Width = 300;
        map.Window.Height = 200;
        await map.NextFrame();
        await map.NextFrame();

        // Bounds are in logical units, so multiplying by RenderScaling gives device pixels. This
        // shows the control covers the whole resized window.
        Assert.Equal((300, 200), ((int)(map.Bounds.Width * map.Window.RenderScaling), (int)(map.Bounds.Height * map.Window.RenderScaling)));
        Assert.Equal((300, 200), (map.FrameWidth, map.FrameHeight));
        // The same offset from the new centre (150, 100) still lands on blue, so the view stays
        // centred and keeps its pixels per map unit.
        Assert.Equal(Blue, map.Pixel(new Vector2(150, 100) + fromCenter));
    });
}
