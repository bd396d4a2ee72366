namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

/// <summary>
/// Code points from Start to End, both included.
/// </summary>
public struct CharacterRange
{
    public int Start;
    public int End;

    public CharacterRange(int start, int end)
    {
        Start = start;
        End = end;
    }
}
