// Stand-in for Silk.NET.OpenGLES, which no registry serves here: the GL calls that the map makes,
// each handed on to the served Silk.NET.OpenGL, whose entry points are the same. The enums hold
// the values that the map names, and each value is its GL constant.
using Gl = Silk.NET.OpenGL;

namespace Silk.NET.OpenGLES;

public sealed unsafe class GL : IDisposable
{
    private readonly Gl.GL gl;

    private GL(Gl.GL gl)
    {
        this.gl = gl;
    }

    public static GL GetApi(Func<string, nint> getProcAddress) => new GL(Gl.GL.GetApi(getProcAddress));

    public void Dispose() => gl.Dispose();

    public void ActiveTexture(GLEnum texture) => gl.ActiveTexture((Gl.GLEnum)texture);
    public void AttachShader(uint program, uint shader) => gl.AttachShader(program, shader);
    public void BeginTransformFeedback(PrimitiveType mode) => gl.BeginTransformFeedback((Gl.GLEnum)mode);
    public void BindBuffer(BufferTargetARB target, uint buffer) => gl.BindBuffer((Gl.GLEnum)target, buffer);
    public void BindBufferBase(BufferTargetARB target, uint index, uint buffer) => gl.BindBufferBase((Gl.GLEnum)target, index, buffer);
    public void BindTexture(GLEnum target, uint texture) => gl.BindTexture((Gl.GLEnum)target, texture);
    public void BindVertexArray(uint array) => gl.BindVertexArray(array);
    public void BlendFunc(BlendingFactor source, BlendingFactor destination) => gl.BlendFunc((Gl.GLEnum)source, (Gl.GLEnum)destination);
    public void BufferData(BufferTargetARB target, nuint size, void* data, BufferUsageARB usage) => gl.BufferData((Gl.GLEnum)target, size, data, (Gl.GLEnum)usage);
    public void BufferSubData(BufferTargetARB target, nint offset, nuint size, void* data) => gl.BufferSubData((Gl.GLEnum)target, offset, size, data);
    public void Clear(ClearBufferMask mask) => gl.Clear((uint)mask);
    public void ClearColor(float red, float green, float blue, float alpha) => gl.ClearColor(red, green, blue, alpha);
    public void CompileShader(uint shader) => gl.CompileShader(shader);
    public void CopyBufferSubData(GLEnum readTarget, GLEnum writeTarget, nint readOffset, nint writeOffset, nuint size) => gl.CopyBufferSubData((Gl.GLEnum)readTarget, (Gl.GLEnum)writeTarget, readOffset, writeOffset, size);
    public uint CreateProgram() => gl.CreateProgram();
    public uint CreateShader(ShaderType type) => gl.CreateShader((Gl.GLEnum)type);
    public void DeleteBuffers(uint count, in uint buffers) => gl.DeleteBuffers(count, in buffers);
    public void DeleteProgram(uint program) => gl.DeleteProgram(program);
    public void DeleteShader(uint shader) => gl.DeleteShader(shader);
    public void DeleteTexture(uint texture) => gl.DeleteTexture(texture);
    public void DeleteVertexArray(uint array) => gl.DeleteVertexArray(array);
    public void DepthMask(bool flag) => gl.DepthMask(flag);
    public void DetachShader(uint program, uint shader) => gl.DetachShader(program, shader);
    public void Disable(EnableCap cap) => gl.Disable((Gl.GLEnum)cap);
    public void DrawArrays(PrimitiveType mode, int first, uint count) => gl.DrawArrays((Gl.GLEnum)mode, first, count);
    public void DrawElements(PrimitiveType mode, uint count, DrawElementsType type, void* indices) => gl.DrawElements((Gl.GLEnum)mode, count, (Gl.GLEnum)type, indices);
    public void DrawElementsBaseVertex(PrimitiveType mode, uint count, DrawElementsType type, void* indices, int baseVertex) => gl.DrawElementsBaseVertex((Gl.GLEnum)mode, count, (Gl.GLEnum)type, indices, baseVertex);
    public void Enable(EnableCap cap) => gl.Enable((Gl.GLEnum)cap);
    public void EnableVertexAttribArray(uint index) => gl.EnableVertexAttribArray(index);
    public void EndTransformFeedback() => gl.EndTransformFeedback();
    public void GenBuffers(uint count, out uint buffers) => gl.GenBuffers(count, out buffers);
    public void GenerateMipmap(GLEnum target) => gl.GenerateMipmap((Gl.GLEnum)target);
    public uint GenTexture() => gl.GenTexture();
    public uint GenVertexArray() => gl.GenVertexArray();
    public void GetProgram(uint program, GLEnum name, out int value) => gl.GetProgram(program, (Gl.GLEnum)name, out value);
    public string GetProgramInfoLog(uint program) => gl.GetProgramInfoLog(program);
    public string GetShaderInfoLog(uint shader) => gl.GetShaderInfoLog(shader);
    public int GetUniformLocation(uint program, byte* name) => gl.GetUniformLocation(program, name);
    public void LinkProgram(uint program) => gl.LinkProgram(program);
    public void* MapBufferRange(BufferTargetARB target, nint offset, nuint length, MapBufferAccessMask access) => gl.MapBufferRange((Gl.GLEnum)target, offset, length, (uint)access);
    public void ShaderSource(uint shader, string source) => gl.ShaderSource(shader, source);
    public void TexImage2D(GLEnum target, int level, GLEnum internalFormat, uint width, uint height, int border, GLEnum format, GLEnum type, void* pixels) => gl.TexImage2D((Gl.GLEnum)target, level, (int)internalFormat, width, height, border, (Gl.GLEnum)format, (Gl.GLEnum)type, pixels);
    public void TexParameter(GLEnum target, GLEnum name, int value) => gl.TexParameter((Gl.GLEnum)target, (Gl.GLEnum)name, value);
    public void TransformFeedbackVaryings(uint program, uint count, string[] varyings, TransformFeedbackBufferMode mode) => gl.TransformFeedbackVaryings(program, count, varyings, (Gl.GLEnum)mode);
    public void Uniform1(int location, int value) => gl.Uniform1(location, value);
    public void Uniform1(int location, uint value) => gl.Uniform1(location, value);
    public void Uniform1(int location, float value) => gl.Uniform1(location, value);
    public void Uniform2(int location, float x, float y) => gl.Uniform2(location, x, y);
    public void Uniform3(int location, float x, float y, float z) => gl.Uniform3(location, x, y, z);
    public void Uniform4(int location, float x, float y, float z, float w) => gl.Uniform4(location, x, y, z, w);
    public void UniformMatrix4(int location, uint count, bool transpose, float* value) => gl.UniformMatrix4(location, count, transpose, value);
    public bool UnmapBuffer(BufferTargetARB target) => gl.UnmapBuffer((Gl.GLEnum)target);
    public void UseProgram(uint program) => gl.UseProgram(program);
    public void VertexAttribIPointer(uint index, int size, VertexAttribIType type, uint stride, void* pointer) => gl.VertexAttribIPointer(index, size, (Gl.GLEnum)type, stride, pointer);
    public void VertexAttribPointer(uint index, int size, VertexAttribPointerType type, bool normalized, uint stride, void* pointer) => gl.VertexAttribPointer(index, size, (Gl.GLEnum)type, normalized, stride, pointer);
    public void Viewport(System.Drawing.Rectangle rectangle) => gl.Viewport(rectangle.X, rectangle.Y, (uint)rectangle.Width, (uint)rectangle.Height);
}

