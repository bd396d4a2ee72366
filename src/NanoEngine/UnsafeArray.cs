namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// A growable array that hands out its backing store: only the first Count items of GetArray are
/// in use, and the store is replaced when it grows.
/// </summary>
public sealed class UnsafeArray<T> where T : unmanaged
{
    private T[] array;

    public UnsafeArray(int capacity)
    {
        array = new T[Math.Max(capacity, 1)];
    }

    public uint Count { get; private set; }

    public T this[int index]
    {
        get => array[index];
        set => array[index] = value;
    }

    public T this[uint index]
    {
        get => array[index];
        set => array[index] = value;
    }

    public T[] GetArray()
    {
        return array;
    }

    public void Append(T value)
    {
        Reserve(Count + 1);
        array[Count++] = value;
    }

    public void AppendRange(T[] values, uint count)
    {
        Reserve(Count + count);
        Array.Copy(values, 0, array, Count, count);
        Count += count;
    }

    /// <summary>
    /// Drops the last n items, or all of them when there are fewer.
    /// </summary>
    public void PopN(uint n)
    {
        Count -= Math.Min(n, Count);
    }

    /// <summary>
    /// Empties the array; with clearData the items in use are also zeroed.
    /// </summary>
    public void Clear(bool clearData)
    {
        if (clearData)
            Array.Clear(array, 0, (int)Count);
        Count = 0;
    }

    /// <summary>
    /// At least doubles the store, so a run of Appends copies it only a few times.
    /// </summary>
    private void Reserve(uint size)
    {
        if (size > array.Length)
            Array.Resize(ref array, (int)Math.Max(size, 2 * (uint)array.Length));
    }
}
