/*
 * Declares the fixed-buffer capacity used by IntListData, plus enums for UI element states and
 * particle types.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

internal enum Capacity
{
    ILFixed = 128
}

public enum UIElementState
{
    None = 0,
    Hover = 1,
    Clicked = 2
}

public enum ParticleType
{
    Generator = 0,
    Normal = 1
}