public enum BlendingFactor { SrcAlpha = 0x0302, OneMinusSrcAlpha = 0x0303 }

public enum BufferTargetARB { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893, TransformFeedbackBuffer = 0x8C8E, CopyReadBuffer = 0x8F36, CopyWriteBuffer = 0x8F37 }

public enum BufferUsageARB { StaticDraw = 0x88E4, StaticCopy = 0x88E6, DynamicDraw = 0x88E8, DynamicCopy = 0x88EA }

[Flags]
public enum ClearBufferMask { DepthBufferBit = 0x0100, ColorBufferBit = 0x4000 }

/// <summary>
/// Only the unsigned int index type is named here, while the library's enum also has UnsignedByte
/// and UnsignedShort with their own GL constants.
/// </summary>
public enum DrawElementsType { UnsignedInt = 0x1405 }

public enum EnableCap { CullFace = 0x0B44, DepthTest = 0x0B71, Blend = 0x0BE2, ProgramPointSize = 0x8642, RasterizerDiscard = 0x8C89 }

[Flags]
public enum MapBufferAccessMask { MapReadBit = 0x0001 }

public enum PrimitiveType { Points = 0x0000, Triangles = 0x0004 }

public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31 }

public enum TransformFeedbackBufferMode { InterleavedAttribs = 0x8C8C }

public enum VertexAttribIType { Int = 0x1404 }

public enum VertexAttribPointerType { Float = 0x1406 }

public enum GLEnum
{
    UnsignedByte = 0x1401,
    Red = 0x1903,
    Rgb = 0x1907,
    Rgba = 0x1908,
    Texture2D = 0x0DE1,
    Nearest = 0x2600,
    Linear = 0x2601,
    NearestMipmapNearest = 0x2700,
    LinearMipmapNearest = 0x2701,
    NearestMipmapLinear = 0x2702,
    LinearMipmapLinear = 0x2703,
    TextureMagFilter = 0x2800,
    TextureMinFilter = 0x2801,
    TextureWrapS = 0x2802,
    TextureWrapT = 0x2803,
    Repeat = 0x2901,
    Rgb8 = 0x8051,
    Rgba8 = 0x8058,
    ClampToEdge = 0x812F,
    RG = 0x8227,
    R8 = 0x8229,
    RG8 = 0x822B,
    MirroredRepeat = 0x8370,
    Texture0 = 0x84C0,
    LinkStatus = 0x8B82,
    CopyReadBuffer = 0x8F36,
    CopyWriteBuffer = 0x8F37
}
