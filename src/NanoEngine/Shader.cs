using System.Runtime.InteropServices;
using System.Text;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public partial class Shader
{
    /// <summary>
    /// Writes name, ended by a zero, into the unmanaged buffer that Init allocates, so that no
    /// uniform lookup allocates. The buffer is reused by the next call.
    /// </summary>
    private static unsafe byte* StringToChar(string name)
    {
        int length = Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, bufferSize - 1), Buffer, 0);
        Buffer[length] = 0;
        Marshal.Copy(Buffer, 0, unmanagedBuffer, length + 1);
        return (byte*)unmanagedBuffer;
    }
}
