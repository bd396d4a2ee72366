/*
 * Channel layouts and a raw pixel buffer with its size. G/R and GA/RG share values, so each pair
 * picks the same GL format.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public enum ImageFormat
{
    G = 0,
    R = 0,
    GA = 1,
    RG = 1,
    RGB = 2,
    RGBA = 3
}

public struct ImageData
{
    public ImageFormat ImageFormat;
    public byte[] Data;
    public uint Width;
    public uint Height;
}
