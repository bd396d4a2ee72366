/*
 * Plain data for text: per-glyph size, advance and bearings with a SubTexture, and per-font size,
 * scale, ascent, descent and line height, along with the stb_truetype font info and the raw font
 * bytes.
 */
using StbTrueTypeSharp;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public struct CharInfo
{
    public int Width;
    public int Height;
    public int Advance;
    public int BearingX;
    public int BearingY;
    public SubTexture Subtexture;
}

public struct FontData
{
    public float FontSize;
    public float Scale;
    public int Ascent;
    public int Descent;
    public int LineHeight;
    public StbTrueType.stbtt_fontinfo Info;
    public byte[] Data;
}
