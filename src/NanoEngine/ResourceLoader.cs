/*
 * Copies the embedded resources of each registered assembly into the system temp folder, then
 * reads fonts, images, text and glTF scenes back from those copies by relative path. The Load
 * methods join their path to the temp folder, so they expect the files that Init wrote. LoadModel
 * parses the glTF, reads each buffer file stored beside it, and walks the first scene recursively
 * into a NodeData tree whose nodes carry per-primitive mesh and material lists. The Shader class
 * compiles and links GL programs and uploads uniforms by name, and ShaderString caches the uniform
 * names for up to 32 legend ranges.
 */
using Solribex.Apresentacao.GlTFLoader;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GlTFLoader.Schema;
using StbTrueTypeSharp;

using System.Numerics;
using System;
using System.Linq;
using StbImageSharp;
using System.Diagnostics;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    public static class ResourceLoader
    {

        private static string tempPath = Path.GetTempPath();
        /// <summary>
        /// Assemblies already extracted. HashSet.Add returns false for one seen before, so Init
        /// writes an assembly's files at most once while this set lives.
        /// </summary>
        private static HashSet<Assembly> assemblyList = new HashSet<Assembly>();
        public static string TemporaryPath {
            get => tempPath;
        }

        /// <summary>
        /// Maps each manifest name to a relative path and extracts it. For example, assembly "Game"
        /// with resource "Game.Fonts.Main.ttf" loses "Game." to give "Fonts.Main.ttf", then every
        /// dot becomes a slash ("Fonts/Main/ttf"), then the last slash turns back into a dot,
        /// giving "Fonts/Main.ttf". Dots inside a file name also become folders, so "a.b.png" ends
        /// up as "a/b.png".
        /// </summary>
        public static void Init(Assembly assembly) {
            if (assembly == null) return;
            if (!assemblyList.Add(assembly)) return;
            string[] resources = assembly.GetManifestResourceNames();
            for (int i = 0; i < resources.Length;i++) {
                // Skips the bundle that Avalonia embeds for its own resources, which is not a file
                // to extract.
                if (resources[i] == "!AvaloniaResources") continue;
                Debug.WriteLine("In: " + resources[i]);
                string embeddedPath = resources[i];
                string assemblyName = assembly.GetName().Name;
                string filePath = resources[i];
                // The replace is case-insensitive and removes every occurrence of the prefix, not
                // just the leading one.
                filePath = filePath.Replace(assemblyName + ".", string.Empty, StringComparison.OrdinalIgnoreCase);
                filePath = filePath.Replace('.', '/');
                int lastSlashIndex = filePath.LastIndexOf('/');
                if (lastSlashIndex >= 0) {
                    filePath = string.Concat(filePath.AsSpan(0, lastSlashIndex), ".".AsSpan(), filePath.AsSpan(lastSlashIndex + 1));
                }
                Debug.WriteLine("Embedded Path: " + embeddedPath);
                Debug.WriteLine("File Path: " + filePath);
                GenerateTempFiles(assembly,embeddedPath,filePath);
            }
        }
        /// <summary>
        /// Reads a file that Init extracted, with the path relative to the temp folder.
        /// </summary>
        public static string LoadText(string filePath) {
            return File.ReadAllText(Path.Combine(tempPath,filePath));
        }
        /// <summary>
        /// Reads the font into a pinned copy, initialises stb_truetype on it, and converts the
        /// vertical metrics from font units into pixels for fontSize. The returned FontData must
        /// keep both Info and Data, because glyph calls made later read from that same array.
        /// </summary>
        public static FontData LoadFont(string filePath , float fontSize) {
            FontData fontData = new FontData();
            var bytes = File.ReadAllBytes(Path.Combine(tempPath, filePath));
            var data = GC.AllocateUninitializedArray<byte>(bytes.Length, pinned: true);
            bytes.CopyTo(data, 0);
            var info = new StbTrueType.stbtt_fontinfo();
            unsafe {
                // The fixed block ends right after stbtt_InitFont, but the font info keeps working
                // from the same byte array. For that reason the array is allocated pinned, so it
                // never moves, and stored in FontData.Data along with Info.
                fixed(byte* dataPtr = data) {
                    StbTrueType.stbtt_InitFont(info, dataPtr, 0);
                }
            }
            int ascent, descent, lineGap;
            unsafe {
                StbTrueType.stbtt_GetFontVMetrics(info, &ascent, &descent, &lineGap);
            }
            // Descent is negative in font units, so subtracting it adds its size. For example,
            // ascent 1600, descent -400 and gap 0 give 2000 units.
            int lineHeight = ascent - descent + lineGap;
            // This scale makes ascent minus descent span fontSize pixels. With 2000 units and size
            // 20 it is 0.01.
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(info, fontSize);
            fontData.FontSize = fontSize;
            fontData.Scale = scale;
            // The cast truncates toward zero, so adding 0.5 here and subtracting it for the
            // negative descent both round to nearest. For example, descent -512 at scale 0.01
            // gives -5.62, which becomes -5.
            fontData.Ascent = (int)(ascent * scale + 0.5f);
            fontData.Descent = (int)(descent * scale - 0.5f);
            fontData.LineHeight = (int)(lineHeight * scale + 0.5f);
            fontData.Info = info;
            fontData.Data = data;
            return fontData;
        }
        /// <summary>
        /// StbImageSharp converts any source format to four channels, so Data always holds Width *
        /// Height * 4 bytes, whatever the file's own channel count.
        /// </summary>
        public static ImageData LoadImage(string filePath) {
            ImageData imageData = new ImageData();
            using var stream = File.OpenRead(Path.Combine(tempPath, filePath));
            var fromImage = ImageResult.FromStream(stream,ColorComponents.RedGreenBlueAlpha);
            imageData.Data = fromImage.Data;
            imageData.Width = (uint)fromImage.Width;
            imageData.Height = (uint)fromImage.Height;
            imageData.ImageFormat = ImageFormat.RGBA;
            return imageData;
        }

        /// <summary>
        /// Each buffer's Uri is read as a file path relative to the folder that holds the .gltf
        /// inside temp. When Buffers is null, the lifted comparison with null is false, so the loop
        /// runs zero times.
        /// </summary>
        public static NodeData LoadModel(string filePath) {
            var model = Interface.LoadModel(Path.Combine(tempPath, filePath));
            List<byte[]> buffers = new List<byte[]>();
            string sceneDirectory = Path.GetDirectoryName(Path.Combine(tempPath, filePath));
            for (int i = 0; i < model.Buffers?.Length;i++) {
                global::GlTFLoader.Schema.Buffer buffer =  model.Buffers[i];
                buffers.Add(File.ReadAllBytes(Path.Combine(sceneDirectory,buffer.Uri)));
            }
            NodeData sceneData = ParseScene(model,buffers);
            return sceneData;
        }


        /// <summary>
        /// Only scene 0 is read. Its top-level nodes become children of a root named after the
        /// scene, and each child gets a back-link to that root.
        /// </summary>
        private static NodeData ParseScene(Gltf gltf,List<byte[]> buffers) {
            NodeData sceneData = new NodeData(gltf.Scenes[0].Name);
            for (int i = 0; i < gltf.Scenes[0].Nodes.Length;i++) {
                NodeData nodeData = ParseSceneTree(gltf,gltf.Nodes[gltf.Scenes[0].Nodes[i]],buffers);
                nodeData.Parent = sceneData;
                sceneData.Children.Add(nodeData);
            }
            return sceneData;
        }

        /// <summary>
        /// Builds the subtree depth first. Child entries are indexes into gltf.Nodes, and each
        /// child gets its Parent link as it is added.
        /// </summary>
        private static NodeData ParseSceneTree(Gltf gltf,Node node,List<byte[]> buffers) {
            var nodeData = ParseSceneNode(gltf,node,buffers);
            if (node.Children != null)
            {
                for (int i = 0; i < node.Children.Length; i++)
                {
                    NodeData topNode = ParseSceneTree(gltf, gltf.Nodes[node.Children[i]], buffers);
                    topNode.Parent = nodeData;
                    nodeData.Children.Add(topNode);
                }
            }

            return nodeData;
        }

        /// <summary>
        /// Builds the local transform from the node's translation, rotation and scale arrays. The
        /// rotation is stored as x, y, z, w, the same order the Quaternion constructor takes.
        /// </summary>
        private static NodeData ParseSceneNode(Gltf gltf,Node node,List<byte[]> buffers) {
            NodeData nodeData = new NodeData(node.Name);
            Transform transform = new Transform();

            transform.Position = new Vector3(node.Translation[0],node.Translation[1],node.Translation[2]);
            transform.Rotation = new Quaternion(node.Rotation[0],node.Rotation[1],node.Rotation[2],node.Rotation[3]);
            transform.Scale = new Vector3(node.Scale[0],node.Scale[1],node.Scale[2]);

            nodeData.Transform = transform;
            if(node.Mesh != null) {
                // Mesh is a nullable index into gltf.Meshes. It is checked above, so the cast is
                // only reached when the node has a mesh.
                var mesh = gltf.Meshes[(int)node.Mesh];
                var data = ParseMeshData(mesh,gltf,buffers);
                nodeData.Meshes = data.Item1;
                nodeData.Materials = data.Item2;
            }
            return nodeData;
        }

        /// <summary>
        /// Produces one MeshData and one MaterialData per primitive, and both lists share the same
        /// index. A mesh "Box" with two primitives yields "Box (0)" and "Box (1)", while one with a
        /// single primitive keeps the name "Box".
        /// </summary>
        private static Tuple<List<MeshData>, List<MaterialData>> ParseMeshData(global::GlTFLoader.Schema.Mesh mesh,Gltf gltf,List<byte[]> buffers) {
            var meshDatas = new List<MeshData>();
            var materialDatas = new List<MaterialData>();
            for (int i = 0; i < mesh.Primitives.Length; i++) {
                var meshData = new MeshData();
                meshData.Name = mesh.Primitives.Length == 1 ? mesh.Name : mesh.Name + " (" + i + ")";
                var primitive = mesh.Primitives[i];
                float[] positions = null;
                float[] normals = null;

                if (primitive.Attributes.ContainsKey("POSITION"))
                {
                    var accessor = gltf.Accessors[primitive.Attributes["POSITION"]];
                    // Sized as element count times components, so 24 VEC3 positions make 72
                    // floats. If the accessor has no buffer view, the array stays all zeros.
                    positions = new float[accessor.Count * GetComponentCount(accessor.Type)];
                    if (accessor.BufferView.HasValue) {
                        var bufferView = gltf.BufferViews[accessor.BufferView.Value];
                        var bytes = buffers[bufferView.Buffer];
                        // The byte size of one element, for example 12 for a VEC3 of floats. It is
                        // used as the copy length per element in the strided case.
                        int elementSize = (int)GetComponentCount(accessor.Type) * sizeof(float);
                        if (bufferView.ByteStride != null) {
                            // Interleaved: each element starts ByteStride bytes after the last.
                            for (int k = 0; k < accessor.Count; k++)
                                System.Buffer.BlockCopy(bytes, bufferView.ByteOffset + accessor.ByteOffset + k * bufferView.ByteStride.Value, positions, k * elementSize, elementSize);
                        }
                        else
                        {
                             // Copies the accessor's own bytes, from its byteOffset within the
                             // buffer view, so several accessors can share one view.
                             System.Buffer.BlockCopy(bytes,bufferView.ByteOffset + accessor.ByteOffset,positions,0,positions.Length * sizeof(float));
                        }
                    }
                }

                if (primitive.Attributes.ContainsKey("NORMAL"))
                {
                    var accessor = gltf.Accessors[primitive.Attributes["NORMAL"]];
                    normals = new float[accessor.Count * GetComponentCount(accessor.Type)];
                    if (accessor.BufferView != null)
                    {
                        var bufferView = gltf.BufferViews[accessor.BufferView.Value];
                        var bytes = buffers[bufferView.Buffer];
                        int elementSize = (int)GetComponentCount(accessor.Type) * sizeof(float);
                        if (bufferView.ByteStride != null)
                        {
                            // Same strided copy as for positions. For example, stride 24 places
                            // element k at view offset + accessor offset + 24k.
                            for (int k = 0; k < accessor.Count; k++)
                                System.Buffer.BlockCopy(bytes, bufferView.ByteOffset + accessor.ByteOffset + k * bufferView.ByteStride.Value, normals, k * elementSize, elementSize);
                        }
                        else
                        {
                            // Contiguous copy of the whole accessor in one call.
                            System.Buffer.BlockCopy(bytes,bufferView.ByteOffset + accessor.ByteOffset, normals, 0, normals.Length * sizeof(float));
                        }
                    }
                }

                // A mesh without positions only triggers an assert. In release builds the lines
                // below then fail on the null array. Missing normals are left at zero.
                if (positions == null) Debug.Assert(false,"Invalid mesh format");
                // Zero normals are sized to match the positions, so the loop below can read both
                // arrays with the same index.
                normals ??= new float[positions.Length];

                // Every three position floats form one vertex. positions[0..2] fill points[0],
                // positions[3..5] fill points[1], and the normals are read at the same offsets.
                var points = new VertexData[positions.Length / 3];
                for (int j = 0; j < positions.Length; j += 3) {
                    points[j / 3].Position.X = positions[j];
                    points[j / 3].Position.Y = positions[j + 1];
                    points[j / 3].Position.Z = positions[j + 2];
                    points[j / 3].Normal.X = normals[j];
                    points[j / 3].Normal.Y = normals[j + 1];
                    points[j / 3].Normal.Z = normals[j + 2];
                }
                meshData.Vertices = points;

                // Indices are copied as one contiguous run. A 16-bit source is widened to uint, so
                // 36 UNSIGNED_SHORT indices copy 72 bytes and then become 36 uints.
                if (primitive.Indices != null) {
                    var accessor = gltf.Accessors[primitive.Indices.Value];
                    if (accessor.BufferView.HasValue) {
                        var bufferView = gltf.BufferViews[accessor.BufferView.Value];
                        var bytes = buffers[bufferView.Buffer];

                        uint[] indices = null;
                        if (accessor.ComponentType == Accessor.ComponentTypeEnum.UNSIGNED_SHORT)
                        {
                            ushort[] us_indices = new ushort[accessor.Count];
                            System.Buffer.BlockCopy(bytes, bufferView.ByteOffset + accessor.ByteOffset, us_indices, 0, us_indices.Length * sizeof(ushort));
                            indices = us_indices.Select(x => (uint)x).ToArray();
                        }
                        else if (accessor.ComponentType == Accessor.ComponentTypeEnum.UNSIGNED_INT)
                        {
                            indices = new uint[accessor.Count];
                            System.Buffer.BlockCopy(bytes, bufferView.ByteOffset + accessor.ByteOffset, indices, 0, indices.Length * sizeof(uint));
                        }
                        else
                        {
                            // Any other component type leaves indices null, so the mesh is stored
                            // with Indices set to null.
                            Debug.Assert(false, "Invalid index format ...");
                        }

                        meshData.Indices = indices;
                    }
                }

                // A primitive with no material keeps a default MaterialData. AO is fixed at 1
                // whenever a material is read.
                var matData = new MaterialData();
                if (primitive.Material != null) {
                    var material = gltf.Materials[primitive.Material.Value];
                    matData.Albedo = new Vector4(material.PbrMetallicRoughness.BaseColorFactor[0], material.PbrMetallicRoughness.BaseColorFactor[1], material.PbrMetallicRoughness.BaseColorFactor[2], material.PbrMetallicRoughness.BaseColorFactor[3]);
                    matData.Metallic = material.PbrMetallicRoughness.MetallicFactor;
                    matData.Roughness = material.PbrMetallicRoughness.RoughnessFactor;
                    matData.AO = 1.0f;
                }
                else
                {
                    Debug.Assert(false,"Using defuault material ...");
                }

                meshDatas.Add(meshData);
                materialDatas.Add(matData);
            }
            return new Tuple<List<MeshData>, List<MaterialData>>(meshDatas,materialDatas);
        }

        /// <summary>
        /// The number of scalar components per accessor element, where a matrix counts all of its
        /// cells (MAT3 gives 9). Unknown types give 0.
        /// </summary>
        private static uint GetComponentCount(Accessor.TypeEnum type) {
            switch (type) {
                case Accessor.TypeEnum.SCALAR:
                    return 1;
                case Accessor.TypeEnum.VEC2:
                    return 2;
                case Accessor.TypeEnum.VEC3:
                    return 3;
                case Accessor.TypeEnum.VEC4:
                    return 4;
                case Accessor.TypeEnum.MAT2:
                    return 4;
                case Accessor.TypeEnum.MAT3:
                    return 9;
                case Accessor.TypeEnum.MAT4:
                    return 16;
            }
            return 0;
        }

        /// <summary>
        /// Creates any missing folders, then writes the resource stream to the mapped path.
        /// FileMode.Create overwrites a file already there, so each Init refreshes the copy.
        /// </summary>
        private static void GenerateTempFiles(Assembly assembly, string embeddedPath,string filePath) {
            var parentDir = Path.GetDirectoryName(Path.Combine(tempPath, filePath));
            if (!Directory.Exists(parentDir)) {
                Directory.CreateDirectory(parentDir);
            }
            using (var resourceStream = assembly.GetManifestResourceStream(embeddedPath)) {
                var temporaryPath = Path.Combine(tempPath, filePath);
                using (var fileStream = File.Open(temporaryPath,FileMode.Create)) {
                    resourceStream.CopyTo(fileStream);
                }
            }
        }
    }

    public partial class Shader : IDisposable
    {
        /// <summary>
        /// Element types used to describe vertex buffer layouts, for example by the LayoutElement
        /// entries that StaticLayer builds.
        /// </summary>
        public enum DataType
        {
            None,
            Float,
            Vector2f,
            Vector3f,
            Vector4f,
            Int,
            Vector2i,
            Vector3i,
            Vector4i,
            Matrix3f,
            Matrix4f,
            Bool
        }
        private static readonly byte[] Buffer = new byte[512];
        private static int bufferSize = 512;
        /// <summary>
        /// Init allocates bufferSize bytes of unmanaged memory into this field. Deinit frees it and
        /// resets it to zero, so a second Deinit does nothing.
        /// </summary>
        private static IntPtr unmanagedBuffer = IntPtr.Zero;
        /// <summary>
        /// The GL program handle, used by Bind, by every uniform setter, and by Dispose.
        /// </summary>
        private uint spo;
        private bool disposed = false;

        public static void Init()
        {
            unmanagedBuffer = Marshal.AllocHGlobal(bufferSize);
        }
        public static void Deinit()
        {
            if (unmanagedBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(unmanagedBuffer);
                unmanagedBuffer = IntPtr.Zero;
            }
        }

        public Shader(string vertexSrc, string fragmentSrc) : this(vertexSrc, fragmentSrc, new List<string>()) { }
        /// <summary>
        /// Compiles both stages, attaches them, and links. Transform feedback varyings are set
        /// before LinkProgram because GL applies them only at link time. If linking fails, the
        /// program and both shaders are deleted before the exception. On success the shaders are
        /// detached and deleted, since the linked program no longer needs them, and the handle is
        /// recorded with GPUObjectManager.
        /// </summary>
        public Shader(string vertexSrc, string fragmentSrc,List<string> feedbackVaryings)
        {
            var vertexShader = LoadShader(Silk.NET.OpenGLES.ShaderType.VertexShader, vertexSrc);
            var fragmentShader = LoadShader(Silk.NET.OpenGLES.ShaderType.FragmentShader, fragmentSrc);
            spo = GPUContext.GL.CreateProgram(); // creates program
            GPUContext.GL.AttachShader(spo, vertexShader); // attaches vertex shader
            GPUContext.GL.AttachShader(spo, fragmentShader); // attachs fragment shader
            if(feedbackVaryings != null && feedbackVaryings.Count > 0)GPUContext.GL.TransformFeedbackVaryings(spo, (uint)feedbackVaryings.Count, feedbackVaryings.ToArray(), Silk.NET.OpenGLES.TransformFeedbackBufferMode.InterleavedAttribs);
            GPUContext.GL.LinkProgram(spo); // create executable file for GPU
            GPUContext.GL.GetProgram(spo, Silk.NET.OpenGLES.GLEnum.LinkStatus, out int status);
            if (status == 0)
            {
                string infoLog = GPUContext.GL.GetProgramInfoLog(spo);
                GPUContext.GL.DeleteProgram(spo);
                GPUContext.GL.DeleteShader(vertexShader);
                GPUContext.GL.DeleteShader(fragmentShader);
                throw new Exception("Program failed to link with error: " + infoLog);
            }
            GPUContext.GL.DetachShader(spo, vertexShader); // detach shaders
            GPUContext.GL.DetachShader(spo, fragmentShader);

            GPUContext.GL.DeleteShader(vertexShader); // deletes shaders
            GPUContext.GL.DeleteShader(fragmentShader);
            GPUObjectManager.Alloc(GPUObjectType.Shader, spo);
        }

        public void Bind()
        {

            GPUContext.GL.UseProgram(spo);
        }

        public void Unbind()
        {
            GPUContext.GL.UseProgram(0);
        }
        /// <summary>
        /// The uniform location is looked up on every call, and GL ignores uploads to location -1,
        /// so a name the program lacks has no effect. A bool is sent as the int 1 or 0.
        /// </summary>
        public unsafe void SetBoolean(string name, bool value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)
            GPUContext.GL.Uniform1(location, value ? 1 : 0);
        }
        public unsafe void SetInteger(string name, int value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)
            GPUContext.GL.Uniform1(location, value);
        }
        public unsafe void SetUnsignedInteger(string name, uint value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)
            GPUContext.GL.Uniform1(location, value);
        }

        public unsafe void SetFloat(string name, float value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)
            GPUContext.GL.Uniform1(location, value);
        }

        public unsafe void SetVector2f(string name, Vector2 value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)
            GPUContext.GL.Uniform2(location, value.X, value.Y);
        }

        public unsafe void SetVector3f(string name, Vector3 value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)
            GPUContext.GL.Uniform3(location, value.X, value.Y, value.Z);
        }

        public unsafe void SetVector4f(string name, Vector4 value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)
            GPUContext.GL.Uniform4(location, value.X, value.Y, value.Z, value.W);
        }

        public unsafe void SetMatrix4f(string name, Matrix4x4 value)
        {
            // if name is null return
            if (name == null) return;
            int location = GPUContext.GL.GetUniformLocation(spo, StringToChar(name)); // gets the location of the uniform with name <name> (so we know where to give the upload in memory)

            // Passes the address of the local copy. With transpose false, GL reads the 16 floats
            // in memory order M11, M12 … M44, taking them column after column.
            GPUContext.GL.UniformMatrix4(location, 1, false, (float*)&value);
        }

        /// <summary>
        /// Sets each element through its indexed name. For example, "ids" with {4, 7} sets ids[0]
        /// to 4 and ids[1] to 7, and the length of values decides how many elements are set.
        /// </summary>
        public void SetIntArray(string name, int[] values, uint count)
        {
            // if values is null or name is null return
            if (values == null) return;
            if (name == null) return;
            for (int i = 0; i < values.Length; i++)
            {
                SetInteger(name + "[" + i + "]", values[i]);
            }
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing, so the program is deleted and freed in
        /// the manager only once.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                GPUContext.GL.DeleteProgram(spo);
                GPUObjectManager.Free(GPUObjectType.Shader, spo);
            }
        }

        /// <summary>
        /// Prepended to every source, so the sources passed in should not start with their own
        /// #version line, since this directive must come first.
        /// </summary>
        private string GetVersionDirective() => "#version " + GPUContext.GetGLSLVersion() + "\n";

        /// <summary>
        /// Treats any non-blank info log as failure. Some drivers also write warnings to this log,
        /// so a warning alone makes the constructor throw.
        /// </summary>
        private uint LoadShader(Silk.NET.OpenGLES.ShaderType type, string src)
        {
            var handle = GPUContext.GL.CreateShader(type); // create a shader with type
            GPUContext.GL.ShaderSource(handle, GetVersionDirective() + src);// uploads src 
            GPUContext.GL.CompileShader(handle);
            var infoLog = GPUContext.GL.GetShaderInfoLog(handle);
            if (!string.IsNullOrWhiteSpace(infoLog))
            {
                throw new Exception($"Error compiling shader of type {type}, failed with error {infoLog}");
            }
            return handle;
        }
    }

    /// <summary>
    /// Builds the uniform names for 32 range slots once, so that Draw does not create strings every
    /// frame. An index outside 0 to 31 throws IndexOutOfRangeException.
    /// </summary>
    public static class ShaderString {
        static string[] legendColor;
        static string[] legendMin;
        static string[] legendMax;
        static ShaderString() {
            legendColor = new string[32];
            legendMin = new string[32];
            legendMax = new string[32];
            for (int i = 0; i < 32;i++) {
                legendColor[i] = $"ranges[{i}].color";
                legendMin[i] = $"ranges[{i}].min";
                legendMax[i] = $"ranges[{i}].max";
            }
        }

        public static string GetColor(int i) => legendColor[i];
        public static string GetMin(int i) => legendMin[i];
        public static string GetMax(int i) => legendMax[i];
    }

}
