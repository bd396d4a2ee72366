/*
 * Collects static map geometry (filled polygons, thick polylines and square point markers) into a
 * spatial hash grid, and draws the grid cells around a viewer position through a shader and batch.
 * Each Add method builds float vertices that carry a sensor value, plus ushort indices shifted by
 * the grid's index offset for a reference point of the shape, then hands both to the grid. Draw
 * does nothing until both a shader and a batch are set. It uploads the legend's color ranges as
 * uniforms, then walks a square of cells whose extent follows ViewDistance.
 */
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using System.Numerics;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geometry.DoublePrecision;
using static Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine.Shader;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

internal sealed class StaticLayer
{
    private LayerType layerType;
    private HashGrid hashGrid;
    private LegendWithPaint? legend;
    private ColorRange[]? ranges;
    private Shader? shader;
    private Batch? batch;

    public float ViewDistance
    {
        // The distance is blockDistance cells, each HalfSize*2 wide. The setter rounds up to whole
        // cells: with HalfSize 50, setting 250 gives ceil(2.5) = 3 cells, and the getter then
        // reads 300.
        get { return blockDistance * hashGrid.HalfSize * 2; }
        set
        {
            blockDistance = (int)float.Ceiling(value / (hashGrid.HalfSize * 2));
        }
    }

    public StaticLayer(LayerType layerType, Batch? batch, Shader? shader)
    {
        this.layerType = layerType;
        // Line2D layers add a v_uv attribute between position and sensor. Other layers declare
        // only position and sensor.
        if (layerType == LayerType.Line2D)
        {
            hashGrid = new(new([new(Shader.DataType.Vector2f, "v_position"), new(Shader.DataType.Vector2f, "v_uv"), new(Shader.DataType.Float, "v_sensor")]));
        }
        else
        {
            hashGrid = new(new([new(Shader.DataType.Vector2f, "v_position"), new(Shader.DataType.Float, "v_sensor")]));
        }

        this.shader = shader;
        this.batch = batch;
    }
    public void SetLegend(LegendWithPaint legend)
    {
        this.legend = legend;
        // The ranges are copied into an array once, so Draw can index them on every frame without
        // enumerating the legend again.
        ranges = legend.GetRanges().ToArray<ColorRange>();
    }

    public void SetShader(Shader shader)
    {
        this.shader = shader;
    }

    public void SetBatch(Batch batch)
    {
        this.batch = batch;
    }

    public void Add(Polygon2D polygon, float sensor)
    {
        var points2d = polygon.PolyLine2D.Points;
        // Empty shapes are skipped, since the first point is read as the reference point below.
        if (points2d.Count == 0)
        {
            return;
        }

        var start = polygon.PolyLine2D.Points[0];
            
        // Earcut receives flattened x,y pairs with no hole starts, and returns triangle indices
        // into the outline's points.
        var indices = Earcut.Tessellate(polygon.PolyLine2D.Points.SelectMany((p) => new double[] { p.X, p.Y }).ToArray(), Array.Empty<int>());

        var vertices = polygon.PolyLine2D.Points.SelectMany((p) => new float[] { (float)p.X, (float)p.Y, sensor }).ToArray();

        // The offset is looked up once from the first point, so every index of the polygon is
        // shifted by the same amount.
        var verticesIndices = indices.Select(i => (ushort)(i + hashGrid.GetIndexOffset((float)start.X, (float)start.Y))).ToArray();

        hashGrid.Add(vertices, verticesIndices);

    }

    public void Add(PolyLine2D polyline, float thickness, float sensor)
    {
        if (polyline.Points.Count == 0)
        {
            return;
        }

        var start = polyline.Points[0];

        var result = PolylineMesher.Create(polyline.Points.Select((p) => new Vector2((float)p.X, (float)p.Y)).ToArray(), thickness, sensor, PolylineMesher.JointStyle.ROUND, PolylineMesher.EndCapStyle.ROUND, false);

        // The mesher's arrays can be longer than their Count, so only the used prefix is kept.
        var vertices = result.Vertices.GetArray().Take((int)result.Vertices.Count).ToArray();
        var indices = result.Indices.GetArray().Take((int)result.Indices.Count).ToArray(); 

        var indexOffset = hashGrid.GetIndexOffset((float)start.X, (float)start.Y);

        for (var i = 0; i < indices.Length; i++) indices[i] += (ushort)indexOffset;

        hashGrid.Add(vertices, indices);
    }

