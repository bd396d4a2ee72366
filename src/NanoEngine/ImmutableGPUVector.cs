/*
 * Wraps one vertex array, with a vertex buffer and an optional index buffer, that grows by
 * appending raw bytes. Sizes are tracked in bytes. AddVertices and AddIndices write at the current
 * end and, when capacity would be passed, grow it in steps of the initial count and reallocate
 * through the vertex array. SaveState copies the used bytes into CPU arrays and disposes the
 * vertex array. RestoreState rebuilds the GPU objects at the grown capacity and re-appends those
 * copies, so the two calls must come in that order.
 */
using System;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    internal sealed class ImmutableGPUVector : IDisposable
    {
	/// <summary>
	/// Growth steps in elements, taken from the counts passed to Initialize.
	/// </summary>
	private uint baseIndexCount;
	private uint baseVertexCount;

	private VertexBuffer? vertexBuffer = null;
	private IndexBuffer? indexBuffer = null;
	private VertexArray? vertexArray = null;

	private BufferLayout bufferLayout;
	private Primitive primitive;

	/// <summary>
	/// Bytes written so far; the max fields hold the current capacity in bytes.
	/// </summary>
	private uint vertexSize = 0;
	private uint indexSize = 0;
	private uint maxVertexSize = 0;
	private uint maxIndexSize = 0;
	private uint vertexStride;

	private byte[]? vertexBufferCPUData = null;
	private byte[]? indexBufferCPUData = null;

        public ImmutableGPUVector(uint vertexCount, uint indexCount, BufferLayout bufferLayout, Primitive primitive)
	{
            Initialize(vertexCount, indexCount, bufferLayout, primitive);
        }

	public ImmutableGPUVector(uint vertexCount, BufferLayout bufferLayout, Primitive primitive)
        {
            Initialize(vertexCount, bufferLayout, primitive);
        }

	public unsafe void AddVertices(void* data, uint size)
	{
		if (vertexSize + size > maxVertexSize)
		{
                    // Loops so that one large append can take several steps. Example: with a
                    // 20-byte stride and a base of 2000 vertices, the step is 40000 bytes, and
                    // 38000 used plus 4000 added grows capacity from 40000 to 80000.
                    while (vertexSize + size > maxVertexSize)
                        maxVertexSize += (baseVertexCount * vertexStride);
                    // Passes the new vertex capacity in bytes, whereas ReallocIndices below takes
                    // a count of indices.
                    vertexArray!.ReallocVertices(maxVertexSize);
		}
                // The offset is the byte position just past the data already written.
                vertexBuffer!.SetData(data, size, (int)vertexSize);
		vertexSize += size;
	}

	public unsafe void AddIndices(void* data, uint size)
        {
		if (indexSize + size > maxIndexSize)
		{
                    while (indexSize + size > maxIndexSize)
                        maxIndexSize += baseIndexCount * sizeof(uint);
                    vertexArray!.ReallocIndices(maxIndexSize / sizeof(uint));
		}
                indexBuffer!.SetData(data, size, (int)indexSize);
		indexSize += size;
	}

	public void Draw()
	{
		// Indexed arrays draw indexSize / 4 indices; otherwise the count is the number of
		// vertices, found by dividing the used bytes by the stride.
		RendererCommand.Draw(vertexArray!, vertexArray!.HasIndexBuffer() ? indexSize / sizeof(uint) : vertexSize / vertexStride);
	}

	public uint VerticesCount() 
    {
		return vertexSize / vertexStride; 
	}
	
	public uint IndicesCount() 
    { 
		return indexSize / sizeof(uint); 
	}
	
	public VertexArray GetVertexArray()
	{
		return vertexArray!;
	}

	public void Dispose()
	{
		vertexArray!.Dispose();
		vertexBuffer!.Dispose();
		// indexBuffer is null when built with no indices, which is why only this call uses ?.
		indexBuffer?.Dispose();
	}

	public unsafe void SaveState()
	{
		vertexBufferCPUData = new byte[vertexSize];
		indexBufferCPUData = new byte[indexSize];

		fixed (void* ptr = vertexBufferCPUData)
		{
			vertexArray!.GetVertexBuffer(0).GetData(ptr, vertexSize, 0);
		}

		fixed (void* ptr = indexBufferCPUData)
		{
			vertexArray!.GetIndexBuffer()!.GetData(ptr, indexSize, 0);
		}

		// From here until RestoreState, the GPU data exists only in the two CPU copies.
		vertexArray.Dispose();
    }

	public unsafe void RestoreState()
	{
        // Save the current state
        uint currentVertexSize = vertexSize;
        // Initialize resets both sizes to zero, so the used byte counts must be read first.
        uint currentIndexSize = indexSize;

        // Reset the vertex and index buffers
        Initialize(maxVertexSize / vertexStride, maxIndexSize / sizeof(uint), bufferLayout, primitive);

		//restore vertex and index buffer

		fixed (void* ptr = vertexBufferCPUData)
		{
			// The new buffers were sized to the old maximum, so this append fits without growing.
			// The grown capacity also becomes the new growth step.
			AddVertices(ptr, currentVertexSize);
		}

		fixed (void* ptr = indexBufferCPUData)
		{
			AddIndices(ptr, currentIndexSize);
		}

		// Drops the CPU copies, so the next RestoreState needs a fresh SaveState.
		vertexBufferCPUData = null;
		indexBufferCPUData = null;
    }

	/// <summary>
	/// When bufferLayout is null, vertexStride keeps its previous value, which starts at 0.
	/// </summary>
	private void Initialize(uint vertexCount, uint indexCount, BufferLayout bufferLayout, Primitive primitive)
	{
		this.bufferLayout = bufferLayout;
		this.primitive = primitive;
		baseVertexCount = vertexCount;
		baseIndexCount = indexCount;

		if (bufferLayout != null)
			vertexStride = bufferLayout.GetStride();
	
		maxVertexSize = vertexCount * vertexStride;
		maxIndexSize = indexCount * sizeof(uint);

		vertexBuffer = new VertexBuffer(vertexCount * vertexStride, Buffer.Type.DynamicDraw, bufferLayout);
		vertexArray = new VertexArray(primitive);
		vertexArray.AddVertexBuffer(vertexBuffer);
		
		// A zero index count creates no index buffer, so Draw falls back to counting vertices.
		if (indexCount != 0)
		{
			indexBuffer = new IndexBuffer(indexCount * sizeof(uint), Buffer.Type.DynamicDraw);
			vertexArray.SetIndexBuffer(indexBuffer);
		}
		
		vertexSize = 0;
		indexSize = 0;
	}
	/// <summary>
	/// Vertex-only variant: the index capacity and growth step are both 0 and no index buffer is
	/// created.
	/// </summary>
	public void Initialize(uint vertexCount, BufferLayout bufferLayout, Primitive primitive)
	{
		this.bufferLayout = bufferLayout;
		this.primitive = primitive;
		baseVertexCount = vertexCount;
		baseIndexCount = 0;

		if (bufferLayout != null)
			vertexStride = bufferLayout.GetStride();
	
		maxVertexSize = vertexCount * vertexStride;
		maxIndexSize = 0;

		vertexBuffer = new VertexBuffer(vertexCount * vertexStride, Buffer.Type.DynamicDraw, bufferLayout);
		vertexArray = new VertexArray(primitive);
		vertexArray.AddVertexBuffer(vertexBuffer);
		
		vertexSize = 0;
		indexSize = 0;
	}

    }

}
