/*
 * Stores vertex and index arrays per geometry under an ID and merges them on demand into one
 * vertex array and one index array. Add, Replace and Remove only mark both merged arrays stale.
 * GetVertices and GetIndices rebuild on their next call and otherwise return the same cached
 * UnsafeArray objects. GetIndices shifts each geometry's indices by the vertices that precede it,
 * which relies on both getters enumerating the same unchanged dictionary in the same order.
 */
using System;
using System.Collections.Generic;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    /// <summary>
    /// Per-geometry storage, whose arrays are appended into the merged arrays on each rebuild.
    /// </summary>
    internal struct Geometry
    {
        public UnsafeArray<float> Vertices;
        public UnsafeArray<uint> Indices;

        public Geometry()
        {
            // A default Geometry has both arrays null, and both getters skip null arrays.
            Vertices = null;
            Indices = null;
        }
    }

    // Lista de geometrias
    internal sealed class GeometryList
    {
        private Dictionary<uint, Geometry> geometries = new Dictionary<uint, Geometry>();
        /// <summary>
        /// IDs count up from zero and are never reused, even after Remove.
        /// </summary>
        private uint lastID = 0;
        /// <summary>
        /// Layout stride in bytes, used to turn a float count into a vertex count.
        /// </summary>
        private uint vertexSize;


        /// <summary>
        /// Merged results that are cleared and refilled on each rebuild rather than replaced.
        /// </summary>
        private UnsafeArray<float> vertices = new UnsafeArray<float>(1024);
        private UnsafeArray<uint> indices = new UnsafeArray<uint>(1024);
        /// <summary>
        /// Both flags start true so the first getter call builds its array.
        /// </summary>
        private bool recalculateVertices = true;
        private bool recalculateIndices = true;

        public GeometryList(BufferLayout bufferLayout)
        {
            vertexSize = bufferLayout.GetStride();
        }

        public uint Add(float[] vertices, uint[] indices)
        {
            Geometry geometry = new Geometry();
            geometry.Vertices = new UnsafeArray<float>(vertices.Length);
            geometry.Indices = new UnsafeArray<uint>(indices.Length);

            geometry.Vertices.AppendRange(vertices, (uint)vertices.Length);
            geometry.Indices.AppendRange(indices, (uint)indices.Length);

            geometries.Add(lastID, geometry);
            recalculateVertices = true;
            recalculateIndices = true;
            // Returns the ID just stored and then advances it, so the first Add returns 0 and the
            // second returns 1.
            return lastID++;
        }

        public void Replace(uint id, float[] vertices, uint[] indices)
        {
            // Throws KeyNotFoundException for an unknown ID. Geometry is a struct, but its fields
            // are references, so clearing and appending change the arrays held in the dictionary.
            Geometry geometry = geometries[id];
            geometry.Vertices.Clear(true);
            geometry.Indices.Clear(true);
            
            geometry.Vertices.AppendRange(vertices, (uint)vertices.Length);
            geometry.Indices.AppendRange(indices, (uint)indices.Length);

            recalculateVertices = true;
            recalculateIndices = true;
        }

        /// <summary>
        /// Unknown IDs are ignored.
        /// </summary>
        public void Remove(uint id)
        {
            geometries.Remove(id);
            recalculateVertices = true;
            recalculateIndices = true;
        }

        public UnsafeArray<float> GetVertices()
        {
            if (recalculateVertices)
            {
                vertices.Clear(true);

                foreach (var geometry in geometries)
                {
                    if (geometry.Value.Vertices != null)
                    {
                        UnsafeArray<float> vertices = geometry.Value.Vertices;
                        this.vertices.AppendRange(vertices.GetArray(), vertices.Count);
                    }
                }
                recalculateVertices = false;
            }

            return vertices;
        }

        public UnsafeArray<uint> GetIndices()
        {
            // Starts at zero, so the first geometry's indices are used unchanged.
            uint indexOffset = 0;
            if (recalculateIndices)
            {
                indices.Clear(true);

                foreach (var geometry in geometries)
                {
                    if (geometry.Value.Indices != null)
                    {
                        uint initialIndex = indices.Count;
                        indices.AppendRange(geometry.Value.Indices.GetArray(), geometry.Value.Indices.Count);

                        // Shifts only the indices just appended, starting from the count before
                        // the append.
                        for (uint i = initialIndex; i < indices.Count; i++)
                        {
                            indices[i] += indexOffset;
                        }

                        if (geometry.Value.Vertices != null)
                        {
                            // Worked example: with a 20-byte stride, a geometry of 15 floats adds
                            // 15 * 4 / 20 = 3, so the next geometry's index 0 becomes 3.
                            indexOffset += geometry.Value.Vertices.Count * sizeof(float) / vertexSize;
                        }
                    }
                }

                recalculateIndices = false;
            }

            return indices;
        }
    }
}
