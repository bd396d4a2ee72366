/*
 * Int list storage: an inline buffer of Capacity.ILFixed ints, a data pointer and counters.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public unsafe struct IntListData
{
    public fixed int FixedBuffer[(int)Capacity.ILFixed];
    public int* Data;
    public int NumFields;
    public int Num;
    public int Cap;
    public int FreeElement;
}
