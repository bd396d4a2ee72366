/*
 * Collects vertex and index bytes in pinned CPU arrays, then uploads and draws them together. The
 * expected order is SetShader, then Begin to reset the write cursors, then repeated AddVertices,
 * AddIndices and AddTexture calls (checking HasSpace first), with MakeSlot optionally splitting
 * indexed ranges. End or Flush then uploads, binds the collected textures, draws and calls Begin
 * again. BatchStatistics counts the objects, vertices, indices and draw calls since the last
 * reset, and can be summed or scaled.
 */
using System.Diagnostics;
using System.Numerics;
using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public unsafe struct BatchStatistics
{
    public uint DrawCalls;
    public uint ObjectCount;
    public uint VertexCount;
    public uint IndexCount;

    public static BatchStatistics operator +(BatchStatistics a, BatchStatistics b)
    {
        return new BatchStatistics()
        {
            DrawCalls = a.DrawCalls + b.DrawCalls,
            ObjectCount = a.ObjectCount + b.ObjectCount,
            VertexCount = a.VertexCount + b.VertexCount,
            IndexCount = a.IndexCount + b.IndexCount
        };
    }

    public static BatchStatistics operator *(BatchStatistics a, uint m)
    {
        return new BatchStatistics()
        {
            DrawCalls = a.DrawCalls * m,
            ObjectCount = a.ObjectCount * m,
            VertexCount = a.VertexCount * m,
            IndexCount = a.IndexCount * m
        };
    }
}

public unsafe class Batch: IDisposable
{
    private const uint maxTextureSlots = 32;

    /// <summary>
    /// Created by both constructors. The index buffer is created only when the first constructor
    /// gets a nonzero index count.
    /// </summary>
    private VertexBuffer? vertexBuffer;
    private IndexBuffer? indexBuffer;

    private VertexArray vertexArray;

    private uint sendCount;

    private float[]? vertices; 
    private uint[]? indices;
    
    /// <summary>
    /// Write cursors into the pinned arrays. Each Add call advances its cursor by the bytes it
    /// copied, and Begin rewinds both.
    /// </summary>
    private byte* vertexPtr;
    private byte* indexPtr;
    
    /// <summary>
    /// Bytes written so far in this batch, compared against the byte capacities below.
    /// </summary>
    private uint vertexSize;
    private uint indexSize;
    
    private uint maxVertexSize;
    private uint maxIndexSize;
    
    /// <summary>
    /// Bytes per vertex, taken from the layout. It stays zero when no layout is given.
    /// </summary>
    private uint vertexStride;

    private Texture[] texturesSlots;
    private uint currentTextureSlot;

    private Shader? shader;

    private BatchStatistics statistics;
    
    /// <summary>
    /// Index ranges that Draw issues as separate partial draws. currentSlot is the one that
    /// AddIndices is filling.
    /// </summary>
    private BatchSlot[] slots;
    private uint currentSlot;
  
    /// <summary>
    /// With indexCount 0, no index buffer or index array is made, and maxIndexSize is 0.
    /// </summary>
    public Batch(uint vertexCount, uint indexCount, BufferLayout? bufferLayout, Primitive primitive)
    {
        
        //Use DynamicDraw for mesh we want to update frequently.

        if(bufferLayout != null)
            vertexStride = bufferLayout.GetStride();
        
        // Capacities are in bytes. For example, 1000 vertices with a 20-byte stride give 20000
        // bytes and a vertex array of 1000 * 5 floats, with indices at 4 bytes each.
        maxVertexSize = vertexCount * vertexStride;
        maxIndexSize = indexCount * sizeof(int);

        vertexBuffer = new VertexBuffer(vertexCount * vertexStride, Buffer.Type.DynamicDraw, bufferLayout);
        vertexArray = new VertexArray(primitive);
        vertexArray.AddVertexBuffer(vertexBuffer);
        
        if (indexCount != 0)
        {
            indexBuffer = new IndexBuffer(indexCount * sizeof(int), Buffer.Type.DynamicDraw);
            vertexArray.SetIndexBuffer(indexBuffer);
            indices = GC.AllocateArray<uint>((int)indexCount, pinned: true); 
        }
        
        vertices = GC.AllocateArray<float>((int)(vertexCount * (vertexStride / sizeof(float))), pinned: true); 
        texturesSlots = new Texture[16];
        slots = new BatchSlot[64];
    }
    
