/*
 * Wraps the GL calls that GPUContext.GL exposes in static helpers: a default state with
 * source-alpha blending and no depth test or face culling, indexed or plain draws of a vertex
 * array, a partial indexed draw with a base vertex, a triangle dispatch without vertex data,
 * clearing, viewport, and depth controls.
 */
using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

internal sealed class RendererCommand {
  public static void DefaultRenderContext() {
    GPUContext.GL.Enable(EnableCap.Blend);
    GPUContext.GL.Disable(EnableCap.DepthTest);
    GPUContext.GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
    GPUContext.GL.Disable(EnableCap.CullFace);
  }

  public static void Draw(VertexArray vertexArray) {
    // The count comes from the index buffer when one exists, otherwise from the vertex array
    // itself.
    uint count = !vertexArray.HasIndexBuffer() ? vertexArray.GetCount() : vertexArray.GetIndexBuffer().GetCount();

    Draw(vertexArray, count);
  }

  unsafe public static void Draw(VertexArray vertexArray, uint count) {
    // A zero count returns before binding anything, so no GL state changes.
    if (count == 0) return;

    IndexBuffer? indexBuffer = vertexArray.GetIndexBuffer();

    vertexArray.Bind();

    if(indexBuffer != null) {
      // Offset 0 reads indices from the start of the element buffer bound with the vertex array.
      GPUContext.GL.DrawElements(vertexArray.GetPrimitive(), count, indexBuffer.ElementType, (void*)0);
    }
    else {
      GPUContext.GL.DrawArrays(vertexArray.GetPrimitive(), 0, count);
    }
  }

  unsafe public static void DrawPartialIndexed(VertexArray vertexArray, uint firstVertex, uint firstIndex, uint indexCount) {
    if (indexCount == 0) return;

    IndexBuffer? indexBuffer = vertexArray.GetIndexBuffer();
    if(indexBuffer == null) return;

    vertexArray.Bind();
    // The byte offset is firstIndex × 4, so firstIndex 30 starts 120 bytes in; firstVertex is
    // added to every index read.
    GPUContext.GL.DrawElementsBaseVertex(vertexArray.GetPrimitive(), indexCount, indexBuffer.ElementType, (void*)(firstIndex * sizeof(uint)), (int)firstVertex);
  }

  public static void DispatchTriangles(uint count) {
    // count is in triangles, so 5 draws 15 vertices using whatever vertex array is currently
    // bound.
    GPUContext.GL.DrawArrays(PrimitiveType.Triangles, 0, 3 * count);
  }

  public static void ClearColor(float r, float g, float b, float a) {
    GPUContext.GL.ClearColor(r, g, b, a);
  }

  public static void Clear() {
    GPUContext.GL.Clear(Silk.NET.OpenGLES.ClearBufferMask.ColorBufferBit | Silk.NET.OpenGLES.ClearBufferMask.DepthBufferBit);
  }

  public static void DepthTestMask(bool depthTest) {
    // Controls depth writes only; the depth test itself is switched by DepthTest.
    GPUContext.GL.DepthMask(depthTest);
  }

  public static void DepthTest(bool depthTest) {
    if(depthTest){
      GPUContext.GL.Enable(EnableCap.DepthTest);
    }
    else{
      GPUContext.GL.Disable(EnableCap.DepthTest);
    }
  }

  public static void Viewport(int x, int y, int width, int height) {
    GPUContext.GL.Viewport(new System.Drawing.Rectangle(x, y, width, height));
  }
} // RendererCommand
