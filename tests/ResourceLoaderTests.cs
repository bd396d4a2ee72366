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
        ResourceLoader.Init(typeof(Mapa3DLightComponent).Assembly);

        Assert.Contains("v_sensor", ResourceLoader.LoadText("Assets/legend.vs"));
        NodeData node = Assert.Single(ResourceLoader.LoadModel("Assets/Pulverizador.gltf").Childern);
        // One primitive a colour, paired by index as VehicleDraw reads them.
        Assert.Equal(2, node.Meshes.Count);
        Assert.Equal(new Vector4(0.6f, 0.6f, 0.6f, 1), node.Materials[1].Albedo);
        Assert.Equal(24, node.Meshes[1].Vertices.Length);
        Assert.Equal(36, node.Meshes[1].Indices.Length);
        Assert.Equal(new Vector3(-11.2f, -0.3f, 0), node.Meshes[1].Vertices.Select(v => v.Position).Aggregate(Vector3.Min));
        Assert.Equal(new Vector3(1, 1, 1), node.Transform.Scale);
    }
}
