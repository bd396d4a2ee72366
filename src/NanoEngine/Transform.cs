using System.Numerics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// Position, rotation and scale of an object. new Transform() is the identity, with a scale of one.
/// </summary>
public struct Transform
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Scale;

    public Transform() : this(Vector3.Zero, Quaternion.Identity, Vector3.One) { }

    public Transform(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        Position = position;
        Rotation = rotation;
        Scale = scale;
    }

    /// <summary>
    /// Scales, then rotates, then translates, as ApplyPoint does.
    /// </summary>
    public Matrix4x4 ToMatrix()
    {
        return Matrix4x4.CreateScale(Scale) * Matrix4x4.CreateFromQuaternion(Rotation) * Matrix4x4.CreateTranslation(Position);
    }

    /// <summary>
    /// Places this transform, given in the parent's frame, in the parent's space: a child at (0, -1)
    /// of a parent at (5, 5) turned a quarter to the left lands at (6, 5).
    /// </summary>
    public Transform Apply(Transform parent)
    {
        return new Transform(parent.ApplyPoint(Position), Quaternion.Concatenate(Rotation, parent.Rotation), parent.Scale * Scale);
    }

    public Vector3 ApplyPoint(Vector3 point)
    {
        return Vector3.Transform(point * Scale, Rotation) + Position;
    }
}
