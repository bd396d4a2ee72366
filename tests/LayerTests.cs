/*
 * Tests the map's layers in two ways. One test draws shapes through IMapa3DLight in a live window
 * and samples pixels. The others call PolylineMesher, HashGrid, PolylineBuilder and StaticLayer
 * directly, without GL. Square and the private Cross, Inside and Distance helpers build and check
 * the geometry, and ContextTests uses Square through a static import.
 */
using System.Numerics;
using Solribex.Apresentacao.Mapa3DLight.Avalonia;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geometry.DoublePrecision;
using Xunit;
using static Mapa3DLight.Tests.VehicleTests;

namespace Mapa3DLight.Tests;

public class LayerTests
{
    /// <summary>
    /// Gives the square with its lower-left corner at (x, y), listed counter-clockwise and closed
    /// by repeating the first point; Square(-15, 0, 10) spans x from -15 to -5 and y from 0 to 10.
    /// </summary>
    internal static Polygon2D Square(double x, double y, double side)
    {
        return new Polygon2D(new PolyLine2D(new Point2D[] { new(x, y), new(x + side, y), new(x + side, y + side), new(x, y + side), new(x, y) }));
    }

    [Fact]
    public Task ShapesTakeTheColourOfTheirLegendRange() => MapWindow.Run(async map =>
    {
        // The values 5, 15 and 25 given to the Add calls below each fall well inside one range,
        // giving red, yellow and green.
        map.IMapa.SetLegend(new LegendWithPaint(new[]
        {
            new ColorRange(new Color(200, 40, 40, 255), 0, 10),
            new ColorRange(new Color(240, 200, 40, 255), 10, 20),
            new ColorRange(new Color(40, 160, 80, 255), 20, 30)
        }));
        map.IMapa.AddPolygon(Square(-15, 0, 10), 5);
        map.IMapa.AddPolyline(new PolyLine2D(new Point2D[] { new(-10, -8), new(10, -8) }), 2, 15);
        map.IMapa.AddPoint(new Point2D(10, 5), 4, 25);
        // A line of more vertices than 16 bits count, 4 to each of its 20000 steps.
        map.IMapa.AddPolyline(new PolyLine2D(Enumerable.Range(0, 20001).Select(i => new Point2D(-15 + i * 0.0015, 12)).ToArray()), 2, 15);
        // Lines of no length add nothing.
        map.IMapa.AddPolyline(new PolyLine2D(new Point2D[] { new(0, 5), new(0, 5) }), 2, 15);
        map.IMapa.AddPolyline(new PolyLine2D(Array.Empty<Point2D>()), 2, 15);
        await map.NextFrame();

        // (-10, 5) is the centre of the square given the value 5.
        Assert.Equal((200, 40, 40), map.Pixel(map.ToPixel(-10, 5)));
        // (0, -8) is the middle of the line from -10 to 10 given the value 15.
        Assert.Equal((240, 200, 40), map.Pixel(map.ToPixel(0, -8)));
        // The end of the line is round: half the thickness past it, but not at the square's corner.
        Assert.Equal((240, 200, 40), map.Pixel(map.ToPixel(10.7f, -8)));
        // (10.85, -8.85) is about 1.2 from the end (10, -8), past the radius of 1, yet within 1
        // along each axis, where a square end would still cover it.
        Assert.Equal(Background, map.Pixel(map.ToPixel(10.85f, -8.85f)));
        // The point is the circle inscribed in a quad whose side is the radius.
        Assert.Equal((40, 160, 80), map.Pixel(map.ToPixel(10, 5)));
        // (11.8, 6.8) is about 2.55 from the centre: outside the inscribed circle of radius 2 but
        // inside the quad of side 4.
        Assert.Equal(Background, map.Pixel(map.ToPixel(11.8f, 6.8f)));
        // Only the line of no length was at (0, 5), so the background must show there.
        Assert.Equal(Background, map.Pixel(map.ToPixel(0, 5)));
        // The long line runs from -15 to -15 + 20000 × 0.0015 = 15, so x = 14 is drawn by vertices
        // past index 65535.
        Assert.Equal((240, 200, 40), map.Pixel(map.ToPixel(14, 12)));
    });

    [Fact]
    public void PolylineMesherKeepsABentLineWithinHalfItsThicknessAndCoversIt()
    {
        Vector2[] points = { new(0, 0), new(10, 0), new(10, 10) };

        // A thickness of 2 means every vertex should lie within 1 of the polyline; 7 is the value
        // expected in each vertex's third float.
        PolylineMesher.MesherResult mesh = PolylineMesher.Create(points, 2, 7, PolylineMesher.JointStyle.ROUND, PolylineMesher.EndCapStyle.ROUND, false);

        float[] vertices = mesh.Vertices.GetArray();
        // Three floats per vertex: x, y and the value 7.
        Vector2[] positions = new Vector2[mesh.Vertices.Count / 3];
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = new Vector2(vertices[3 * i], vertices[3 * i + 1]);
            Assert.Equal(7, vertices[3 * i + 2]);
            // The distance to the nearer of the two segments, with 0.001 allowed for rounding.
            Assert.True(Math.Min(Distance(positions[i], points[0], points[1]), Distance(positions[i], points[1], points[2])) <= 1.001f, $"{positions[i]} is off the line");
        }

