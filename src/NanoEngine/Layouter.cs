/*
 * Contract for a UI layout: resize, Perform, draw at a parent offset, handle mouse move, press and
 * release, and register pressed callbacks by index.
 */
using System.Numerics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public interface Layouter
{
    void Resize(Vector2 size);
    void Perform();
    void Draw(Vector2 parentPosition);
    void MouseMove(Vector2 point, Vector2 parentPosition);
    void MousePressed(Vector2 point, Vector2 parentPosition);
    void MouseReleased(Vector2 point, Vector2 parentPosition);
    void SetPressedCallback(int index, ElementUICallback action);
}
