using System.Numerics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// Turns a polyline into a triangle mesh of the given thickness. Each vertex is three floats: x, y
/// and the sensor value; indices are uint.
/// </summary>
internal static class PolylineMesher
{
    public enum JointStyle
    {
        ROUND
    }

    public enum EndCapStyle
    {
        ROUND
    }

    public struct MesherResult
    {
        public UnsafeArray<float> Vertices;
        public UnsafeArray<uint> Indices;
    }

    /// <summary>
    /// A segment and its two edges, half the thickness away: Edge1 on the left of its direction,
    /// Edge2 on the right.
    /// </summary>
    public struct PolySegment
    {
        public LineSegment Center;
        public LineSegment Edge1;
        public LineSegment Edge2;

        public PolySegment(LineSegment center, float halfThickness)
        {
            Center = center;
            Edge1 = center + center.Normal() * halfThickness;
            Edge2 = center - center.Normal() * halfThickness;
        }
    }

    /// <summary>
    /// The angle between two points of a round joint or cap: 16 steps a half turn.
    /// </summary>
    private const float RoundStep = MathF.PI / 16;

    /// <summary>
    /// The two triangles of a segment's body, from its two start and two end corners.
    /// </summary>
    private static readonly uint[] quadIndices = { 0, 1, 2, 2, 1, 3 };

    /// <summary>
    /// Repeated points are skipped; a polyline of one distinct point gives an empty mesh.
    /// </summary>
    public static MesherResult Create(Vector2[] points, float thickness, float sensor, JointStyle jointStyle, EndCapStyle endCapStyle, bool allowOverlap)
    {
        MesherResult result = new MesherResult { Vertices = new UnsafeArray<float>(points.Length * 12), Indices = new UnsafeArray<uint>(points.Length * 18) };
        List<PolySegment> segments = new List<PolySegment>();
        for (int i = 0; i + 1 < points.Length; i++)
        {
            if (points[i] != points[i + 1])
                segments.Add(new PolySegment(new LineSegment(points[i], points[i + 1]), thickness / 2));
        }

        if (segments.Count == 0) return result;

        // Round caps: half discs about both ends, turning round the outside of the line.
        PolySegment first = segments[0];
        PolySegment last = segments[segments.Count - 1];
        CreateTriangleFan(result, first.Center.A, first.Center.A, first.Edge1.A, first.Edge2.A, false, sensor);
        CreateTriangleFan(result, last.Center.B, last.Center.B, last.Edge1.B, last.Edge2.B, true, sensor);

        Vector2 start1 = first.Edge1.A;
        Vector2 start2 = first.Edge2.A;
        for (int i = 0; i < segments.Count; i++)
        {
            Vector2 end1 = segments[i].Edge1.B, end2 = segments[i].Edge2.B, nextStart1 = end1, nextStart2 = end2;
            if (i + 1 < segments.Count)
                CreateJoint(result, segments[i], segments[i + 1], jointStyle, out end1, out end2, out nextStart1, out nextStart2, allowOverlap, sensor);

            uint count = result.Vertices.Count / 3;
            AddVertex(result, start1, sensor);
            AddVertex(result, start2, sensor);
            AddVertex(result, end1, sensor);
            AddVertex(result, end2, sensor);
            foreach (uint index in quadIndices)
                result.Indices.Append(count + index);
            start1 = nextStart1;
            start2 = nextStart2;
        }

        return result;
    }

    /// <summary>
    /// Adds the round joint of two segments that meet at the end of segment1. end1 and end2 close
    /// segment1's body and nextStart1 and nextStart2 open segment2's, on the Edge1 and Edge2 sides.
    /// With allowOverlap the inner edges may meet beyond the segments' ends.
    /// </summary>
    public static void CreateJoint(MesherResult result, PolySegment segment1, PolySegment segment2, JointStyle jointStyle, out Vector2 end1, out Vector2 end2, out Vector2 nextStart1, out Vector2 nextStart2, bool allowOverlap, float sensor)
    {
        Vector2 direction1 = segment1.Center.Direction();
        Vector2 direction2 = segment2.Center.Direction();
        float cross = direction1.X * direction2.Y - direction1.Y * direction2.X;
        // Straight on, the two bodies just meet.
        if (MathF.Abs(cross) < 1e-4f && Vector2.Dot(direction1, direction2) > 0)
        {
            end1 = segment1.Edge1.B;
            end2 = segment1.Edge2.B;
            nextStart1 = segment2.Edge1.A;
            nextStart2 = segment2.Edge2.A;
            return;
        }

        // A right turn has its inside on the Edge2 side.
        bool clockwise = cross < 0;
        LineSegment inner1 = clockwise ? segment1.Edge2 : segment1.Edge1;
        LineSegment inner2 = clockwise ? segment2.Edge2 : segment2.Edge1;
        LineSegment outer1 = clockwise ? segment1.Edge1 : segment1.Edge2;
        LineSegment outer2 = clockwise ? segment2.Edge1 : segment2.Edge2;

        // Where the inner edges do not meet (a sharp turn of short segments), both bodies end square
        // at the joint and the round part is fanned from the joint itself.
        Vector2 innerStart = inner1.B;
        Vector2 innerEnd = inner2.A;
        Vector2 connectTo = segment1.Center.B;
        if (inner1.Intersection(inner2, out Vector2 innerPoint, allowOverlap))
        {
            innerStart = innerEnd = connectTo = innerPoint;
        }

        end1 = clockwise ? outer1.B : innerStart;
        end2 = clockwise ? innerStart : outer1.B;
        nextStart1 = clockwise ? outer2.A : innerEnd;
        nextStart2 = clockwise ? innerEnd : outer2.A;
        CreateTriangleFan(result, connectTo, segment1.Center.B, outer1.B, outer2.A, clockwise, sensor);
    }

    /// <summary>
    /// Triangles from connectTo to an arc about origin that turns from start to end, clockwise or
    /// not, by less than a whole turn.
    /// </summary>
    private static void CreateTriangleFan(MesherResult result, Vector2 connectTo, Vector2 origin, Vector2 start, Vector2 end, bool clockwise, float sensor)
    {
        Vector2 from = start - origin;
        float sweep = MathF.Atan2(end.Y - origin.Y, end.X - origin.X) - MathF.Atan2(from.Y, from.X);
        if (clockwise && sweep > 0) sweep -= 2 * MathF.PI;
        if (!clockwise && sweep < 0) sweep += 2 * MathF.PI;

        int steps = Math.Max(1, (int)MathF.Ceiling(MathF.Abs(sweep) / RoundStep));
        uint first = result.Vertices.Count / 3;
        AddVertex(result, connectTo, sensor);
        for (int i = 0; i <= steps; i++)
        {
            (float sin, float cos) = MathF.SinCos(sweep * i / steps);
            AddVertex(result, origin + new Vector2(from.X * cos - from.Y * sin, from.X * sin + from.Y * cos), sensor);
            if (i == 0) continue;
            result.Indices.Append(first);
            result.Indices.Append(first + (uint)i);
            result.Indices.Append(first + (uint)i + 1);
        }
    }

    private static void AddVertex(MesherResult result, Vector2 position, float sensor)
    {
        result.Vertices.Append(position.X);
        result.Vertices.Append(position.Y);
        result.Vertices.Append(sensor);
    }
}
