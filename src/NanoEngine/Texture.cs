/*
 * Wraps an OpenGL ES 2D texture. The constructor creates the GL object, sets filtering and
 * wrapping from a TextureSampling, uploads the ImageData bytes as unsigned bytes, builds mipmaps
 * when a mipmap minification filter is chosen, and registers the handle with GPUObjectManager.
 * Enum values index straight into the static GL lookup tables, so the order of each enum and the
 * order of its table must stay aligned. Bind and Unbind select a texture unit first. Dispose
 * deletes the GL texture once and unregisters it.
 */
using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public enum TextureClamp
{
    ClampToEdge = 0,
    MirroredRepeat = 1,
    Repeat = 2
}

public enum TextureFilter
{
    Nearest = 0,
    Linear = 1,
    NearestMipmapNearest = 2,
    LinearMipmapNearest = 3,
    NearestMipmapLinear = 4,
    LinearMipmapLinear = 5
}

/// <summary>
/// How a texture is filtered and wrapped.
/// </summary>
public struct TextureSampling
{
    public TextureFilter MinFilter;
    public TextureFilter MagFilter;
    public TextureClamp Clamp;

    /// <summary>
    /// Linear filtering, clamped to the edge.
    /// </summary>
    public static TextureSampling Smooth()
    {
        return new TextureSampling { MinFilter = TextureFilter.Linear, MagFilter = TextureFilter.Linear, Clamp = TextureClamp.ClampToEdge };
    }
}

/// <summary>
/// A 2D texture uploaded from ImageData.
/// </summary>
public class Texture : IDisposable
{
    /// <summary>
    /// GL values in the order of TextureFilter, TextureClamp and ImageFormat.
    /// </summary>
    private static readonly GLEnum[] filters = { GLEnum.Nearest, GLEnum.Linear, GLEnum.NearestMipmapNearest, GLEnum.LinearMipmapNearest, GLEnum.NearestMipmapLinear, GLEnum.LinearMipmapLinear };
    private static readonly GLEnum[] clamps = { GLEnum.ClampToEdge, GLEnum.MirroredRepeat, GLEnum.Repeat };
    private static readonly GLEnum[] formats = { GLEnum.Red, GLEnum.RG, GLEnum.Rgb, GLEnum.Rgba };
    private static readonly GLEnum[] internalFormats = { GLEnum.R8, GLEnum.RG8, GLEnum.Rgb8, GLEnum.Rgba8 };

    private uint id;
    private bool dispose;

    public unsafe Texture(ImageData image, TextureSampling sampling)
    {
        id = GPUContext.GL.GenTexture();
        GPUContext.GL.BindTexture(GLEnum.Texture2D, id);
        // Casting the enum to int picks the table entry, so LinearMipmapLinear (5) maps to
        // GLEnum.LinearMipmapLinear.
        GPUContext.GL.TexParameter(GLEnum.Texture2D, GLEnum.TextureMinFilter, (int)filters[(int)sampling.MinFilter]);
        GPUContext.GL.TexParameter(GLEnum.Texture2D, GLEnum.TextureMagFilter, (int)filters[(int)sampling.MagFilter]);
        GPUContext.GL.TexParameter(GLEnum.Texture2D, GLEnum.TextureWrapS, (int)clamps[(int)sampling.Clamp]);
        GPUContext.GL.TexParameter(GLEnum.Texture2D, GLEnum.TextureWrapT, (int)clamps[(int)sampling.Clamp]);
        // Pinning the array gives GL a stable pointer during the upload; GL reads Width×Height
        // pixels of the chosen format from it.
        fixed (byte* data = image.Data)
        {
            GPUContext.GL.TexImage2D(GLEnum.Texture2D, 0, internalFormats[(int)image.ImageFormat], image.Width, image.Height, 0, formats[(int)image.ImageFormat], GLEnum.UnsignedByte, data);
        }

        // Values above Linear are the four mipmap filters. GL treats a texture that uses one of
        // them without mip levels as incomplete, so the levels are generated from level 0.
        if (sampling.MinFilter > TextureFilter.Linear)
            GPUContext.GL.GenerateMipmap(GLEnum.Texture2D);
        GPUObjectManager.Alloc(GPUObjectType.Texture, id);
    }

    /// <summary>
    /// The slot is an offset from Texture0, so slot 2 activates unit Texture2; that unit stays
    /// active after the call.
    /// </summary>
    public void Bind(uint slot)
    {
        GPUContext.GL.ActiveTexture(GLEnum.Texture0 + (int)slot);
        GPUContext.GL.BindTexture(GLEnum.Texture2D, id);
    }

    public void Unbind(uint slot)
    {
        GPUContext.GL.ActiveTexture(GLEnum.Texture0 + (int)slot);
        GPUContext.GL.BindTexture(GLEnum.Texture2D, 0);
    }

    public uint GetID()
    {
        return id;
    }

    /// <summary>
    /// The flag turns repeated calls into no-ops, so the handle is deleted and freed from
    /// GPUObjectManager only once.
    /// </summary>
    public void Dispose()
    {
        if (dispose) return;
        dispose = true;
        GPUContext.GL.DeleteTexture(id);
        GPUObjectManager.Free(GPUObjectType.Texture, id);
    }
}

/// <summary>
/// A texture and the four texture coordinates of the area in it that is used.
/// </summary>
public struct SubTexture
{
    public Texture Texture;
    public System.Numerics.Vector2[] TextureCoordinates;
}
