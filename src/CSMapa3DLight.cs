using System.Numerics;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Solribex.Mathematics.Model.Geometry.DoublePrecision;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

/// <summary>
/// The map behind Mapa3DLightComponent: a top-down view of the static layers and the vehicles,
/// centred on a map point that dragging moves, at a fixed scale. Initialize, Render, Dispose and
/// Shutdown run on the thread that owns the GL context; the IMapa3DLight calls may come from any
/// thread, so they and Render hold one lock.
/// </summary>
internal sealed class CSMapa3DLight : IMapa3DLight, IDisposable
{
    private const float PixelsPerUnit = 10f;
    private const float GridHalfSize = 50f;
    /// <summary>
    /// The capacity unit of each grid cell, as HashGrid's comment gives it.
    /// </summary>
    private const uint BaseMemorySize = 2000;

    private readonly object dataLock = new object();
    private readonly Dictionary<uint, Vehicle> vehicles = new Dictionary<uint, Vehicle>();
    private readonly Dictionary<uint, Implement> implements = new Dictionary<uint, Implement>();
    private GraphicsType graphicsType = GraphicsType.Blindado;
    private LegendWithPaint legend;

    /// <summary>
    /// The layers keep their shapes from the start; Initialize hands them their shaders and batch.
    /// </summary>
    private StaticLayer vectorLayer = NewLayer(LayerType.VECTOR);
    private StaticLayer colorLayer = NewLayer(LayerType.COLOR);
    private Shader vectorShader;
    private Shader colorShader;
    private Batch batch;
    private bool initialized;

    private readonly OrthographicCamera camera = new OrthographicCamera(Vector2.One, OrthographicCameraAnchor.Center);
    /// <summary>
    /// The map point in the centre of the viewport.
    /// </summary>
    private Vector2 center;
    private Action renderCallback;

    public event Action<Vector2> Click;

    public void SetVehicle(uint id, Transform transform, bool visible)
    {
        lock (dataLock)
            vehicles[id] = new Vehicle { Transform = transform, Visible = visible };
    }

    public void SetImplement(uint id, uint vehicleID, Transform[] transform, bool[] state, bool visible)
    {
        lock (dataLock)
            implements[id] = new Implement { Transform = transform, State = state, Visible = visible, VehicleID = vehicleID };
    }

    public void SetGraphicsType(GraphicsType graphicsType)
    {
        lock (dataLock)
        {
            this.graphicsType = graphicsType;
            VehicleDraw.SetGraphicsType(graphicsType);
        }
    }

    public void AddPolygon(Polygon2D polygon, float sensor)
    {
        lock (dataLock)
            vectorLayer.Add(polygon, sensor);
    }

    public void AddPolyline(PolyLine2D polyline, float thickness, float sensor)
    {
        lock (dataLock)
            vectorLayer.Add(polyline, thickness, sensor);
    }

    public void AddPoint(Point2D position, float radius, float sensor)
    {
        lock (dataLock)
            colorLayer.Add(position, radius, sensor);
    }

    public void SetLegend(LegendWithPaint legend)
    {
        lock (dataLock)
        {
            this.legend = legend;
            vectorLayer.SetLegend(legend);
            colorLayer.SetLegend(legend);
        }
    }

    /// <summary>
    /// The size is in device-independent pixels; the projection covers the physical ones.
    /// </summary>
    public void Resize(float width, float height, float scale)
    {
        lock (dataLock)
            camera.Size = new Vector2(width * scale, height * scale);
    }