    /// <summary>
    /// A unit quad template, with five floats per corner: x, y, u, v, sensor. The corners sit at
    /// ±0.5.
    /// </summary>
    private float[] quadVertices = { -0.5f, -0.5f, 0.0f, 0.0f, 0.0f,
                          0.5f, -0.5f, 1.0f, 0.0f, 0.0f,
                          0.5f, 0.5f, 1.0f, 1.0f, 0.0f,
                          -0.5f, 0.5f, 0.0f, 1.0f, 0.0f };

    /// <summary>
    /// Scratch copies are overwritten on every point Add, and the same array instances go to
    /// hashGrid.Add each time.
    /// </summary>
    private float[] quadVerticesBuffer = { -0.5f, -0.5f, 0.0f, 0.0f, 0.0f,
                         0.5f, -0.5f, 1.0f, 0.0f, 0.0f,
                         0.5f, 0.5f, 1.0f, 1.0f, 0.0f,
                         -0.5f, 0.5f, 0.0f, 1.0f, 0.0f };

    private ushort[] quadIndices = { 0, 1, 2, 2, 3, 0 };
    private ushort[] quadIndicesBuffer = { 0, 1, 2, 2, 3, 0 };

    public void Add(Point2D position, float radius, float sensor)
    {
        for (var i = 0; i < this.quadVertices.Length; i += 5)
        {
            // Scaling by radius makes the side equal to radius: radius 4 at (10,20) gives x from 8
            // to 12 and y from 18 to 22.
            quadVerticesBuffer[i] = this.quadVertices[i] * radius + (float)position.X;
            quadVerticesBuffer[i + 1] = this.quadVertices[i + 1] * radius + (float)position.Y;
            quadVerticesBuffer[i + 4] = sensor;
        }
        // The offset is taken from the first corner (bottom-left), not from the center.
        var offsetIndex = hashGrid.GetIndexOffset(quadVerticesBuffer[0], quadVerticesBuffer[1]);
        for (var i = 0; i < quadIndices.Length; i++) quadIndicesBuffer[i] = (ushort)(quadIndices[i] + offsetIndex);

        hashGrid.Add(quadVerticesBuffer, quadIndicesBuffer);
    }

    public LayerType GetLayerType()
    {
        return layerType;
    }

    public void Draw(Vector3 position)
    {
        if (shader is null) return;
        if (batch is null) return;

        shader.Bind();
        batch.Begin();


        if (ranges is not null)
        {
            for (var o = 0; o < ranges.Length; o++)
            {
                // Byte channels are normalized to the 0..1 range.
                var color = new Vector4((float)ranges[o].Color.Red / 255, (float)ranges[o].Color.Green / 255, (float)ranges[o].Color.Blue / 255, (float)ranges[o].Color.Alpha / 255);
                shader.SetVector4f(ShaderString.GetColor(o), color);
                shader.SetFloat(ShaderString.GetMin(o), ranges[o].StartRange);
                shader.SetFloat(ShaderString.GetMax(o), ranges[o].EndRange);
            }

            // The count tells the shader how many range uniforms are valid. It is 0 when no legend
            // has been set.
            shader.SetInteger("count", ranges.Length);   
        }
        else
        {
            shader.SetInteger("count", 0);   
        }

        // The loops span -(blockDistance-1) to blockDistance-1, so the default of 2 visits a 3x3
        // block of cells. Each step is ceil(HalfSize*2) from the truncated position.
        for (var j = -blockDistance + 1; j <= blockDistance - 1; j++)
        {
            for (var i = -blockDistance + 1; i <= blockDistance - 1; i++)
            {
                var x = (int)position.X + (i * (int)float.Ceiling(hashGrid.HalfSize * 2));
                var y = (int)position.Y + (j * (int)float.Ceiling(hashGrid.HalfSize * 2));

                DrawGrid(x, y, batch);
            }
        }

    }

    private unsafe void DrawGrid(float x, float y, Batch batch)
    {
        // Cells with no stored geometry add nothing to the batch.
        if (hashGrid.Check(x, y))
        {
            var vertices = hashGrid.GetVertices(x, y);
            var indices = hashGrid.GetIndices(x, y);

            batch.AddVertices(vertices.GetPointer(), vertices.GetSize());
            batch.AddIndices(indices.GetPointer(), indices.GetSize());

        }
        batch.End();
    }
    /// <summary>
    /// Defaults to 2 cells until ViewDistance is set.
    /// </summary>
    private int blockDistance = 2;


}
