/*
 * Plain data for an implement: an array of transforms, an array of flags, a visibility flag and a
 * vehicle ID.
 */
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

internal struct Implement
{
    public Transform[] Transform;
    public bool[] State;
    public bool Visible;
    public uint VehicleID;
}
