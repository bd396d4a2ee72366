/*
 * Axis-aligned 2D box stored as its min and max corners. Unite returns a new box grown to cover
 * another box or a point, leaving the original unchanged, and Size returns the extent.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public struct AABB2
{
    
    private System.Numerics.Vector2 min;
    private System.Numerics.Vector2 max;

    public AABB2(System.Numerics.Vector2 min, System.Numerics.Vector2 max)
    {
        this.min = min;
        this.max = max;
    }

    public AABB2 Unite(AABB2 aabb)
    {
        return new AABB2(new System.Numerics.Vector2(MathF.Min(min.X, aabb.min.X), MathF.Min(min.Y, aabb.min.Y)),
            new System.Numerics.Vector2(MathF.Max(max.X, aabb.max.X), MathF.Max(max.Y, aabb.max.Y)));
    }

    /// <summary>
    /// Example: the box (0,0)-(2,2) united with the point (3,-1) gives (0,-1)-(3,2), whose Size is
    /// (3,3).
    /// </summary>
    public AABB2 Unite(System.Numerics.Vector2 p)
    {
        return new AABB2(new System.Numerics.Vector2(MathF.Min(min.X, p.X), MathF.Min(min.Y, p.Y)),
            new System.Numerics.Vector2(MathF.Max(max.X, p.X), MathF.Max(max.Y, p.Y)));
    }

    public System.Numerics.Vector2 Size()
    {
        return max - min;
    }
    
}
