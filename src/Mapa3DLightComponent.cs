/*
 * Embeds a CSMapa3DLight map in an Avalonia OpenGL control and passes it the GL lifecycle, layout
 * size and left-button drags. On GL init it builds a Silk.NET GL API from the context's proc
 * address and registers it with GPUContext. It then loads resources, sizes and initializes the
 * map, and publishes the map through IMapa. The map's render callback posts ActionCallBack to the
 * UI dispatcher, which requests the next frame. Each OnOpenGlRender sets a viewport in physical
 * pixels and renders, and pointer positions are scaled by the same render scaling so input and
 * viewport share units.
 */
using System;
using System.Numerics;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.OpenGL;
using Avalonia.OpenGL.Controls;
using Avalonia.Rendering;
using Avalonia.Threading;
using Silk.NET.OpenGLES;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

public class Mapa3DLightComponent
    : OpenGlControlBase, ICustomHitTest, IDisposable
{
    // Restitui a intancia do mapa para outros interrogarem.
    public static readonly DirectProperty<Mapa3DLightComponent, IMapa3DLight> IMapaProperty = AvaloniaProperty.RegisterDirect<Mapa3DLightComponent, IMapa3DLight>("IMapa", (o) => o.IMapa);
    /// <summary>
    /// Assigned only on the first successful GL init; since mapa3DImplementation is readonly, later
    /// reinitializations expose the same instance.
    /// </summary>
    private IMapa3DLight mapa3DInterface;
    public IMapa3DLight IMapa
    {
        get => this.mapa3DInterface;
        private set => SetAndRaise(IMapaProperty, ref this.mapa3DInterface, value);
    }

    // Mostra sempre o clique independentemente da Shape.
    public bool HitTest(Point point) => Bounds.Contains(point);

    public void Dispose()
    {
        // glApi may already be null after deinit or context loss, hence the null-conditional call.
        this.mapa3DImplementation.Dispose();
        this.glApi?.Dispose();
    }
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        // Handlers are added on attach and removed on detach, so a control that is reattached is
        // never subscribed twice.
        PointerPressed += OnPointerPressed;
        PointerMoved += OnPointerMoved;
        PointerReleased += OnPointerReleased;
        PointerCaptureLost += OnPointerCaptureLost;
        LayoutUpdated += OnLayoutUpdated;
    }
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        PointerPressed -= OnPointerPressed;
        PointerMoved -= OnPointerMoved;
        PointerReleased -= OnPointerReleased;
        PointerCaptureLost -= OnPointerCaptureLost;
        LayoutUpdated -= OnLayoutUpdated;

        base.OnDetachedFromVisualTree(e);
    }
    protected override void OnOpenGlInit(GlInterface gl)
    {
        // With no GL interface nothing is set up and glApi stays null, so OnOpenGlRender returns
        // early.
        if (gl == null)
            return;

        this.glApi = GL.GetApi(gl.GetProcAddress);
        GPUContext.SetGPUContext(this.glApi, gl.ContextInfo.Version);
        ResourceLoader.Init(typeof(CSMapa3DLight).Assembly);

        float width = (float)Bounds.Width;
        float height = (float)Bounds.Height;
        // The map receives its logical size and scale before Initialize is called.
        this.mapa3DImplementation.Resize(width, height, GetScale());
        this.mapa3DImplementation.Initialize();
        // The static ActionCallBack gets this as its state, so it needs no closure, and the frame
        // request runs on the UI dispatcher at Render priority.
        this.mapa3DImplementation.SetRenderCallback(() => Dispatcher.UIThread.Post(ActionCallBack, this, DispatcherPriority.Render));

        if (this.IMapa == null)
            this.IMapa = this.mapa3DImplementation;
    }
    protected override void OnOpenGlDeinit(GlInterface gl)
    {
        this.mapa3DImplementation.Dispose();
        this.glApi = null;
    }
    protected override void OnOpenGlRender(GlInterface gl, int fb)
    {
        if ((glApi == null) || (gl == null))
            return;

        Time.End();
        Time.Begin();

        float scale = GetScale();
        // Bounds are logical units, so they are scaled to pixels; for example 200.4 wide at scale
        // 1.5 gives 300, and Max keeps a zero-sized control at 1 pixel.
        int viewportWidth = Math.Max(1, (int)(Bounds.Width * scale));
        int viewportHeight = Math.Max(1, (int)(Bounds.Height * scale));
        RendererCommand.Viewport(0, 0, viewportWidth, viewportHeight);

        this.mapa3DImplementation.Render();
        Time.End();
    }
    protected override void OnOpenGlLost()
    {
        // Any exception from Shutdown is swallowed so that glApi is still cleared and rendering
        // stops.
        try 
        {
            this.mapa3DImplementation.Shutdown();
        } 
        catch { }

        glApi = null;
    }
    private void OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        var currentPoint = e.GetCurrentPoint(sender as Control);
        // Only the left button starts a drag; other buttons produce neither a click nor a drag.
        if (!currentPoint.Properties.IsLeftButtonPressed)
            return;

        float scale = GetScale();
        // Scaled to physical pixels to match the viewport; (10,20) at scale 2 becomes (20,40).
        var position = new Vector2((float)(currentPoint.Position.X * scale), (float)(currentPoint.Position.Y * scale));

        this.isDragging = true;
        this.dragStart = position;
        this.mapa3DImplementation.OnClick(position);

        // Capturing keeps move and release events coming even when the pointer leaves the control.
        e.Pointer.Capture(this);
    }
    private void OnPointerMoved(object sender, PointerEventArgs e)
    {
        if (!isDragging)
            return;

        var currentPoint = e.GetCurrentPoint(sender as Control);
        float scale = GetScale();
        var position = new Vector2((float)(currentPoint.Position.X * scale), (float)(currentPoint.Position.Y * scale));
        // dragStart is moved on every event, so delta is relative to the previous move, not the
        // press: press at (100,100) then move to (105,98) gives (5,-2).
        var delta = position - dragStart;
        this.dragStart = position;
        this.mapa3DImplementation.MouseDrag(position, delta);
    }
    private void OnPointerReleased(object sender, PointerReleasedEventArgs e)
    {
        if (!isDragging)
            return;

        this.isDragging = false;

        // Capture is released only if this control still holds it.
        if (Equals(e.Pointer.Captured, this))
            e.Pointer.Capture(null);
    }
    private void OnPointerCaptureLost(object sender, PointerCaptureLostEventArgs e)
    {
        // Ends the drag so later moves without a press are not treated as dragging.
        this.isDragging = false;
    }
    private float GetScale()
    {
        var root = TopLevel.GetTopLevel(this);
        // Without a top level the scale falls back to 1.
        double scaling = root?.RenderScaling ?? 1;
        return (float)scaling;
    }
    private void OnLayoutUpdated(object sender, EventArgs e)
    {
        float width = (float)Bounds.Width;
        float height = (float)Bounds.Height;
        // Runs on every layout pass, including before GL init.
        this.mapa3DImplementation.Resize(width, height, GetScale());
    }

    public static readonly SendOrPostCallback ActionCallBack = (state) =>
    {
        Mapa3DLightComponent obj = (Mapa3DLightComponent)state;
        obj.RequestNextFrameRendering();
    };
    private Silk.NET.OpenGLES.GL glApi;
    private readonly CSMapa3DLight mapa3DImplementation = new CSMapa3DLight();
    /// <summary>
    /// Set on a left press, cleared on release or capture loss.
    /// </summary>
    private bool isDragging;
    private Vector2 dragStart;
}
