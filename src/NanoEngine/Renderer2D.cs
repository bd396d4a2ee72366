/*
 * Batches 2D rectangles and text into one vertex and index buffer sized for 20000 rectangles
 * (80000 vertices, 120000 indices). Init loads the shader, builds the batch with a layout matching
 * RectVertex field by field, and creates a one-pixel white texture so plain colored rectangles
 * share the textured path. A frame must call Begin, which binds the shader with the camera matrix,
 * starts the batch and registers the white texture, then any DrawRect or DrawText calls, then End.
 * Each DrawRect fills shared static scratch arrays with four vertices and six offset indices and
 * appends them; DrawText lays characters out as such rectangles.
 */
using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;
using static Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine.Shader;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

internal sealed class Renderer2D {
  private struct RectVertex {
    public Vector3 Position;
    public Vector4 Color;
    public Vector2 UV;
    public int TextureID;

    public RectVertex(Vector3 position, Vector4 color, Vector2 uv, int textureID) {
      Position = position;
      Color = color;
      UV = uv;
      TextureID = textureID;
    }
  }

  private static bool initialized;

  private static uint maxRects = 20000;
  private static uint maxRectVertices = maxRects * 4;
  private static uint maxRectIndices = maxRects * 6;

  /// <summary>
  /// Scratch vertices overwritten by every DrawRect call before being copied into the batch.
  /// </summary>
  private static RectVertex[] rectVertices = {
      new RectVertex(new Vector3(-0.5f, -0.5f, 0), new Vector4(1), new Vector2(0, 0), 0),
      new RectVertex(new Vector3(0.5f, -0.5f, 0), new Vector4(1), new Vector2(1, 0), 0),
      new RectVertex(new Vector3(0.5f, 0.5f, 0), new Vector4(1), new Vector2(1, 1), 0),
      new RectVertex(new Vector3(-0.5f, 0.5f, 0), new Vector4(1), new Vector2(0, 1), 0)
  };

  private static Vector3[] topLeftverticesPosition = {
      new Vector3(0, 0, 0),
      new Vector3(1.0f, 0, 0),
      new Vector3(1.0f, 1.0f, 0),
      new Vector3(0, 1.0f, 0)
  };

  private static Vector3[] centerCenterverticesPosition = {
      new Vector3(-0.5f, -0.5f, 0),
      new Vector3(0.5f, -0.5f, 0),
      new Vector3(0.5f, 0.5f, 0),
      new Vector3(-0.5f, 0.5f, 0)
  };

  /// <summary>
  /// Bottom-center anchor: x spans -0.5..0.5 and y spans 0..1, so scaled by size (4,6) and moved to
  /// position (10,20) the corners are (8,20), (12,20), (12,26), (8,26).
  /// </summary>
  private static Vector3[] bottomCenterverticesPosition = {
      new Vector3(-0.5f, 0, 0),
      new Vector3(0.5f, 0, 0),
      new Vector3(0.5f, 1, 0),
      new Vector3(-0.5f, 1, 0)
  };

  /// <summary>
  /// Scratch copy of baseIndices (two triangles 0-1-2 and 2-3-0) shifted by the batch offset on
  /// each call.
  /// </summary>
  private static uint[] indices = { 0, 1, 2, 2, 3, 0 };
  private static uint[] baseIndices = { 0, 1, 2, 2, 3, 0 };

