/*
 * Keeps one GPUObject tracker per pair of object type and managed thread ID, creating each lazily
 * on that thread's first Alloc of that type. Every Alloc records a stack trace with file
 * information. Free must run on the thread that allocated, because the lookup key uses the calling
 * thread's ID. CheckLeaks reports from every tracker ever created, including those whose IDs were
 * all freed, which then print nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    internal static class GPUObjectManager
    {
        public static bool Verbose { get; set; } = true;
        /// <summary>
        /// Tuple compares by value, so the fresh Tuple built on each call finds the entry created
        /// earlier for the same type and thread.
        /// </summary>
        private static Dictionary<Tuple<GPUObjectType, int>, GPUObject> gpuObjects = new();

        public static void Alloc(GPUObjectType gpuObjectType, uint objectID)
        {
            if (gpuObjects.TryGetValue(new Tuple<GPUObjectType, int>(gpuObjectType, Environment.CurrentManagedThreadId), out GPUObject? val))
            {
                // StackTrace(true) captures file and line information and is built on every
                // allocation, whether or not Verbose is set.
                val.Alloc(objectID, new StackTrace(true).ToString());
                return;
            } 

            GPUObject gpuObject = new GPUObject(gpuObjectType, Thread.CurrentThread);
            gpuObject.Alloc(objectID, new StackTrace(true).ToString());
            gpuObjects.Add(new Tuple<GPUObjectType, int>(gpuObjectType, Environment.CurrentManagedThreadId), gpuObject);
        }

        public static void Free(GPUObjectType gpuObjectType, uint objectID)
        {
            if (gpuObjects.TryGetValue(new Tuple<GPUObjectType, int>(gpuObjectType, Environment.CurrentManagedThreadId), out GPUObject? val))
            {
                val.Free(objectID);
                return;
            } 

            // Reached only when this thread never allocated this type. An ID unknown to an
            // existing tracker is instead just logged by GPUObject.Free.
            Debug.Assert(false, "Tentando liberar objeto já liberado ou de Thread diferente");
        }

        /// <summary>
        /// Groups the trackers by type so the report lists each type together. Stack traces are
        /// printed only when Verbose is set.
        /// </summary>
        public static void CheckLeaks()
        {
            Dictionary<GPUObjectType, List<GPUObject>> dict = new Dictionary<GPUObjectType, List<GPUObject>>();    
            foreach (var gpuObject in gpuObjects.Values)
            {
                if (dict.TryGetValue(gpuObject.GPUObjectType, out List<GPUObject>? val))
                {
                    val.Add(gpuObject);
                    continue;
                }

                List<GPUObject> list = new List<GPUObject>();
                list.Add(gpuObject);
                dict.Add(gpuObject.GPUObjectType, list);
            }

            foreach (var gpuList in dict.Values)
            {
                foreach (GPUObject gpuObject in gpuList)
                {
                    gpuObject.CheckLeaks(Verbose);
                }
            }
        }
    }
}
