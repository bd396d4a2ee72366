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

/// <summary>
/// One vertex input of a shader. Offset is set by the BufferLayout that holds it.
/// </summary>
public class LayoutElement
{
    public Shader.DataType Type;
    public string Name;
    public bool Normalized;
    public uint Offset;

    public LayoutElement(Shader.DataType type, string name, bool normalized = false)
    {
        Type = type;
        Name = name;
        Normalized = normalized;
    }

    public uint ComponentCount => Type switch
    {
        Shader.DataType.Vector2f or Shader.DataType.Vector2i => 2,
        Shader.DataType.Vector3f or Shader.DataType.Vector3i => 3,
        Shader.DataType.Vector4f or Shader.DataType.Vector4i => 4,
        Shader.DataType.Matrix3f => 9,
        Shader.DataType.Matrix4f => 16,
        Shader.DataType.None => 0,
        _ => 1
    };

    /// <summary>
    /// Every component is 4 bytes, a bool included.
    /// </summary>
    public uint Size => ComponentCount * 4;

    /// <summary>
    /// Integer inputs reach the shader unconverted, through the integer attribute pointer.
    /// </summary>
    public bool IsInteger => Type is Shader.DataType.Int or Shader.DataType.Vector2i or Shader.DataType.Vector3i or Shader.DataType.Vector4i or Shader.DataType.Bool;
}