    /// <summary>
    /// Makes the GL objects and hands the layers their shaders and batch. RestoreState uploads
    /// what Dispose saved, and the shapes added since.
    /// </summary>
    public void Initialize()
    {
        Shader.Init();
        RendererCommand.DefaultRenderContext();
        VehicleDraw.Init();

        vectorShader = new Shader(ResourceLoader.LoadText("Assets/legend.vs"), ResourceLoader.LoadText("Assets/legend.fs"));
        colorShader = new Shader(ResourceLoader.LoadText("Assets/point.vs"), ResourceLoader.LoadText("Assets/legend.fs"));
        // The layers draw their own grid cells; the batch is what StaticLayer.Draw asks for.
        batch = new Batch(0, null, Primitive.Triangle);

        lock (dataLock)
        {
            vectorLayer.SetShader(vectorShader);
            vectorLayer.SetBatch(batch);
            vectorLayer.RestoreState();
            colorLayer.SetShader(colorShader);
            colorLayer.SetBatch(batch);
            colorLayer.RestoreState();
        }

        initialized = true;
    }

    public void SetRenderCallback(Action callback)
    {
        renderCallback = callback;
    }

    /// <summary>
    /// Draws one frame, then asks for the next through the render callback.
    /// </summary>
    public void Render()
    {
        RendererCommand.ClearColor(0.2f, 0.2f, 0.2f, 1.0f);
        RendererCommand.Clear();

        lock (dataLock)
        {
            // Scaled down by the pixels a unit, the camera's inverse turns map units into pixels.
            Transform cameraTransform = new Transform(new Vector3(center, 0), Quaternion.Identity, new Vector3(1 / PixelsPerUnit));
            Matrix4x4 projectionView = camera.GetProjectionViewMatrix(cameraTransform);

            DrawLayer(vectorLayer, vectorShader, projectionView, cameraTransform.Position);
            DrawLayer(colorLayer, colorShader, projectionView, cameraTransform.Position);

            VehicleDraw.Draw(vehicles, implements, projectionView, false);
            if (graphicsType == GraphicsType.Pulverizador)
            {
                ParticleSystem.Update();
                ParticleSystem.Render(projectionView, cameraTransform.Position);
            }
        }

        renderCallback?.Invoke();
    }

    /// <summary>
    /// position is in physical pixels from the top-left corner of the viewport.
    /// </summary>
    public void OnClick(Vector2 position)
    {
        Vector2 point;
        lock (dataLock)
            point = center + new Vector2(position.X - camera.Size.X / 2, camera.Size.Y / 2 - position.Y) / PixelsPerUnit;
        Click?.Invoke(point);
    }

    /// <summary>
    /// Moves the map with the pointer, which moved by delta physical pixels; screen y runs down.
    /// </summary>
    public void MouseDrag(Vector2 position, Vector2 delta)
    {
        lock (dataLock)
            center -= new Vector2(delta.X, -delta.Y) / PixelsPerUnit;
    }

    /// <summary>
    /// Saves the layers to the CPU and releases the GL objects, so that Initialize can bring the
    /// map back in a new context. A second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (!initialized) return;

        lock (dataLock)
        {
            vectorLayer.SaveState();
            colorLayer.SaveState();
        }

        Release();
    }

    /// <summary>
    /// The context is already gone, and the layers' shapes lived in it: the layers start anew,
    /// with the legend, and the GL objects are let go.
    /// </summary>
    public void Shutdown()
    {
        if (!initialized) return;

        lock (dataLock)
        {
            vectorLayer = NewLayer(LayerType.VECTOR);
            colorLayer = NewLayer(LayerType.COLOR);
            if (legend != null)
                SetLegend(legend);
        }

        Release();
    }

    private void Release()
    {
        initialized = false;
        VehicleDraw.Shutdown();
        vectorShader.Dispose();
        colorShader.Dispose();
        batch.Dispose();
        Shader.Deinit();
    }

    private static StaticLayer NewLayer(LayerType layerType)
    {
        return new StaticLayer(layerType, GridHalfSize, BaseMemorySize, null, null);
    }

    private static void DrawLayer(StaticLayer layer, Shader shader, Matrix4x4 projectionView, Vector3 position)
    {
        shader.Bind();
        shader.SetMatrix4f("projectionView", projectionView);
        shader.SetMatrix4f("model", Matrix4x4.Identity);
        layer.Draw(position);
    }
}
