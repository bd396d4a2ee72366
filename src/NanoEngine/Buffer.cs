/*
 * Names the kinds of buffer usage. BufferType lists the OpenGL ES usage hints in the same order as
 * the first four Type values.
 */
using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public static class Buffer
{
    public enum Type
    {
        StaticDraw,
        DynamicDraw,
        StaticCopy,
        DynamicCopy,
        DynamicStorege
    }

    public static BufferUsageARB[] BufferType =
    {
        BufferUsageARB.StaticDraw,
        BufferUsageARB.DynamicDraw,
        BufferUsageARB.StaticCopy,
        BufferUsageARB.DynamicCopy,
    };
}
