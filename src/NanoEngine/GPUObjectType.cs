/*
 * Kinds of GPU object passed to GPUObjectManager when handles are allocated and freed.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

internal enum GPUObjectType
{
    VertexArray = 0,
    VertexBuffer = 1,
    IndexBuffer = 2,
    Framebuffer = 3,
    Texture = 4,
    Shader = 5
}
