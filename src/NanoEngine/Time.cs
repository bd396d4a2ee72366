using System.Diagnostics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// Measures one frame: FrameTime is the time from the last Begin to the last End.
/// </summary>
public static class Time
{
    private static readonly Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// In seconds.
    /// </summary>
    public static float FrameTime { get; private set; }

    public static void Begin()
    {
        stopwatch.Restart();
    }

    public static void End()
    {
        FrameTime = (float)stopwatch.Elapsed.TotalSeconds;
    }
}
