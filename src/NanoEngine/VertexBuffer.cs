/*
 * Owns one OpenGL ES array buffer. Both constructors generate it, bind it to ArrayBuffer and
 * allocate size bytes, using the usage hint that Buffer.BufferType holds at the Buffer.Type index.
 * One constructor fills the buffer from a pointer and the other leaves it uninitialized; both then
 * register it with GPUObjectManager. Writes and reads bind the buffer themselves and leave it
 * bound. Realloc replaces the GL object with one of a new size and copies the overlapping bytes,
 * so both the ID and GetSize change. The layout is only stored for callers, and Dispose deletes
 * and unregisters the handle once.
 */
using System;
using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public class VertexBuffer : IDisposable
{
    private uint vbo;
    private uint size;
    private BufferLayout layout;
    private Buffer.Type type;
    private bool dispose;

    public unsafe VertexBuffer(void* vertices, uint size, Buffer.Type type, BufferLayout layout)
    {
        this.layout = layout;
        this.type = type;

        GPUContext.GL.GenBuffers(1, out vbo);

        // BufferData acts on whatever is bound to ArrayBuffer, so the new buffer must be bound
        // first.
        Bind();
        GPUContext.GL.BufferData(BufferTargetARB.ArrayBuffer, (nuint)size, vertices, Buffer.BufferType[(int)type]);

        this.size = size;

        GPUObjectManager.Alloc(GPUObjectType.VertexBuffer, vbo);
    }

    public unsafe VertexBuffer(uint size, Buffer.Type type, BufferLayout layout)
    {
        this.layout = layout;
        this.type = type;

        GPUContext.GL.GenBuffers(1, out vbo);
        Bind();
        // A null pointer reserves size bytes with undefined contents, to be filled later through
        // SetData.
        GPUContext.GL.BufferData(BufferTargetARB.ArrayBuffer, (nuint)size, null, Buffer.BufferType[(int)type]);

        this.size = size;

        GPUObjectManager.Alloc(GPUObjectType.VertexBuffer, vbo);
    }

    public void Dispose()
    {
        if (!dispose)
        {
            dispose = true;
            GPUContext.GL.DeleteBuffers(1, in vbo);
            GPUObjectManager.Free(GPUObjectType.VertexBuffer, vbo);
        }
    }

    public void Bind()
    {
        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
    }

    public void Unbind()
    {
        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, 0);
    }

    public void SetLayout(BufferLayout layout)
    {
        this.layout = layout;
    }

    public uint GetID()
    {
        return vbo;
    }

    public BufferLayout GetLayout()
    {
        return layout;
    }

    public uint GetSize()
    {
        return size;
    }

    public unsafe void SetData(void* data, uint size)
    {
        // A zero size returns before binding. Otherwise bytes are written from offset 0, so size
        // must not exceed GetSize().
        if (size == 0) return;

        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
        GPUContext.GL.BufferSubData(BufferTargetARB.ArrayBuffer, 0, (nuint)size, data);
    }

    /// <summary>
    /// Unlike the two-argument overload, this one has no zero check; offset plus size must stay
    /// within GetSize().
    /// </summary>
    public unsafe void SetData(void* data, uint size, int offset)
    {
        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
        GPUContext.GL.BufferSubData(BufferTargetARB.ArrayBuffer, (nint)offset, (nuint)size, data);
    }

    public unsafe void GetData(void* destination, uint size, uint offset = 0)
    {
        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, vbo);
        // Maps only the requested byte range for reading. The destination must hold at least size
        // bytes, and the buffer is unmapped after the copy.
        void* mapped = GPUContext.GL.MapBufferRange(BufferTargetARB.ArrayBuffer, (nint)offset, (nuint)size, MapBufferAccessMask.MapReadBit);
        if (mapped == null)
        {
            throw new Exception("Falha ao mapear buffer.");
        }

        System.Buffer.MemoryCopy(mapped, destination, size, size);
        GPUContext.GL.UnmapBuffer(BufferTargetARB.ArrayBuffer);
    }

    public unsafe void Realloc(uint newSize)
    {
        // Equal sizes return early and keep the same handle. Any other size, even a smaller one,
        // creates a new buffer.
        if (newSize == size) return;

        GPUContext.GL.GenBuffers(1, out uint newVbo);
        GPUContext.GL.BindBuffer(BufferTargetARB.ArrayBuffer, newVbo);
        GPUContext.GL.BufferData(BufferTargetARB.ArrayBuffer, (nuint)newSize, null, Buffer.BufferType[(int)type]);

        // Copiar dados
        GPUContext.GL.BindBuffer(BufferTargetARB.CopyReadBuffer, vbo);
        // The old buffer sits on CopyReadBuffer and the new one on CopyWriteBuffer; the old one is
        // deleted only after this copy has read from it.
        GPUContext.GL.BindBuffer(BufferTargetARB.CopyWriteBuffer, newVbo);
        // Only the overlap is copied. Growing from 1024 to 4096 bytes copies 1024 and leaves the
        // rest undefined; shrinking from 4096 to 1024 keeps the first 1024.
        uint copySize = (size < newSize) ? size : newSize;
        GPUContext.GL.CopyBufferSubData(GLEnum.CopyReadBuffer, GLEnum.CopyWriteBuffer, 0, 0, (nuint)copySize);

        // Deletar o antigo
        GPUContext.GL.DeleteBuffers(1, in vbo);
        GPUObjectManager.Free(GPUObjectType.VertexBuffer, vbo);

        // Atualizar handle
        vbo = newVbo;
        // From here GetID returns the new handle, so anything that cached the old ID must fetch it
        // again.
        size = newSize;
        GPUObjectManager.Alloc(GPUObjectType.VertexBuffer, vbo);
    }
}
