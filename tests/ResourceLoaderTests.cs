/*
 * Covers ResourceLoader's asset unpacking, its glTF model reading and its font loading. Model data
 * is checked through the NodeData and MeshData it returns, and font data through FontData and the
 * native pointer held in its Info. One test writes its own glTF and binary buffer under
 * ResourceLoader.TemporaryPath and then loads them by a path relative to that folder. The loaded
 * data is compared with hand-worked values.
 */
using System.Numerics;
using Solribex.Apresentacao.Mapa3DLight.Avalonia;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Xunit;

namespace Mapa3DLight.Tests;

public class ResourceLoaderTests
{
    [Fact]
    public void InitUnpacksTheAssetsAndLoadModelReadsAPlaceholder()
    {
        // Init must run before any Load call. It takes the assets from the assembly that holds
        // Mapa3DLightComponent.
        ResourceLoader.Init(typeof(Mapa3DLightComponent).Assembly);

        Assert.Contains("v_sensor", ResourceLoader.LoadText("Assets/legend.vs"));
        NodeData node = Assert.Single(ResourceLoader.LoadModel("Assets/Pulverizador.gltf").Children);
        // One primitive a colour, paired by index as VehicleDraw reads them.
        Assert.Equal(2, node.Meshes.Count);
        Assert.Equal(new Vector4(0.6f, 0.6f, 0.6f, 1), node.Materials[1].Albedo);
        // 24 vertices and 36 indices are the counts for a box with four vertices and two triangles
        // on each face.
        Assert.Equal(24, node.Meshes[1].Vertices.Length);
        Assert.Equal(36, node.Meshes[1].Indices.Length);
        // Folding Vector3.Min over all positions gives the smallest corner of the second mesh.
        Assert.Equal(new Vector3(-11.2f, -0.3f, 0), node.Meshes[1].Vertices.Select(v => v.Position).Aggregate(Vector3.Min));
        Assert.Equal(new Vector3(1, 1, 1), node.Transform.Scale);
    }

    [Fact]
    public void LoadModelReadsInterleavedAndSharedViewsAndLeavesMissingNormalsAtZero()
    {
        string folder = Path.Combine(ResourceLoader.TemporaryPath, "Mapa3DLight.Tests");
        Directory.CreateDirectory(folder);
        // The buffer is 124 bytes: 72 for three vertices of six floats, 12 for six ushort indices
        // and 40 for ten floats. This puts the three views at offsets 0, 72 and 84.
        using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, "Shared.bin"))))
        {
            // Three vertices of position and normal side by side, six indices, then a float to
            // skip before three positions.
            for (int v = 0; v < 3; v++)
                foreach (float f in new float[] { v, 10 + v, 20 + v, 0, 1, v })
                    writer.Write(f);
            foreach (ushort i in new ushort[] { 0, 1, 2, 2, 1, 0 })
                writer.Write(i);
            foreach (float f in new float[] { 99, 5, 6, 7, 8, 9, 10, 11, 12, 13 })
                writer.Write(f);
        }
        // Accessors 0 and 1 share view 0 with a 24-byte stride, and accessor 1 starts 12 bytes in
        // to read the normals. Accessor 3 starts 6 bytes into view 1, so it reads the last three
        // indices, 2, 1, 0. Accessor 4 starts 4 bytes into view 2 and skips the 99.
        File.WriteAllText(Path.Combine(folder, "Shared.gltf"), """
            {"scenes":[{"nodes":[0]}],"nodes":[{"mesh":0}],"materials":[{}],"buffers":[{"uri":"Shared.bin"}],
             "bufferViews":[{"buffer":0,"byteOffset":0,"byteLength":72,"byteStride":24},{"buffer":0,"byteOffset":72,"byteLength":12},{"buffer":0,"byteOffset":84,"byteLength":40}],
             "accessors":[{"bufferView":0,"count":3,"type":"VEC3","componentType":5126},{"bufferView":0,"byteOffset":12,"count":3,"type":"VEC3","componentType":5126},
                          {"bufferView":1,"count":3,"type":"SCALAR","componentType":5123},{"bufferView":1,"byteOffset":6,"count":3,"type":"SCALAR","componentType":5123},
                          {"bufferView":2,"byteOffset":4,"count":3,"type":"VEC3","componentType":5126}],
             "meshes":[{"primitives":[{"attributes":{"POSITION":0,"NORMAL":1},"indices":2,"material":0},{"attributes":{"POSITION":4},"indices":3,"material":0}]}]}
            """);

        List<MeshData> meshes = ResourceLoader.LoadModel("Mapa3DLight.Tests/Shared.gltf").Children[0].Meshes;

        // Vertex v was written as (v, 10+v, 20+v), followed by the normal (0, 1, v).
        Assert.Equal(new[] { new Vector3(0, 10, 20), new Vector3(1, 11, 21), new Vector3(2, 12, 22) }, meshes[0].Vertices.Select(v => v.Position));
        Assert.Equal(new[] { new Vector3(0, 1, 0), new Vector3(0, 1, 1), new Vector3(0, 1, 2) }, meshes[0].Vertices.Select(v => v.Normal));
        Assert.Equal(new uint[] { 0, 1, 2 }, meshes[0].Indices);
        Assert.Equal(new[] { new Vector3(5, 6, 7), new Vector3(8, 9, 10), new Vector3(11, 12, 13) }, meshes[1].Vertices.Select(v => v.Position));
        // The second primitive has no NORMAL attribute, so every normal keeps its default of zero.
        Assert.All(meshes[1].Vertices, v => Assert.Equal(Vector3.Zero, v.Normal));
        Assert.Equal(new uint[] { 2, 1, 0 }, meshes[1].Indices);
    }

    [Fact]
    public unsafe void LoadFontInfoStillReadsTheFontDataAfterACompactingCollection()
    {
        // A font small enough for the heap that compacts, from fonts-urw-base35.
        FontData font = ResourceLoader.LoadFont("/usr/share/fonts/opentype/urw-base35/NimbusSans-Regular.otf", 32);

        // This is a blocking, compacting collection of all generations, so any unpinned array in
        // the small-object heap may move.
        GC.Collect(2, GCCollectionMode.Forced, true, true);

        // The check passes only if the native pointer stored in Info still equals the array's
        // address at this point. Otherwise the font reader would be reading memory the GC has
        // moved.
        fixed (byte* data = font.Data)
            Assert.True(font.Info.data == data);
        Assert.True(font.LineHeight > 0);
    }
}
