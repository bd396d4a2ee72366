/*
 * State of one particle: type, position, velocity, size, colour, life values, rotation and angular
 * velocity.
 */
using System.Numerics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public struct Particle
{
    public int Type;
    public Vector3 Position;
    public Vector3 Velocity;
    public float LifeTime;
    public float Size;
    public float Life;
    public Vector4 Color;
    public float AngularVelocity;
    public float Rotation;
}
