using System.Numerics;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Solribex.Mathematics.Model.Geometry.DoublePrecision;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

/// <summary>
/// What a host calls on the map, from any thread. Map coordinates run x right and y up.
/// </summary>
public interface IMapa3DLight
{
    /// <summary>
    /// Adds the vehicle, or replaces the one with the same id.
    /// </summary>
    void SetVehicle(uint id, Transform transform, bool visible);

    /// <summary>
    /// transform and state hold one entry a section; each section is placed in its vehicle's frame.
    /// </summary>
    void SetImplement(uint id, uint vehicleID, Transform[] transform, bool[] state, bool visible);

    void SetGraphicsType(GraphicsType graphicsType);

    void AddPolygon(Polygon2D polygon, float sensor);

    void AddPolyline(PolyLine2D polyline, float thickness, float sensor);

    void AddPoint(Point2D position, float radius, float sensor);

    /// <summary>
    /// Each shape takes the colour of the first range that holds its sensor value.
    /// </summary>
    void SetLegend(LegendWithPaint legend);

    /// <summary>
    /// Raised on a left press with the map point under the pointer.
    /// </summary>
    event Action<Vector2> Click;
}
