// Stand-in for the glTF loading library, which no registry serves here: it parses a .gltf file's JSON with System.Text.Json into the schema types that ResourceLoader reads.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solribex.Apresentacao.GlTFLoader
{
    /// <summary>
    /// Reads a .gltf file from disk into the schema types below.
    /// </summary>
    public static class Interface
    {
        private static readonly JsonSerializerOptions Options = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter<global::GlTFLoader.Schema.Accessor.TypeEnum>() },
        };

        public static global::GlTFLoader.Schema.Gltf LoadModel(string path)
        {
            return JsonSerializer.Deserialize<global::GlTFLoader.Schema.Gltf>(File.ReadAllText(path), Options);
        }
    }
}

namespace GlTFLoader.Schema
{
    /// <summary>
    /// The root of a glTF file. Only the parts the loader reads are kept.
    /// </summary>
    public class Gltf
    {
        public Buffer[] Buffers { get; set; }
        public BufferView[] BufferViews { get; set; }
        public Accessor[] Accessors { get; set; }
        public Mesh[] Meshes { get; set; }
        public Material[] Materials { get; set; }
        public Node[] Nodes { get; set; }
        public Scene[] Scenes { get; set; }
    }

    public class Buffer
    {
        public string Uri { get; set; }
    }

    public class BufferView
    {
        public int Buffer { get; set; }
        public int ByteOffset { get; set; }
        public int ByteLength { get; set; }
        public int? ByteStride { get; set; }
    }

    /// <summary>
    /// The type is read as a string such as "VEC3", the component type as a number such as 5125.
    /// </summary>
    public class Accessor
    {
        public int? BufferView { get; set; }
        public int ByteOffset { get; set; }
        public int Count { get; set; }
        public TypeEnum Type { get; set; }
        public ComponentTypeEnum ComponentType { get; set; }

        public enum ComponentTypeEnum { BYTE = 5120, UNSIGNED_BYTE = 5121, SHORT = 5122, UNSIGNED_SHORT = 5123, UNSIGNED_INT = 5125, FLOAT = 5126 }

        public enum TypeEnum { SCALAR, VEC2, VEC3, VEC4, MAT2, MAT3, MAT4 }
    }

    public class Scene
    {
        public string Name { get; set; }
        public int[] Nodes { get; set; }
    }

    /// <summary>
    /// Missing translation, rotation and scale take the glTF defaults.
    /// </summary>
    public class Node
    {
        public string Name { get; set; }
        public int[] Children { get; set; }
        public int? Mesh { get; set; }
        public float[] Translation { get; set; } = { 0, 0, 0 };
        public float[] Rotation { get; set; } = { 0, 0, 0, 1 };
        public float[] Scale { get; set; } = { 1, 1, 1 };
    }

    public class Mesh
    {
        public string Name { get; set; }
        public MeshPrimitive[] Primitives { get; set; }
    }

    public class MeshPrimitive
    {
        public Dictionary<string, int> Attributes { get; set; }
        public int? Indices { get; set; }
        public int? Material { get; set; }
    }

    public class Material
    {
        public string Name { get; set; }
        public MaterialPbrMetallicRoughness PbrMetallicRoughness { get; set; } = new();
    }

    public class MaterialPbrMetallicRoughness
    {
        public float[] BaseColorFactor { get; set; } = { 1, 1, 1, 1 };
        public float MetallicFactor { get; set; } = 1;
        public float RoughnessFactor { get; set; } = 1;
    }
}