    /// <summary>
    /// Vertex-only batch. maxIndexSize stays 0, so HasIndexSpace holds only for a size of 0.
    /// </summary>
    public Batch(uint vertexCount, BufferLayout? bufferLayout, Primitive primitive)
    {
        if(bufferLayout != null)
            vertexStride = bufferLayout.GetStride();
        
        maxVertexSize = vertexCount * vertexStride;
      
        vertexBuffer = new VertexBuffer(vertexCount * vertexStride, Buffer.Type.DynamicDraw, bufferLayout);
        vertexArray = new VertexArray(primitive);
        vertexArray.AddVertexBuffer(vertexBuffer);
        vertices = GC.AllocateArray<float>((int)(vertexCount * (vertexStride / sizeof(float))), pinned: true);
        texturesSlots = new Texture[16];
        slots = new BatchSlot[64];
    }

    public void Dispose()
    {
        vertexBuffer.Dispose();
        indexBuffer?.Dispose();
        vertexArray.Dispose();
    }
    
    /// <summary>
    /// The saved pointers outlive the fixed blocks. This relies on the arrays not moving, so they are
    /// allocated pinned; Close replaces vertices.
    /// </summary>
    public void Begin()
    {
        fixed (float* p = vertices)
            vertexPtr = (byte*)p;
        
        // With no index array, fixed yields a null pointer, so indexPtr is null.
        fixed(uint* p = indices)
            indexPtr = (byte*)p;
        
        vertexSize = 0;
        indexSize = 0;
        
        currentTextureSlot = 0;
        currentSlot = 0;
        // Slot 0 is reset to cover the batch from its start.
        slots[currentSlot].FirstVertex = 0;
        slots[currentSlot].FirstIndex = 0;
        slots[currentSlot].IndexCount = 0;
        
        // Flush counts its draw after this reset. As a result, once End returns, GetStatistics
        // shows zero counts with DrawCalls at 1, so read the batch totals before End.
        ResetStatistics();
    }

    public void End()
    {
        Flush();
    }

    /// <summary>
    /// The new slot starts where the running statistics totals stand. For that reason, statistics
    /// must not be reset between Begin and the last MakeSlot.
    /// </summary>
    public void MakeSlot()
    {
        
        // End and make the new batch set like this one
        currentSlot++;
        
        slots[currentSlot].FirstVertex = statistics.VertexCount;
        slots[currentSlot].FirstIndex = statistics.IndexCount;
        slots[currentSlot].IndexCount = 0;
    }
    
    public void Draw()
    {
        // Draw all batches
        shader?.Bind();

        //Only one batch
        if(currentSlot == 0 && slots[0].IndexCount == 0)
        {
            RendererCommand.Draw(vertexArray, vertexArray.HasIndexBuffer() ? indexSize / sizeof(int) :  vertexSize / vertexStride);
        }
        else
        {
            for(uint i = 0; i < currentSlot + 1;i++)
            {
                BatchSlot slot = slots[i];
                // Slots that received no indices are skipped.
                if (slot.IndexCount == 0) continue;
                RendererCommand.DrawPartialIndexed(vertexArray, slot.FirstVertex, slot.FirstIndex, slot.IndexCount);
            }
        }
    }

    public void SendToGPU()
    {
        // The vertex array is bound before the uploads so the buffers being filled are its own.
        vertexArray.Bind();

        // Overflow is only written to the trace, and the upload proceeds.
        if(vertexSize > maxVertexSize || indexSize > maxIndexSize)
            Trace.WriteLine($"BATCH OVERFLOW! vtx {vertexSize}/{maxVertexSize} idx {indexSize}/{maxIndexSize}");

        // Only the bytes written this batch are uploaded.
        if(indexSize != 0)
        {
            fixed (void* p = indices)
                indexBuffer?.SetData(p, indexSize);
        }
        fixed (void* p = vertices)
            vertexBuffer.SetData(p, vertexSize);
    }

