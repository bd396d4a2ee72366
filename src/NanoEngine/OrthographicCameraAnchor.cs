/*
 * Anchor choices for an orthographic camera: center or top-left.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public enum OrthographicCameraAnchor
{
    Center = 0,
    TopLeft = 1
}
