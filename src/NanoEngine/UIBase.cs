/*
 * Declares the UI element callback delegate and an internal image item with position, size, scale
 * and image type.
 */
using System.Numerics;
using Solribex.Mapa.Mensagens.Mapas.Dados;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public delegate void ElementUICallback(UIElement uiElement);

internal struct ImageItem
{
    public Vector2 Position;
    public Vector2 Size;
    public float Scale;
    public ImageType Type;
}
