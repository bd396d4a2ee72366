using System.Buffers;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

//List of elements of shader vertex input
public class BufferLayout
{
    private List<LayoutElement> elements;
    private uint stride;
    
    public BufferLayout(params LayoutElement[] values)
    {
        elements = new List<LayoutElement>();
        
        if (values != null)
        {
            for(int i = 0; i < values.Length; i++)
                elements.Add(values[i]);
        }
        
        CalculateOffsetsAndStride();
    }

    public IEnumerable<LayoutElement> Elements()
    {
        for (int i = 0; i < elements.Count;i++)
        {
            yield return elements[i];
        }
    }

    public uint GetStride()
    {
        return stride;
    }

    /// <summary>
    /// Elements are packed tightly in declared order: a Vector3f then a Vector3f give offsets 0 and
    /// 12 and a stride of 24.
    /// </summary>
    private void CalculateOffsetsAndStride()
    {
        uint offset = 0;
        stride = 0;
        foreach (LayoutElement element in elements)
        {
            element.Offset = offset;
            offset += element.Size;
            stride += element.Size;
        }
    }
}
