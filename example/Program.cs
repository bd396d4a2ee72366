/*
 * Starts a desktop Avalonia app with one window that hosts a Mapa3DLightComponent, and fills that
 * map with sample data. Main reads the graphics type from the first argument and hands it to App.
 * App builds the window, watches the component's IMapaProperty, and calls Feed on each change.
 * Feed sets the vehicles, an implement, a legend and shapes, then subscribes to Click.
 */
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Simple;
using Solribex.Apresentacao.Mapa3DLight.Avalonia;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geometry.DoublePrecision;

namespace Example;

/// <summary>
/// A host of the map: a window that holds Mapa3DLightComponent and feeds it through IMapa. The
/// first argument names the graphics type: Basico, Blindado (the default) or Pulverizador.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // A name that is not a GraphicsType member makes Enum.Parse throw before any window opens.
        GraphicsType graphicsType = args.Length > 0 ? Enum.Parse<GraphicsType>(args[0]) : GraphicsType.Blindado;
        AppBuilder.Configure(() => new App(graphicsType))
            .UsePlatformDetect()
            // Mesa's software OpenGL is refused unless this list is cleared.
            .With(new X11PlatformOptions { GlxRendererBlacklist = new List<string>() })
            .StartWithClassicDesktopLifetime(args);
    }
}

public class App(GraphicsType graphicsType) : Application
{
    public override void Initialize()
    {
        Styles.Add(new SimpleTheme());
    }

    public override void OnFrameworkInitializationCompleted()
    {
        Mapa3DLightComponent map = new Mapa3DLightComponent();
        // Feed runs whenever IMapaProperty changes, so each map instance the component exposes
        // gets the same data.
        map.PropertyChanged += (_, e) =>
        {
            if (e.Property == Mapa3DLightComponent.IMapaProperty)
                Feed(map.IMapa);
        };
        ((IClassicDesktopStyleApplicationLifetime)ApplicationLifetime!).MainWindow = new Window { Title = "Mapa3DLight", Width = 800, Height = 600, Content = map };
        base.OnFrameworkInitializationCompleted();
    }

    private void Feed(IMapa3DLight mapa)
    {
        mapa.SetGraphicsType(graphicsType);
        mapa.SetVehicle(1, new Transform(), true);
        // Vehicle 2 sits at (25, 12) and is turned an eighth of a turn clockwise about Z.
        mapa.SetVehicle(2, new Transform(new Vector3(25, 12, 0), Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -MathF.PI / 4), Vector3.One), true);
        // Five sections side by side behind vehicle 1; the third and the fifth are off.
        Transform[] sections = Enumerable.Range(-2, 5).Select(x => new Transform(new Vector3(x, 0, 0), Quaternion.Identity, Vector3.One)).ToArray();
        // Range(-2, 5) gives section x offsets -2 to 2, centred on vehicle 1. The state array
        // matches the sections by index.
        mapa.SetImplement(1, 1, sections, new[] { true, true, false, true, false }, true);

        // Under the first-matching-range rule, sensor 5 is red, 15 is yellow and 25 is green. So
        // the polygon is red, the polyline is yellow, and the three points run red, yellow, green.
        mapa.SetLegend(new LegendWithPaint(new[]
        {
            new ColorRange(new Color(220, 60, 60, 255), 0, 10),
            new ColorRange(new Color(240, 200, 40, 255), 10, 20),
            new ColorRange(new Color(60, 180, 90, 255), 20, 30)
        }));
        // The ring ends on its first point. The vertex at (-23, 12) dents the top inward.
        mapa.AddPolygon(new Polygon2D(new PolyLine2D(new Point2D[] { new(-35, 5), new(-12, 5), new(-12, 22), new(-23, 12), new(-35, 22), new(-35, 5) })), 5);
        mapa.AddPolyline(new PolyLine2D(new Point2D[] { new(-35, -15), new(-15, -8), new(-5, -20), new(15, -12) }), 2, 15);
        mapa.AddPoint(new Point2D(20, -22), 4, 5);
        mapa.AddPoint(new Point2D(28, -22), 4, 15);
        mapa.AddPoint(new Point2D(36, -22), 4, 25);

        // The handler prints the map point under the pointer with at most two decimals.
        mapa.Click += point => Console.WriteLine($"Click: {point.X:0.##}, {point.Y:0.##}");
    }
}
