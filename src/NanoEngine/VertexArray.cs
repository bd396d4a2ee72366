using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// Owns one GL vertex array and the buffers it draws from. Each vertex buffer's layout is bound at
/// the next attribute locations, 0 to n in order, and Dispose releases the buffers too.
/// </summary>
public class VertexArray : IDisposable
{
    private uint vao;
    private Primitive primitive;
    private List<VertexBuffer> vertexBuffers = new List<VertexBuffer>();
    private IndexBuffer? indexBuffer;
    private uint attributeCount;
    private bool dispose;

    public VertexArray(Primitive primitive)
    {
        this.primitive = primitive;
        vao = GPUContext.GL.GenVertexArray();
        GPUObjectManager.Alloc(GPUObjectType.VertexArray, vao);
    }

    public void AddVertexBuffer(VertexBuffer vertexBuffer)
    {
        vertexBuffers.Add(vertexBuffer);
        attributeCount = BindAttributes(vertexBuffer, attributeCount);
    }

    public void SetIndexBuffer(IndexBuffer indexBuffer)
    {
        this.indexBuffer = indexBuffer;
        Bind();
        GPUContext.GL.BindBuffer(BufferTargetARB.ElementArrayBuffer, indexBuffer.GetID());
    }

    public bool HasIndexBuffer()
    {
        return indexBuffer != null;
    }

    public IndexBuffer? GetIndexBuffer()
    {
        return indexBuffer;
    }

    public VertexBuffer GetVertexBuffer(int index)
    {
        return vertexBuffers[index];
    }

    public PrimitiveType GetPrimitive()
    {
        return (PrimitiveType)primitive;
    }

    /// <summary>
    /// The number of vertices the first buffer holds: 48 bytes at an 8-byte stride give 6.
    /// </summary>
    public uint GetCount()
    {
        return vertexBuffers[0].GetSize() / vertexBuffers[0].GetLayout().GetStride();
    }

    public void Bind()
    {
        GPUContext.GL.BindVertexArray(vao);
    }

    /// <summary>
    /// Grows the first vertex buffer to size bytes, keeping its data, and binds the new GL buffer
    /// at the same locations.
    /// </summary>
    public void ReallocVertices(uint size)
    {
        vertexBuffers[0].Realloc(size);
        BindAttributes(vertexBuffers[0], 0);
    }

    /// <summary>
    /// Grows the index buffer to count indices, keeping its data.
    /// </summary>
    public void ReallocIndices(uint count)
    {
        indexBuffer!.Realloc(count * sizeof(uint));
        SetIndexBuffer(indexBuffer);
    }

    public void Dispose()
    {
        if (dispose) return;
        dispose = true;
        foreach (VertexBuffer vertexBuffer in vertexBuffers)
            vertexBuffer.Dispose();
        indexBuffer?.Dispose();
        GPUContext.GL.DeleteVertexArray(vao);
        GPUObjectManager.Free(GPUObjectType.VertexArray, vao);
    }

    /// <summary>
    /// Returns the location after the buffer's last element. A buffer without a layout binds none.
    /// </summary>
    private unsafe uint BindAttributes(VertexBuffer vertexBuffer, uint location)
    {
        BufferLayout layout = vertexBuffer.GetLayout();
        if (layout == null) return location;

        Bind();
        vertexBuffer.Bind();
        foreach (LayoutElement element in layout.Elements())
        {
            GPUContext.GL.EnableVertexAttribArray(location);
            if (element.IsInteger)
                GPUContext.GL.VertexAttribIPointer(location, (int)element.ComponentCount, VertexAttribIType.Int, layout.GetStride(), (void*)element.Offset);
            else
                GPUContext.GL.VertexAttribPointer(location, (int)element.ComponentCount, VertexAttribPointerType.Float, element.Normalized, layout.GetStride(), (void*)element.Offset);
            location++;
        }

        return location;
    }
}
