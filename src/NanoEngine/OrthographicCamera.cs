using System.Numerics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// An orthographic projection Size units wide and high, with its origin where Anchor says. Depth
/// runs from -1000 to 1000 units about the camera.
/// </summary>
public class OrthographicCamera
{
    public Vector2 Size;
    public OrthographicCameraAnchor Anchor;

    public OrthographicCamera(Vector2 size, OrthographicCameraAnchor anchor)
    {
        Size = size;
        Anchor = anchor;
    }

    /// <summary>
    /// The view is the inverse of the camera transform, so a camera scaled by s shows s times as
    /// much of the world. With TopLeft, y runs down as on a screen.
    /// </summary>
    public Matrix4x4 GetProjectionViewMatrix(Transform camera)
    {
        Matrix4x4.Invert(camera.ToMatrix(), out Matrix4x4 view);
        Matrix4x4 projection = Anchor == OrthographicCameraAnchor.Center
            ? Matrix4x4.CreateOrthographicOffCenter(-Size.X / 2, Size.X / 2, -Size.Y / 2, Size.Y / 2, -1000, 1000)
            : Matrix4x4.CreateOrthographicOffCenter(0, Size.X, Size.Y, 0, -1000, 1000);
        return view * projection;
    }
}
