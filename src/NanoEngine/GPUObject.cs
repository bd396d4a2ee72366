/*
 * Tracks the IDs of one kind of GPU object allocated on one thread, keeping a text per ID so leaks
 * can be reported. Alloc and Free keep the ID set and the text dictionary in step, and CheckLeaks
 * writes every ID still held to the debug output.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    internal sealed class GPUObject
    {
        private HashSet<uint> allocations;
        private Thread thread;
        private GPUObjectType gpuObjectType;
        private Dictionary<uint, string> verboseText;

        public GPUObjectType GPUObjectType => gpuObjectType;

        public GPUObject(GPUObjectType gpuObjectType, Thread thread)
        {
            allocations = new HashSet<uint>();
            this.gpuObjectType = gpuObjectType;
            this.thread = thread;
            verboseText = new Dictionary<uint, string>();
        }

        public void Alloc(uint objectID, string verboseText)
        {
            // A duplicate ID is only logged: its first text stays, and the dictionary Add below is
            // skipped, which would otherwise throw on the duplicate key.
            if (!allocations.Add(objectID))
            {
                Debug.WriteLine("Adicionado objeto ja existente em: " + gpuObjectType.ToString() + " (" + objectID.ToString() + " - " + thread.Name + ")");
                return;
            }

            this.verboseText.Add(objectID, verboseText);
        }

        public void Free(uint objectID)
        {
            if (!allocations.Remove(objectID))
            {
                Debug.WriteLine("Removendo objeto inexistente: " + gpuObjectType.ToString() + " (" + objectID.ToString() + " - " + thread.Name + ")");
                return;
            }

            verboseText.Remove(objectID);
        }

        public void CheckLeaks(bool verbose)
        {
            if (allocations.Count > 0)
            {
                foreach (uint id in allocations)
                {
                    Debug.WriteLine("Vazamento de objeto: " + gpuObjectType.ToString() + " (ID: " + id.ToString() + " - Thread: " + thread.ManagedThreadId + ")");
                    if (verbose)
                    {
                        // The lookup finds every ID still in allocations, because Alloc stores the
                        // text together with the ID and Free removes both.
                        Debug.WriteLine(verboseText[id]);
                    }
                }
            }
        }
    }
}
