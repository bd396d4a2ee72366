namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// Wrap modes chosen by index; the order must match wherever they are mapped to GL values.
/// </summary>
public enum TextureClamp
{
    ClampToEdge = 0,
    MirroredRepeat = 1,
    Repeat = 2
}

/// <summary>
/// Only the mipmap variants need mipmaps; use them for minification only.
/// </summary>
public enum TextureFilter
{
    Nearest = 0,
    Linear = 1,
    NearestMipmapNearest = 2,
    LinearMipmapNearest = 3,
    NearestMipmapLinear = 4,
    LinearMipmapLinear = 5
}