        uint[] indices = mesh.Indices.GetArray().Take((int)mesh.Indices.Count).ToArray();
        Assert.All(indices, i => Assert.InRange(i, 0u, (uint)positions.Length - 1));
        // The points, a body, the outside of the bend and both round ends.
        Vector2[] covered = { new(0, 0), new(10, 0), new(10, 10), new(5, 0.9f), new(10.6f, -0.6f), new(-0.9f, 0), new(10, 10.9f) };
        foreach (Vector2 p in covered)
        {
            bool inside = false;
            // Inside accepts either winding, so the order of each triangle's vertices does not
            // matter here.
            for (int t = 0; t < indices.Length && !inside; t += 3)
                inside = Inside(p, positions[indices[t]], positions[indices[t + 1]], positions[indices[t + 2]]);
            Assert.True(inside, $"{p} is not covered");
        }
    }

    [Fact]
    public void HashGridPicksTheCellOfTheFirstVertexAndCountsItsVertices()
    {
        // Each vertex is three floats: a two-float position and one sensor float.
        HashGrid grid = new HashGrid(100, 2000, new BufferLayout(new LayoutElement(Shader.DataType.Vector2f, "v_position"), new LayoutElement(Shader.DataType.Float, "v_sensor")));
        uint[] triangle = { 0, 1, 2 };

        grid.Add(new float[] { 10, 10, 0, 500, 500, 0, 10, 11, 0 }, triangle);
        grid.Add(new float[] { 90, -90, 0, 91, -90, 0, 90, -89, 0 }, triangle);
        grid.Add(new float[] { -150, 0, 0, -149, 0, 0, -150, 1, 0 }, triangle);

        // Cells are 200 wide and centred on multiples of 200; a shape lies in its first vertex's cell.
        Assert.Equal(6u, grid.GetIndexOffset(-99, 99));
        // The first two triangles start at (10, 10) and (90, -90), both in the cell centred on the
        // origin, which gives the 6 counted at (-99, 99); the third starts at (-150, 0), so (-101,
        // 0) finds its 3.
        Assert.Equal(3u, grid.GetIndexOffset(-101, 0));
        // (500, 500) is a vertex of the first triangle, but no shape starts in its cell, so the
        // count there is 0.
        Assert.Equal(0u, grid.GetIndexOffset(500, 500));
        // x = 100 already belongs to the empty cell centred on 200, while (-299, 99) is in the
        // cell centred on -200 that holds the third triangle.
        Assert.False(grid.Check(100, 0));
        Assert.True(grid.Check(-299, 99));
    }

    [Fact]
    public void PolylineBuilderDrawsEachSegmentAsItsPointsArrive()
    {
        // Thickness 2, round joints, and 7 as each vertex's third float.
        PolylineBuilder builder = new PolylineBuilder(2, PolylineMesher.JointStyle.ROUND, 7);
        builder.AddPoint(new Vector2(0, 0));
        builder.AddPoint(new Vector2(10, 0));
        // The first segment is a quad of four vertices, three floats each.
        Assert.Equal((12u, 6u), (builder.VerticesCount, builder.IndicesCount));

        // A zigzag of more vertices than 16 bits count; the last quad ends at the last vertex.
        for (int i = 1; i <= 10000; i++)
            builder.AddPoint(new Vector2(10 + i % 2, i));

        uint vertexCount = builder.VerticesCount / 3;
        uint[] indices = builder.Indices.Take((int)builder.IndicesCount).ToArray();
        // Past 65536 vertices, 16-bit indices would wrap, so the highest index must be the last
        // vertex, vertexCount - 1.
        Assert.True(vertexCount > 65536);
        Assert.Equal(vertexCount - 1, indices.Max());
        Assert.All(indices, i => Assert.True(i < vertexCount));
    }

    [Fact]
    public void StaticLayerViewDistanceReadsBackTheWidthThatItDraws()
    {
        StaticLayer layer = new StaticLayer(LayerType.VECTOR, 50, 2000, null, null);

        // Three cells each side of the centre cell, 100 wide.
        layer.ViewDistance = 700;

        // 700 is exactly seven whole cells of 100, so the value read back must not change.
        Assert.Equal(700, layer.ViewDistance);
    }

    /// <summary>
    /// Twice the signed area of a, b, c: positive when c lies to the left of the line from a to b.
    /// </summary>
    private static float Cross(Vector2 a, Vector2 b, Vector2 c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

    /// <summary>
    /// True when p is on the same side of all three edges, edges included, for either winding.
    /// </summary>
    private static bool Inside(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        float d1 = Cross(a, b, p), d2 = Cross(b, c, p), d3 = Cross(c, a, p);
        return (d1 >= 0 && d2 >= 0 && d3 >= 0) || (d1 <= 0 && d2 <= 0 && d3 <= 0);
    }

    private static float Distance(Vector2 p, Vector2 a, Vector2 b)
    {
        // t is p's projection onto the segment as a fraction of its length, clamped to the ends;
        // the segment must have a length other than zero.
        float t = Math.Clamp(Vector2.Dot(p - a, b - a) / (b - a).LengthSquared(), 0, 1);
        return Vector2.Distance(p, a + t * (b - a));
    }
}
