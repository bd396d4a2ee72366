/*
 * Holds one process-wide Silk.NET GL handle and the GL version reported with it, both set once and
 * read afterward. GetGLSLVersion picks a shader version string depending on whether the profile is
 * desktop OpenGL or OpenGL ES.
 */
using Avalonia.OpenGL;
using Silk.NET.OpenGLES;
using System;
using System.Diagnostics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    public static class GPUContext
    {
        private static GL? gl = null;
        private static GlVersion? glVersion = null;

        public static GL GL
        {
            get => gl!;
        }

        public static void SetGPUContext(GL gl, GlVersion glVersion)
        {
            // Only the first non-null value is kept and later contexts are ignored. Before any
            // call, GL returns null and GetGLSLVersion throws, because reading Value of an empty
            // Nullable throws InvalidOperationException.
            if (GPUContext.gl == null) GPUContext.gl = gl;
            if (GPUContext.glVersion == null) GPUContext.glVersion = glVersion;
        }

        public static string GetGLSLVersion()
        {
            // Desktop OpenGL gets 330 core and every other profile is treated as ES, getting 300
            // es. The version asserts run only in debug builds.
            if (glVersion!.Value.Type == GlProfileType.OpenGL)
            {
                Debug.Assert(glVersion!.Value.Major >= 3, "Platform not suports OpenGL 3+");
                return "330 core";
            }

            Debug.Assert(glVersion!.Value.Major >= 3, "Platform not suports OpenGL ES 3+");
            return "300 es";
        }
    }
}
