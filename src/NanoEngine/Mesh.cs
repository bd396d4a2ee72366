/*
 * A named mesh: vertices with position and normal, plus uint indices.
 */
using System.Numerics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public struct VertexData
{
    public Vector3 Position;
    public Vector3 Normal;
}

public struct MeshData
{
    public string Name;
    public VertexData[] Vertices;
    public uint[] Indices;
}
