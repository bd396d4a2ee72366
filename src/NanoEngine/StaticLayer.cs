/*
 * Holds one layer of 2D map geometry (filled polygons, thick polylines or sized quads) in a
 * HashGrid of square cells, and draws the cells around a position with a shared shader and legend
 * ranges. The constructor picks the vertex layout from the layer type: COLOR layers carry
 * position, uv and sensor per vertex, while the others carry position and sensor. Each Add builds
 * vertices and indices, shifts the indices by the offset the grid returns for the shape's first
 * point, and passes both to the grid. Draw uploads the ranges, updates the grid, then draws a
 * square block of cells.
 */
using System.Linq;
using System.Diagnostics;
using Solribex.Mapa.Mensagens.Mapas.Dados;
using Solribex.Mathematics.Model.Geometry.DoublePrecision;
using Solribex.Mathematics.Model.Drawing;
using System.Numerics;
using System;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    internal sealed class StaticLayer
    {

        private LayerType layerType;
        private HashGrid hashGrid;
        private LegendWithPaint legend;
        private ColorRange[] ranges;
        private Shader shader;
        private Batch batch;
        public bool IsVisible { get; set; } = true;
        public float ViewDistance {
            get {
                // Returns the width that Draw covers, for example blockDistance 2 with HalfSize 50
                // gives 5 cells of 100, 500.
                return (2 * blockDistance + 1) * hashGrid.HalfSize * 2.0f;
            }
            set {
                // The inverse of the getter, rounded up to whole cells. For example, value 500 with
                // HalfSize 50 gives ceil(400 / 200) = 2.
                blockDistance = (int)MathF.Ceiling((value - 2.0f * hashGrid.HalfSize) / (4 * hashGrid.HalfSize));
            }
        }
        public int BlockDistance {
            get {
                return blockDistance;
            }
        }

        public float HalfSize {
            get {
                return hashGrid.HalfSize;
            }
        }

        public uint BaseMemorySize {
            get {
                return hashGrid.BaseMemorySize;
            }
        }
        public LayerType LayerType {
            get => layerType;
        }

        /// <summary>
        /// A unit square centred on the origin with five floats per vertex: x, y, u, v and a last
        /// slot. The quad Add overwrites that last slot with the sensor value.
        /// </summary>
        private float[] quadVertices = new float[] {
            -0.5f,-0.5f,0.0f,0.0f,0.0f,
            0.5f,-0.5f,1.0f,0.0f,0.0f,
            0.5f,0.5f,1.0f,1.0f,0.0f,
            -0.5f,0.5f,0.0f,1.0f,0.0f
        };

        private float[] quadVerticesBuffer = {
            -0.5f,-0.5f,0.0f,0.0f,0.0f,
            0.5f,-0.5f,1.0f,0.0f,0.0f,
            0.5f,0.5f,1.0f,1.0f,0.0f,
            -0.5f,0.5f,0.0f,1.0f,0.0f
        };

        /// <summary>
        /// Two triangles covering the square, wound 0-1-2 and 2-3-0.
        /// </summary>
        private uint[] quadIndices = {
            0,1,2,
            2,3,0
        };
        private uint[] quadIndicesBuffer = { 
            0, 1, 2,
            2, 3, 0
        };

        /// <summary>
        /// The number of cells drawn on each side of the centre cell. The default of 2 gives a 5 by
        /// 5 block.
        /// </summary>
        private int blockDistance = 2;

        /// <summary>
        /// The vertex layout must match what the Add methods write. COLOR uses 5 floats per vertex,
        /// as the quad Add produces, and other types use 3, as the polygon Add produces.
        /// </summary>
        public StaticLayer(LayerType layerType,float gridHalfSize,uint baseMemorySize,Batch batch,Shader shader) {
            this.layerType = layerType;
            if (layerType == LayerType.COLOR) {
                hashGrid = new HashGrid(gridHalfSize, baseMemorySize,
                    new BufferLayout(
                        new LayoutElement(Shader.DataType.Vector2f, "v_position"),
                        new LayoutElement(Shader.DataType.Vector2f, "v_uv"),
                        new LayoutElement(Shader.DataType.Float, "v_sensor")));

            }
            else {
                hashGrid = new HashGrid(gridHalfSize, baseMemorySize,
                    new BufferLayout(
                        new LayoutElement(Shader.DataType.Vector2f, "v_position"),
                        new LayoutElement(Shader.DataType.Float, "v_sensor")));
            }
            this.shader = shader;
            this.batch = batch;
        }

        /// <summary>
        /// Copies the ranges so Draw can upload them without querying the legend again.
        /// ShaderString holds 32 names, so the range count must stay at 32 or below.
        /// </summary>
        public void SetLegend(LegendWithPaint legend) {
            this.legend = legend;
            
            this.ranges = legend.GetRanges().ToArray();
        }
        public void SetShader(Shader shader) {
            this.shader = shader;
        }
        public void SetBatch(Batch batch) {
            this.batch = batch;
        }

        /// <summary>
        /// Drops a closing point that repeats the first one. A square given as 5 points whose last
        /// equals the first is triangulated from 4. Earcut receives flat x, y pairs with no holes
        /// and returns indices into those points, which are then shifted by the grid offset.
        /// </summary>
        public void Add(Polygon2D polygon,float sensor) {
            Debug.Assert(layerType == LayerType.VECTOR, "Adicinonando poligonos em layer de circulo");
            if (polygon.PolyLine2D.Points.Count == 0) return;
            var points = polygon.PolyLine2D.Points;
            int pointCount = points.Count;
            if (pointCount > 1 && points[0].X == points[pointCount - 1].X && points[0].Y == points[pointCount - 1].Y) { 
                pointCount--;
            }
            var firstPoint = points[0];
            var data = points.Take(pointCount).SelectMany(p => new double[] { p.X, p.Y }).ToArray();
            var indices = Earcut.Tessellate(data, Array.Empty<int>()).ToArray();
            var vertices = points.Take(pointCount).SelectMany(p => new float[] { (float)p.X, (float)p.Y,sensor }).ToArray();
            var inds = indices.Select(i => (uint)(i + hashGrid.GetIndexOffset((float)firstPoint.X, (float)firstPoint.Y))).ToArray();
            hashGrid.Add(vertices, inds);
        }

        /// <summary>
        /// Meshes the line at the given thickness with round joints and caps. Only the first Count
        /// entries of the mesher's vertex and index arrays are used, and every index is shifted by
        /// the offset the grid returns for the first point.
        /// </summary>
        public void Add(PolyLine2D polyline,float thickness,float sensor) {
            if (polyline.Points.Count == 0) return;
            var firstPoint = polyline.Points[0];

            var polylineVertices = polyline.Points.Select(p => new Vector2((float)p.X, (float)p.Y)).ToArray();
            var polylineMesh = PolylineMesher.Create(polylineVertices, thickness, sensor, PolylineMesher.JointStyle.ROUND, PolylineMesher.EndCapStyle.ROUND, false);
            var vertices = polylineMesh.Vertices.GetArray().Take((int)polylineMesh.Vertices.Count).ToArray();
            // A line of one distinct point has no mesh, and HashGrid.Add needs a first vertex.
            if (vertices.Length == 0) return;
            var indices = polylineMesh.Indices.GetArray().Take((int)polylineMesh.Indices.Count).ToArray();
            uint offset = hashGrid.GetIndexOffset((float)firstPoint.X, (float)firstPoint.Y);
            for (int i = 0; i < indices.Length; i++) {
                indices[i] = indices[i] + offset;
            }

            hashGrid.Add(vertices,indices);
        }

        /// <summary>
        /// Scales the unit square so its side equals radius. Position (100, 200) with radius 10
        /// gives corners (95, 195) to (105, 205). The offset is taken from the first corner, and
        /// the assert flags any index that reaches 65535.
        /// </summary>
        public void Add(Point2D position,float radius,float sensor) {
            Debug.Assert(layerType == LayerType.COLOR, "Adicinonando poligonos em layer de circulo");

            float[] data = new float[quadVertices.Length];
            for (int i = 0; i < quadVertices.Length; i += 5)
            {
                data[i] = quadVertices[i] * radius + (float)position.X;
                data[i + 1] = quadVertices[i + 1] * radius + (float)position.Y;
                data[i + 2] = quadVertices[i + 2];
                data[i + 3] = quadVertices[i + 3];
                data[i + 4] = sensor;
            }
            uint offset = hashGrid.GetIndexOffset(data[0],data[1]);
            uint[] inds = new uint[quadIndices.Length];
            for (int i = 0; i < quadIndices.Length; i++)
            {
                inds[i] = quadIndices[i] + offset;
                Debug.Assert(inds[i] != ushort.MaxValue, "Indice exige tamanho maior do que 16 bits");
            }
            hashGrid.Add(data, inds);
        }

        public LayerType GetLayerType() {
            return layerType;
        }

        /// <summary>
        /// Returns without drawing if the shader or batch is missing or the layer is hidden. Colour
        /// bytes map to 0 to 1 (255 gives 1.0). With position (0, 0), HalfSize 50 and BlockDistance
        /// 1, the cells drawn are centred at -100, 0 and 100 on each axis.
        /// </summary>
        public void Draw(System.Numerics.Vector3 position)
        {
            if (shader == null) return;
            if (batch == null) return;
            if (!IsVisible) return;
            shader.Bind();
            if (ranges != null){
                for (int j = 0; j < ranges.Length; j++)
                {
                    Vector4 color = new Vector4(ranges[j].Color.Red / 255f, ranges[j].Color.Green / 255f, ranges[j].Color.Blue / 255f, ranges[j].Color.Alpha / 255f);
                    shader.SetVector4f(ShaderString.GetColor(j), color);
                    shader.SetFloat(ShaderString.GetMin(j), (float)ranges[j].StartRange);
                    shader.SetFloat(ShaderString.GetMax(j), (float)ranges[j].EndRange);
                }
                // The shader reads count to know how many range slots hold data. When no legend is
                // set, 0 is sent.
                shader.SetInteger("count", ranges.Length);
            }
            else
            {
                shader.SetInteger("count", 0);
            }
            Update();
            for (int i = -blockDistance; i <= blockDistance; i++)
            {
                for (int j = -blockDistance; j <= blockDistance; j++)
                {
                    float xx = position.X + (j * hashGrid.HalfSize * 2);
                    float yy = position.Y + (i * hashGrid.HalfSize * 2);
                    DrawGrid(xx, yy, batch);
                }
            }
        }

        /// <summary>
        /// Only cells the grid reports through Check are drawn, using that cell's vertex array and
        /// index count.
        /// </summary>
        private void DrawGrid(float x, float y, Batch batch) {
            if (hashGrid.Check(x,y)) {
                VertexArray array = hashGrid.GetVertexArray(x,y);
                uint size = hashGrid.GetIndexCount(x,y);
                RendererCommand.Draw(array, size);
            }
        }

        private void Update() {
            hashGrid.Update();
        }

        /// <summary>
        /// Both calls pass through to the grid and do nothing when no grid exists.
        /// </summary>
        public void SaveState()
        {
            hashGrid?.SaveState();
        }

        public void RestoreState()
        {
            hashGrid?.RestoreState();
        }
    }
}
