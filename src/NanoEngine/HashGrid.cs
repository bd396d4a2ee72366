using Silk.NET.OpenGLES;
using System;
using System.Collections.Generic;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    /// <summary>
    /// Spatial grid on the X/Y plane. Each cell of side 2*halfSize owns its own growable GPU vertex
    /// and index buffers. Add only queues data; Update uploads it, so uploads happen only where
    /// Update is called.
    /// </summary>
    internal sealed class HashGrid
    {
	private float size = 100;
	/// <summary>
	/// Capacity unit for each cell's buffers: vertex buffers get this many bytes times four, index
	/// buffers this many times six indices, and they grow by those steps.
	/// </summary>
	private uint baseMemorySize = 2000; //max vertex 8000 index 12000, Minecraft chunk 16KB ~ 64x64 block (vertex+index)
		
	private sealed class GridCell
	{
		public readonly List<PendingAdd> Pending;
		public ImmutableGPUVector? ImmutableGPUVector;
        /// <summary>
        /// Running vertex count of everything queued for this cell, counted at Add time so a caller
        /// can offset its indices before the data is uploaded.
        /// </summary>
        public uint IndexOffset;
		public GridCell() 
		{ 
			Pending = new List<PendingAdd>();
            IndexOffset = 0;
			ImmutableGPUVector = null;
		}

		public void SaveState()
        {
			ImmutableGPUVector?.SaveState();
        }

		public void RestoreState()
        {
			ImmutableGPUVector?.RestoreState();
        }
	} 

	/// <summary>
	/// Mesh data waiting in a cell until the next Update.
	/// </summary>
	private struct PendingAdd
	{
		public float[] Vertices;
		public uint[] Indices;
	}
		
	/// <summary>
	/// Maps the packed cell coordinate to a position in cells. Cells are never removed, so these
	/// positions stay valid.
	/// </summary>
	private Dictionary<int, int> cellIndices = new Dictionary<int, int>();
	private List<GridCell> cells = new List<GridCell>();
	private HashSet<int> updateCell = new HashSet<int>();
	private BufferLayout bufferLayout;
	private readonly object gridLock = new object();
	
	public HashGrid(float gridHalfSize, uint baseMemorySize, BufferLayout bufferLayout)
	{
		size = gridHalfSize;
		this.bufferLayout = bufferLayout;
		this.baseMemorySize = baseMemorySize;
	}
	
	public float HalfSize { get => size; }
	public uint BaseMemorySize { get => baseMemorySize; }
		
	/// <summary>
	/// InternalAdd takes the same lock again; this works because C# lock is re-entrant.
	/// </summary>
	public void Update()
	{
		lock (gridLock) // Acquire the lock
		{
            foreach (int cell in updateCell)
			{
				GridCell gridCell = cells[cell];
				foreach (PendingAdd pendingAdd in gridCell.Pending)
				{
					InternalAdd(pendingAdd.Vertices, pendingAdd.Indices);
				}

				gridCell.Pending.Clear();
            }
			updateCell.Clear();
		}
	}
	
	/// <summary>
	/// The cell is chosen only from the first vertex's X and Y, so a mesh that crosses a cell
	/// border is stored whole in that one cell. The incoming arrays are kept by reference, not
	/// copied. Example with halfSize 100: x = 150 gives floor(250/200) = 1, and x = -150 gives
	/// floor(-50/200) = -1.
	/// </summary>
	public void Add(float[] vertices, uint[] indices)
	{
		// Calcular as coordenadas da célula no grid
		int cellX = (int)MathF.Floor((vertices[0] + size) / (2*size));
		int cellY = (int)MathF.Floor((vertices[1] + size) / (2*size));

		// Calcular o índice da célula no vetor de células
		int hashKey = HashCoordinate(cellX, cellY);

		// Adicionar o par (vertices, indices) à célula correspondente
		lock (gridLock) // Acquire the lock
		{
			if (cellIndices.TryGetValue(hashKey, out int key))
			{
				GridCell cell = cells[key];
				cell.Pending.Add(new PendingAdd { Vertices = vertices, Indices = indices });
				// Assumes 4-byte floats: the number of bytes divided by the stride gives the
				// number of vertices. Example: 24 floats with a 32 byte stride is 3 vertices.
				cell.IndexOffset += (uint)((vertices.Length * sizeof(float)) / bufferLayout.GetStride());
				updateCell.Add(key);
			}
			else
			{
                int newKey = cells.Count;
                cellIndices[hashKey] = newKey;

				GridCell gridCell = new GridCell();
				gridCell.Pending.Add(new PendingAdd { Vertices = vertices, Indices = indices });
				gridCell.IndexOffset += (uint)((vertices.Length * sizeof(float)) / bufferLayout.GetStride());
				cells.Add(gridCell);
				updateCell.Add(newKey);
			}
		}
	}

	/// <summary>
	/// Called only from Update. The cell already exists because Add created it, so the cell is
	/// found again from the first vertex. The GPU buffers are created on first upload, which
	/// happens on the GL thread.
	/// </summary>
	unsafe private void InternalAdd(float[] vertices, uint[] indices)
	{
		lock (gridLock) // Acquire the lock
		{
			// Calcular as coordenadas da célula no grid
			int cellX = (int)MathF.Floor((vertices[0] + size) / (2*size));
			int cellY = (int)MathF.Floor((vertices[1] + size) / (2*size));

			// Calcular o índice da célula no vetor de células
			int hashKey = HashCoordinate(cellX, cellY);

			// Adicionar o par (vertices, indices) à célula correspondente
			if (cellIndices.TryGetValue(hashKey, out int key))
			{
				if (cells[key].ImmutableGPUVector == null)
				{
					uint vertexBufferSize = baseMemorySize * sizeof(float);
					uint indexBufferSize = baseMemorySize * 6;
					cells[key].ImmutableGPUVector = new ImmutableGPUVector(vertexBufferSize, indexBufferSize, bufferLayout, Primitive.Triangle);
				}

				// Pin the managed arrays so the GPU buffer code can read from a stable address.
				fixed (void* ptr = vertices)
				{
					cells[key].ImmutableGPUVector!.AddVertices(ptr, (uint)(vertices.Length * sizeof(float)));
				}

				fixed (void* ptr = indices)
				{
					cells[key].ImmutableGPUVector!.AddIndices(ptr, (uint)(indices.Length * sizeof(uint)));
				}
			}
		}
	}

	public uint GetIndexOffset(float x, float y)
	{
		lock (gridLock) // Acquire the lock
		{
			// Calcular as coordenadas da célula no grid
			int cellX = (int)MathF.Floor((x + size) / (2*size));
			int cellY = (int)MathF.Floor((y + size) / (2*size));

			// Calcular o índice da célula no vetor de células
			int hashKey = HashCoordinate(cellX, cellY);

			if (cellIndices.TryGetValue(hashKey, out int key))
			{
				return cells[key].IndexOffset;
			}
            return 0;
        }
    }

    public bool Check(float x, float y)
    {
        lock (gridLock) // Acquire the lock
        {
            // Calcular as coordenadas da célula no grid
            int cellX = (int)MathF.Floor((x + size) / (2 * size));
            int cellY = (int)MathF.Floor((y + size) / (2 * size));

            return cellIndices.ContainsKey(HashCoordinate(cellX, cellY));
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException when no cell exists at that point; call Check first. Returns
    /// null when the cell has queued data but no upload yet.
    /// </summary>
    public VertexArray? GetVertexArray(float x, float y)
	{
		lock (gridLock) // Acquire the lock
		{
            // Calcular as coordenadas da célula no grid
            int cellX = (int)MathF.Floor((x + size) / (2 * size));
            int cellY = (int)MathF.Floor((y + size) / (2 * size));
            
			// Calcular o índice da célula no vetor de células

			return cells[cellIndices[HashCoordinate(cellX, cellY)]].ImmutableGPUVector?.GetVertexArray();
		}
	}

	/// <summary>
	/// Also throws for a missing cell. The count covers only uploaded indices, not data still
	/// queued.
	/// </summary>
	public uint GetIndexCount(float x, float y)
	{
		lock (gridLock) // Acquire the lock
		{
            // Calcular as coordenadas da célula no grid
            int cellX = (int)MathF.Floor((x + size) / (2 * size));
            int cellY = (int)MathF.Floor((y + size) / (2 * size));

			// Calcular o índice da célula no vetor de células
			return cells[cellIndices[HashCoordinate(cellX, cellY)]].ImmutableGPUVector?.IndicesCount() ?? 0;
		}
	}

	/// <summary>
	/// Flushes the queued data first so it is included in the copy. Every cell then has a GPU
	/// vector, because each cell is created with a pending entry.
	/// </summary>
	public void SaveState()
	{
		lock (gridLock) // Acquire the lock
		{
			Update();

			foreach (GridCell gridCell in cells)
			{
				gridCell.ImmutableGPUVector!.SaveState();
			}
		}
	}

	/// <summary>
	/// Rebuilds the GPU buffers from the saved copies, then uploads any data added while the state
	/// was saved.
	/// </summary>
	public void RestoreState()
    {
		lock (gridLock) // Acquire the lock
		{
			foreach(GridCell gridCell in cells)
			{
				gridCell.ImmutableGPUVector?.RestoreState();
			}

			Update();
		}
    }
	
	/// <summary>
	/// Packs the low 16 bits of each coordinate, so cells 65536 apart on the same axis share a key.
	/// Negative values wrap: -1 becomes 0xFFFF.
	/// </summary>
	private int HashCoordinate(int x, int y)
	{
		// Combina as coordenadas x e y em um único inteiro
		return (x & 0xFFFF) | ((y & 0xFFFF) << 16);
	}

    }

}
