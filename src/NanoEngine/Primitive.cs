/*
 * Draw primitive kinds; their values equal the OpenGL draw-mode constants.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public enum Primitive
{
    Triangle = 4,
    Line = 1,
    LineLoop = 2,
    LineStrip = 3,
    Point = 0
}
