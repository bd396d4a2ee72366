// Stand-in for the earcut polygon triangulation library, which no registry serves here.
using System.Collections.Generic;

namespace Solribex.Mathematics.Model.Geometry.DoublePrecision;

/// <summary>
/// Splits a simple polygon into triangles by ear clipping.
/// </summary>
public static class Earcut
{
    /// <summary>
    /// Takes flat x, y pairs and returns three vertex indices per triangle, wound counter-clockwise.
    /// Holes are not supported, so holeIndices is ignored.
    /// </summary>
    public static List<int> Tessellate(double[] data, int[] holeIndices)
    {
        var result = new List<int>();
        int n = data.Length / 2;
        if (n < 3) return result;

        // The signed area tells the winding; the working list is made counter-clockwise.
        double area = 0;
        for (int i = 0, j = n - 1; i < n; j = i++)
            area += (data[2 * j] - data[2 * i]) * (data[2 * j + 1] + data[2 * i + 1]);
        var remaining = new List<int>(n);
        for (int i = 0; i < n; i++) remaining.Add(area >= 0 ? i : n - 1 - i);

        while (remaining.Count > 3)
        {
            bool found = false;
            for (int i = 0; i < remaining.Count; i++)
            {
                int a = remaining[(i + remaining.Count - 1) % remaining.Count];
                int b = remaining[i];
                int c = remaining[(i + 1) % remaining.Count];
                if (!IsEar(data, remaining, a, b, c)) continue;
                result.Add(a);
                result.Add(b);
                result.Add(c);
                remaining.RemoveAt(i);
                found = true;
                break;
            }
            // No ear in a full pass means the input is degenerate, so the rest is left out.
            if (!found) return result;
        }
        result.AddRange(remaining);
        return result;
    }

    private static bool IsEar(double[] d, List<int> remaining, int a, int b, int c)
    {
        // A reflex or flat corner is not an ear.
        if (Cross(d, a, b, c) <= 0) return false;
        foreach (int p in remaining)
        {
            if (p == a || p == b || p == c) continue;
            if (Cross(d, a, b, p) >= 0 && Cross(d, b, c, p) >= 0 && Cross(d, c, a, p) >= 0) return false;
        }
        return true;
    }

    /// <summary>
    /// Positive when p, q and r turn counter-clockwise.
    /// </summary>
    private static double Cross(double[] d, int p, int q, int r)
    {
        return (d[2 * q] - d[2 * p]) * (d[2 * r + 1] - d[2 * p + 1]) - (d[2 * q + 1] - d[2 * p + 1]) * (d[2 * r] - d[2 * p]);
    }
}
