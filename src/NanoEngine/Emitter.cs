using System.Numerics;
using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// One emitter as ParticleSystem updates and draws it. The generated values run from each Min to
/// Min plus its Range, in the emitter's own frame, which Transform places.
/// </summary>
public struct EmitterData
{
    public Emitter Emitter;
    public Texture Texture;
    public Vector4 Color;
    public Vector3 MinPosition;
    public Vector3 PositionRange;
    public float MinLife;
    public float LifeRange;
    public Vector3 MinVelocity;
    public Vector3 VelocityRange;
    public float MinSize;
    public float SizeRange;
    public bool Visible;
    public bool Running;
    public Transform Transform;
}

/// <summary>
/// Keeps its Particle records in two GPU buffers. Update runs the bound Particle shader over the
/// current buffer and writes the result into the other by transform feedback, which then becomes
/// the current one; Render draws the current one as points.
/// </summary>
public class Emitter
{
    private VertexArray[] vertexArrays = new VertexArray[2];
    private int current;

    public unsafe Emitter(uint count)
    {
        // In the order of Particle's fields, as Particle.vs reads them and writes them back.
        BufferLayout bufferLayout = new BufferLayout(
            new LayoutElement(Shader.DataType.Int, "inType"),
            new LayoutElement(Shader.DataType.Vector3f, "inPosition"),
            new LayoutElement(Shader.DataType.Vector3f, "inVelocity"),
            new LayoutElement(Shader.DataType.Float, "inLifetime"),
            new LayoutElement(Shader.DataType.Float, "inSize"),
            new LayoutElement(Shader.DataType.Float, "inLife"),
            new LayoutElement(Shader.DataType.Vector4f, "inColor"),
            new LayoutElement(Shader.DataType.Float, "inAngularVelocity"),
            new LayoutElement(Shader.DataType.Float, "inRotation"));

        // Zeroed records are generator slots: the first Update gives each of them a particle.
        Particle[] particles = new Particle[count];
        fixed (Particle* ptr = particles)
        {
            for (int i = 0; i < vertexArrays.Length; i++)
            {
                vertexArrays[i] = new VertexArray(Primitive.Point);
                vertexArrays[i].AddVertexBuffer(new VertexBuffer(ptr, count * (uint)sizeof(Particle), Buffer.Type.DynamicCopy, bufferLayout));
            }
        }
    }

    public void Update()
    {
        int next = 1 - current;
        GPUContext.GL.Enable(EnableCap.RasterizerDiscard);
        GPUContext.GL.BindBufferBase(BufferTargetARB.TransformFeedbackBuffer, 0, vertexArrays[next].GetVertexBuffer(0).GetID());
        GPUContext.GL.BeginTransformFeedback(PrimitiveType.Points);
        RendererCommand.Draw(vertexArrays[current]);
        GPUContext.GL.EndTransformFeedback();
        GPUContext.GL.BindBufferBase(BufferTargetARB.TransformFeedbackBuffer, 0, 0);
        GPUContext.GL.Disable(EnableCap.RasterizerDiscard);
        current = next;
    }

    public void Render()
    {
        RendererCommand.Draw(vertexArrays[current]);
    }
}
