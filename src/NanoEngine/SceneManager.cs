using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public struct MaterialData {
  public Vector4 Albedo;
  public float Metallic;
  public float Roughness;
  public float AO;

  /// <summary>
  /// default(MaterialData) skips this constructor and gives all zeros, including a transparent
  /// black albedo.
  /// </summary>
  public MaterialData() {
    Albedo = new Vector4(1);
    Metallic = 0.5f;
    Roughness = 0.5f;
    AO = 1;
  }
}

/// <summary>
/// Parent and Children are not linked automatically. Code that adds a child must set its Parent
/// too.
/// </summary>
public class NodeData {
  public string Name;
  public Transform Transform;
  public List<MeshData> Meshes;
  public List<MaterialData> Materials;
  public NodeData? Parent;
  public List<NodeData> Children;

  public NodeData(string name) {
    Name = name;
    Children = new();

    Materials = new();
    Meshes = new();
    Parent = null;
    Transform = new();
  }
}
