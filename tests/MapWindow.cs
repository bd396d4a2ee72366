using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.OpenGL;
using Avalonia.Themes.Simple;
using Avalonia.Threading;
using Solribex.Apresentacao.Mapa3DLight.Avalonia;
using Xunit;

// The map's engine is static and one GL context draws at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mapa3DLight.Tests;

/// <summary>
/// The real control in a real window, on an Avalonia UI thread of the tests' own. It reads back
/// each frame that a test waits for.
/// </summary>
internal sealed class MapWindow : Mapa3DLightComponent
{
    /// <summary>
    /// As the map draws: physical pixels per map unit.
    /// </summary>
    public const float PixelsPerUnit = 10;

    private static readonly Lazy<Task> started = new Lazy<Task>(StartAvalonia);
    private Silk.NET.OpenGL.GL? gl;
    private TaskCompletionSource? frame;
    private readonly Pointer mouse = new Pointer(1, PointerType.Mouse, true);
    private byte[] pixels = Array.Empty<byte>();

    public Window Window { get; } = new Window { Width = 400, Height = 300 };
    /// <summary>
    /// Runs once with the map's GL context current, after the next frame is drawn.
    /// </summary>
    public Action? InContext { get; set; }
    public int FrameWidth { get; private set; }
    public int FrameHeight { get; private set; }

    /// <summary>
    /// Runs test on the UI thread with a shown window whose map has drawn its first frame.
    /// </summary>
    public static async Task Run(Func<MapWindow, Task> test)
    {
        await started.Value;
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            MapWindow map = new MapWindow();
            map.Window.Content = map;
            map.Window.Show();
            try
            {
                await map.NextFrame();
                await test(map);
            }
            finally
            {
                map.Window.Close();
            }
        });
    }

    /// <summary>
    /// Completes when a frame drawn after the call has been read back.
    /// </summary>
    public Task NextFrame()
    {
        frame = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        RequestNextFrameRendering();
        return frame.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// The colour at a physical pixel counted from the top-left corner.
    /// </summary>
    public (byte R, byte G, byte B) Pixel(Vector2 pixel)
    {
        int index = ((FrameHeight - 1 - (int)pixel.Y) * FrameWidth + (int)pixel.X) * 4;
        return (pixels[index], pixels[index + 1], pixels[index + 2]);
    }

    /// <summary>
    /// The physical pixel of a map point while the map is centred on the origin.
    /// </summary>
    public Vector2 ToPixel(float x, float y)
    {
        return new Vector2(FrameWidth / 2f + x * PixelsPerUnit, FrameHeight / 2f - y * PixelsPerUnit);
    }

    public void Press(Vector2 pixel) => RaiseEvent(new PointerPressedEventArgs(this, mouse, this, ToPoint(pixel), 0, new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));

    public void Move(Vector2 pixel) => RaiseEvent(new PointerEventArgs(InputElement.PointerMovedEvent, this, mouse, this, ToPoint(pixel), 0, new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.Other), KeyModifiers.None));

    public void Release(Vector2 pixel) => RaiseEvent(new PointerReleasedEventArgs(this, mouse, this, ToPoint(pixel), 0, new PointerPointProperties(RawInputModifiers.None, PointerUpdateKind.LeftButtonReleased), KeyModifiers.None, MouseButton.Left));

    protected override unsafe void OnOpenGlRender(GlInterface gl, int fb)
    {
        base.OnOpenGlRender(gl, fb);
        InContext?.Invoke();
        InContext = null;
        if (frame == null)
            return;

        this.gl ??= Silk.NET.OpenGL.GL.GetApi(gl.GetProcAddress);
        int* viewport = stackalloc int[4];
        this.gl.GetInteger(Silk.NET.OpenGL.GLEnum.Viewport, viewport);
        FrameWidth = viewport[2];
        FrameHeight = viewport[3];
        pixels = new byte[FrameWidth * FrameHeight * 4];
        fixed (byte* data = pixels)
            this.gl.ReadPixels(0, 0, (uint)FrameWidth, (uint)FrameHeight, Silk.NET.OpenGL.GLEnum.Rgba, Silk.NET.OpenGL.GLEnum.UnsignedByte, data);
        TaskCompletionSource done = frame;
        frame = null;
        done.SetResult();
    }

    /// <summary>
    /// A physical pixel of the control as the window's pointer events give it.
    /// </summary>
    private Point ToPoint(Vector2 pixel)
    {
        return new Point(pixel.X, pixel.Y) / Window.RenderScaling;
    }

    private static Task StartAvalonia()
    {
        TaskCompletionSource ready = new TaskCompletionSource();
        Thread thread = new Thread(() =>
        {
            AppBuilder.Configure<TestApp>()
                .UsePlatformDetect()
                .With(new X11PlatformOptions { GlxRendererBlacklist = new List<string>() })
                .SetupWithoutStarting();
            ready.SetResult();
            Dispatcher.UIThread.MainLoop(CancellationToken.None);
        });
        thread.IsBackground = true;
        thread.Start();
        return ready.Task;
    }

    private sealed class TestApp : Application
    {
        public override void Initialize()
        {
            Styles.Add(new SimpleTheme());
        }
    }
}
