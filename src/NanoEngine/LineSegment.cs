/*
 * Represents a 2D segment between public endpoints A and B, with translation, its direction and
 * left-hand normal, and an intersection test against another segment or against the infinite lines
 * through both.
 */
using System;
using System.Numerics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

internal sealed class LineSegment {
  public Vector2 A;
  public Vector2 B;

  public LineSegment(Vector2 a, Vector2 b) {
    A = a;
    B = b;
  }

  /// <summary>
  /// Both operators move both endpoints by v and return a new segment, leaving the original
  /// unchanged.
  /// </summary>
  public static LineSegment operator +(LineSegment l, Vector2 v) => new LineSegment(l.A + v, l.B + v);
  public static LineSegment operator -(LineSegment l, Vector2 v) => new LineSegment(l.A - v, l.B - v);

  public Vector2 Direction(bool normalized = true) {
    var direction = B - A;
    return normalized ? Vector2.Normalize(direction) : direction;
  }

  public Vector2 Normal() {
    var direction = Direction(true);
    // Rotates the unit direction 90° counterclockwise; for A=(0,0), B=(2,0) the normal is (0,1).
    return new Vector2(-direction.Y, direction.X);
  }

  /// <summary>
  /// Solves A + t·d = C + u·e with 2D cross products; e.g. A=(0,0),B=(2,0) against (1,-1)-(1,1):
  /// denominator 4, t = 0.5, u = 0.5, point (1,0).
  /// </summary>
  public bool Intersection(LineSegment lineSegment, out Vector2 intersectionPoint, bool infiniteLines) {
    var direction = Direction(false);
    var otherDirection = lineSegment.Direction(false);
    var startOffset = lineSegment.A - A;

    float numerator = Cross(startOffset, direction);
    float denominator = Cross(direction, otherDirection);

    // Near-parallel or collinear pairs report no hit; the threshold applies to unnormalized
    // directions, so it scales with segment lengths.
    if(MathF.Abs(denominator) < 0.0001f) {
      intersectionPoint = new Vector2(float.NaN, float.NaN);
      return false;
    }

    float otherT = numerator / denominator;
    float t = Cross(startOffset, otherDirection) / denominator;

    // Unless infiniteLines is set, both parameters must lie in [0,1], so the point lies on both
    // segments.
    if(!infiniteLines && (t < 0 || t > 1 || otherT < 0 || otherT > 1)) {
      intersectionPoint = new Vector2(float.NaN, float.NaN);
      return false;
    }

    intersectionPoint = A + direction * t;
    return true;
  }

  private float Cross(Vector2 a, Vector2 b) {
    return a.X * b.Y - a.Y * b.X;
  }
}
