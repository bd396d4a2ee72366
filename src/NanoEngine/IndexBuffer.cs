using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// A GL buffer of indices. GL buffers are untyped, so it keeps its data as VertexBuffer does; the
/// VertexArray that it is set on binds it as the element buffer. Every index array here is 4 bytes
/// a value, hence the default ElementType.
/// </summary>
public class IndexBuffer : VertexBuffer
{
    public unsafe IndexBuffer(void* indices, uint size, Buffer.Type type) : base(indices, size, type, null) { }

    /// <summary>
    /// Allocates size bytes with no initial contents.
    /// </summary>
    public IndexBuffer(uint size, Buffer.Type type) : base(size, type, null) { }

    public DrawElementsType ElementType { get; set; } = DrawElementsType.UnsignedInt;

    /// <summary>
    /// The number of indices the buffer holds.
    /// </summary>
    public uint GetCount()
    {
        return GetSize() / sizeof(uint);
    }
}