  private static Batch rectBatch;
  private static Shader rectBatchShader;
  private static Texture whiteTexture;
  /// <summary>
  /// Vertices 0 and 1, at local y = 0, get v = 1, so the texture's v axis runs opposite to local y.
  /// </summary>
  private static Vector2[] defaultTextureCoordinates = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };

  public static unsafe void Init() {
    if(!initialized) {
      initialized = true;
      rectBatchShader = new Shader(ResourceLoader.LoadText("Assets/ui.vs"), ResourceLoader.LoadText("Assets/ui.fs"));

      BufferLayout rLayout = new BufferLayout(
        new LayoutElement(DataType.Vector3f, "v_position"),
        new LayoutElement(DataType.Vector4f, "v_color"),
        new LayoutElement(DataType.Vector2f, "v_texCoord"),
        new LayoutElement(DataType.Int, "v_textureID"));

      rectBatch = new Batch(maxRectVertices, maxRectIndices, rLayout, Primitive.Triangle);
      rectBatch.SetShader(rectBatchShader);

      whiteTexture = new Texture(1, 1, TextureSampling.Smooth());
      // All four bytes set to 255 gives one opaque white pixel, so multiplying by it leaves the
      // vertex color unchanged.
      uint data = 0xffffffff;
      whiteTexture.SetData(&data, sizeof(uint));
    }
  }

  public static void Shutdown() {
    if(initialized) {
      initialized = false;

      rectBatchShader?.Dispose();
      rectBatchShader = null;

      rectBatch?.Dispose();
      rectBatch = null;

      whiteTexture.Dispose();
      whiteTexture = null;
    }
  }

  public static void Begin(OrthographicCamera camera, Transform transform) {
    Debug.Assert(rectBatch != null, "PrimitiveRender não inicializado...");
    Debug.Assert(rectBatchShader != null, "PrimitiveRender não inicializado...");
    Debug.Assert(whiteTexture != null, "PrimitiveRender não inicializado...");

    // Vertices are already placed in world space by DrawRect, so uv_transform stays identity and
    // only the camera's projection-view matrix applies.
    var projectionView = camera.GetProjectionViewMatrix(transform);

    rectBatchShader.Bind();
    rectBatchShader.SetMatrix4f("uv_projectionView", projectionView);
    rectBatchShader.SetMatrix4f("uv_transform", Matrix4x4.Identity);

    rectBatch.Begin();
    rectBatch.AddTexture(whiteTexture);
  }

  public static void End() {
    Debug.Assert(rectBatch != null, "PrimitiveRender não inicializado...");

    rectBatch.End();
  }

  public static void DrawRect(Vector2 position, Vector2 size, Vector4 color) {
    DrawRect(position, size, color, whiteTexture, defaultTextureCoordinates);
  }

  /// <summary>
  /// The tint becomes the vertex color; the subtexture supplies the texture and four coordinates,
  /// one per corner.
  /// </summary>
  public static void DrawRect(Vector2 position, Vector2 size, SubTexture texture, Vector4 tintColor) {
    DrawRect(position, size, tintColor, texture.GetTexture(), texture.GetTextureCoordinates());
  }

  public unsafe static void DrawRect(Vector2 position, Vector2 size, Vector4 color, Texture texture, Vector2[] textureCoordinates) {
    Debug.Assert(rectBatch != null, "PrimitiveRender não inicializado...");

    // The returned slot is written into every vertex so the shader can pick this texture within
    // the batch.
    int textureID = rectBatch.AddTexture(texture);
    Transform trans = new Transform(new Vector3(position.X, position.Y, 0), Quaternion.Identity, new Vector3(size.X, size.Y, 1));

    rectVertices[0].Position = trans.ApplyPoint(bottomCenterverticesPosition[0]);
    rectVertices[0].Color = color;
    rectVertices[0].UV = textureCoordinates[0];
    rectVertices[0].TextureID = textureID;

    rectVertices[1].Position = trans.ApplyPoint(bottomCenterverticesPosition[1]);
    rectVertices[1].Color = color;
    rectVertices[1].UV = textureCoordinates[1];
    rectVertices[1].TextureID = textureID;

    rectVertices[2].Position = trans.ApplyPoint(bottomCenterverticesPosition[2]);
    rectVertices[2].Color = color;
    rectVertices[2].UV = textureCoordinates[2];
    rectVertices[2].TextureID = textureID;

    rectVertices[3].Position = trans.ApplyPoint(bottomCenterverticesPosition[3]);
    rectVertices[3].Color = color;
    rectVertices[3].UV = textureCoordinates[3];
    rectVertices[3].TextureID = textureID;

    // Each base index is shifted by the batch's GetIndexOffset value; an offset of 8 gives 8, 9,
    // 10, 10, 11, 8.
    for(int i = 0; i < 6; i++) {
      indices[i] = rectBatch.GetIndexOffset() + baseIndices[i];
    }

    // Pinning keeps the managed arrays from moving while their raw pointers are copied into the
    // batch.
    fixed (void* vertices = rectVertices) {
      rectBatch.AddVertices(vertices, 4 * (uint)sizeof(RectVertex));
    }

    fixed (void* ints = indices) {
      // Six indices of 4 bytes each, matching the uint element size.
      rectBatch.AddIndices(ints, 6 * 4);
    }
  }

  /// <param name="count">number of characters to print</param>
  public static void DrawText(Vector2 position, char[] text, int count, Vector4 color, Font font) {
    float x = position.X;
    float lineHeight = font.LineHeight;
    // The pen starts one line height below position.Y, and each newline returns x to position.X
    // and moves down another line height.
    float y = position.Y + lineHeight;

    // Only the first count characters are drawn; a count larger than text.Length throws.
    for(int i = 0; i < count; i++) {
      if(text[i] == '\n') {
        x = position.X;
        y += lineHeight;
        continue;
      }
      
      var character = font.GetChar(text[i]);

      // Bearings offset the glyph from the pen position; Advance then moves the pen right for the
      // next character.
      DrawRect(new Vector2(x + character.BearingX, y + character.BearingY), new(character.Width, character.Height), character.Subtexture, color);

      x += character.Advance;
    }
  }
}
