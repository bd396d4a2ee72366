/*
 * A vehicle's transform and whether it is visible.
 */
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

internal struct Vehicle
{
    public Transform Transform;
    public bool Visible;
}
