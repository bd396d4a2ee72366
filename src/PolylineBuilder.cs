/*
 * Builds a triangle mesh for a thick polyline one point at a time, using PolylineMesher for the
 * joints between segments. Each vertex is three floats: X, Y and the sensor value. The newest
 * segment is always drawn as a provisional quad from the stored start corners to its end edges.
 * When another point arrives, that quad is popped and the joint with the new segment is computed.
 * The previous segment's real quad is then emitted ending at the joint corners, and the joint's
 * far corners become the next start before a new provisional quad is pushed.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using static Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine.PolylineMesher;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

internal sealed class PolylineBuilder(float thickness, JointStyle jointStyle, float sensor)
{
    public float[] Vertices => this.mesherResult.Vertices.GetArray();
    public uint[] Indices => this.mesherResult.Indices.GetArray();
    public uint VerticesCount => this.mesherResult.Vertices.Count;
    public uint IndicesCount => this.mesherResult.Indices.Count;
    public float Thickness
    {
        get => thickness;
        // Changing thickness or sensor affects only segments added afterwards; emitted geometry is
        // not rebuilt.
        set => thickness = value;
    }
    public float Sensor
    {
        get => sensor;
        set => sensor = value;
    }
    public JointStyle JointStyle => jointStyle;
    public void AddPoint(Vector2 newPoint)
    {
        // A repeated consecutive point is ignored, so no zero-length segment is created.
        if ((points.Count > 0) && (newPoint == points[points.Count - 1]))
            return;

        points.Add(newPoint);
        // A single point yields no geometry.
        if (points.Count < 2)
            return;

        LineSegment line = new(points[points.Count - 2], points[points.Count - 1]);
        // Each edge is offset by half the thickness; thickness 4 puts edges 2 units either side.
        PolySegment poly = new(line, thickness / 2);
        if (lastSegment == null)
        {
            // The first segment records its start corners and is drawn as a temporary quad; its
            // geometry is emitted once the next segment defines the joint.
            start1 = poly.Edge1.A;
            start2 = poly.Edge2.A;
            lastSegment = poly;
            PushFake();
        }
        else
        {
            PopFake();
            // c1 and c2 are where the previous segment's quad ends; c3 and c4 are where the new
            // segment starts.
            PolylineMesher.CreateJoint(mesherResult, lastSegment.Value, poly, jointStyle, out var c1, out var c2, out var c3, out var c4, false, sensor);
            // Taken after the joint call so the indices address the four vertices pushed next.
            uint count = GetCount(mesherResult.Vertices);
            PushValue(mesherResult.Vertices, start1, sensor);
            PushValue(mesherResult.Vertices, start2, sensor);
            PushValue(mesherResult.Vertices, c1, sensor);
            PushValue(mesherResult.Vertices, c2, sensor);
            // Indices (0,1,2) and (2,1,3) form the quad as two triangles.
            mesherResult.Indices.Append(count);
            mesherResult.Indices.Append(count + 1);
            mesherResult.Indices.Append(count + 2);
            mesherResult.Indices.Append(count + 2);
            mesherResult.Indices.Append(count + 1);
            mesherResult.Indices.Append(count + 3);
            start1 = c3;
            start2 = c4;
            lastSegment = poly;
            PushFake();
        }
    }
    private void PushFake()
    {
        // count is the index of the first new vertex; with 8 vertices (24 floats) the indices are
        // 8,9,10,10,9,11.
        uint count = GetCount(mesherResult.Vertices);
        PushValue(mesherResult.Vertices, start1, sensor);
        PushValue(mesherResult.Vertices, start2, sensor);
        PushValue(mesherResult.Vertices, lastSegment.Value.Edge1.B, sensor);
        PushValue(mesherResult.Vertices, lastSegment.Value.Edge2.B, sensor);
        mesherResult.Indices.Append(count);
        mesherResult.Indices.Append(count + 1);
        mesherResult.Indices.Append(count + 2);
        mesherResult.Indices.Append(count + 2);
        mesherResult.Indices.Append(count + 1);
        mesherResult.Indices.Append(count + 3);
    }
    private void PopFake()
    {
        // 6 indices + 4 vertices
        mesherResult.Vertices.PopN(4 * 3);
        mesherResult.Indices.PopN(2 * 3);
    }
    private static void SetValue(UnsafeArray<float> vertices, int index, Vector2 value)
    {
        vertices[index * 3] = value.X;
        vertices[index * 3 + 1] = value.Y;
        vertices[index * 3 + 2] = 0;
    }
    private static void PushValue(UnsafeArray<float> vertices, Vector2 value, float sensor)
    {
        vertices.Append(value.X);
        vertices.Append(value.Y);
        vertices.Append(sensor);
    }
    private static Vector2 GetValue(UnsafeArray<float> vertices, int index)
    {
        Vector2 value = new (vertices[index * 3], vertices[index * 3 + 1]);
        return value;
    }
    private static uint GetCount(UnsafeArray<float> vertices)
    {
        // Three floats make up one vertex.
        return vertices.Count / 3;
    }

    private List<Vector2> points = [];
    private MesherResult mesherResult = new()
    {
        Vertices = new(4),
        Indices = new(4)
    };
    /// <summary>
    /// Null until the second point; afterwards the most recent segment, whose quad is still
    /// provisional.
    /// </summary>
    private PolySegment? lastSegment;
    private Vector2 start1;
    private Vector2 start2;
}
