/*
 * Records where a batch's vertices and indices start, and how many indices it covers.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public struct BatchSlot
{
    public uint FirstVertex;
    public uint FirstIndex;
    public uint IndexCount;
}