    public void Flush()
    {
        SendToGPU();

        // Bind all textures
        for(uint i = 0; i < currentTextureSlot; i++)
        {
            texturesSlots[i].Bind(i);
        }
        
        Draw();

        // Starts a fresh batch, so the same Batch can be filled again right away.
        Begin();
        
        statistics.DrawCalls++;
    }

    /// <summary>
    /// Returns the number of vertices already written, for offsetting the indices of the next
    /// object. For example, 240 bytes at a stride of 20 gives 12.
    /// </summary>
    public uint GetIndexOffset()
    {
        return vertexSize / vertexStride;
    }
    
    public bool HasVertexSpace(uint size)
    {
        return vertexSize + size <= maxVertexSize;
    }

    public bool HasIndexSpace(uint size)
    {
        return indexSize + size <= maxIndexSize;
    }
    
    //Return whether it has enough space to hold the returned data, if false run de the Draw pipeline again
    public bool HasSpace(uint vertexSize, uint indexSize)
    {
        return this.vertexSize + vertexSize <= maxVertexSize && this.indexSize + indexSize <= maxIndexSize;
    }
    /// <summary>
    /// size is in bytes. ObjectCount counts calls to this method, not indices.
    /// </summary>
    public void AddVertices(void* data, uint size)
    {
        Debug.Assert(vertexSize + size <= maxVertexSize, "Maximo de vertices atigido");
        
        System.Buffer.MemoryCopy(data, vertexPtr, maxVertexSize, size);
        vertexPtr += size;
        vertexSize += size;
        
        statistics.ObjectCount++;
        statistics.VertexCount += (size / vertexStride);
    }
    
    /// <summary>
    /// size is in bytes at 4 bytes per index, so 6 indices are 24 bytes. The count is added to the
    /// current slot.
    /// </summary>
    public void AddIndices(void* data, uint size)
    {
        Debug.Assert(indexSize + size <= maxIndexSize, "Maximo de indices atigido");
        
        System.Buffer.MemoryCopy(data, indexPtr, maxIndexSize, size);
        indexPtr += size;
        indexSize += size;
        
        uint indexCount = size / sizeof(int);
        
        statistics.IndexCount += indexCount;
        slots[currentSlot].IndexCount += indexCount;
    }
    
    //Returns slot
    public int AddTexture(Texture texture)
    {
        if(texture == null)
            return -1;
        
        int slot = FindTexture(texture);

        if (slot == -1)
        {
            texturesSlots[currentTextureSlot++] = texture;
            return (int)currentTextureSlot - 1;
        }

        return slot;
    }
    
    /// <summary>
    /// A null shader is ignored and the previous shader is kept. The uf_textures array is filled
    /// with 0 to 31 so that element i samples texture unit i.
    /// </summary>
    public void SetShader(Shader shader)
    {
        if (shader == null)
            return;
        
        this.shader = shader;

        int[] samplers = new int[maxTextureSlots];
        for (uint i = 0; i < maxTextureSlots; i++)
        {
            samplers[i] = (int)i;
        }
                
        shader.Bind();
        shader.SetIntArray("uf_textures", samplers, maxTextureSlots);
    }

    public void ResetStatistics()
    {
        statistics.DrawCalls = 0;
        statistics.ObjectCount = 0;
        statistics.VertexCount = 0;
        statistics.IndexCount = 0;
    }

    public BatchStatistics GetStatistics()
    {
        return statistics;
    }

    /// <summary>
    /// Once the vertex array is empty, a later Begin sets vertexPtr to null.
    /// </summary>
    public void Close()
    {
        vertices = Array.Empty<float>();
        GC.Collect();
    }

    /// <summary>
    /// Linear search over the used slots, matching textures by GetID.
    /// </summary>
    private int FindTexture(Texture texture)
    {
        for (int i = 0; i < currentTextureSlot; i++)
        {
            if(texturesSlots[i].GetID() == texture.GetID())
                return i;
        }

        return -1;
    }
}
