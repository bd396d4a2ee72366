/*
 * Holds two engine tests. The first runs through MapWindow.InContext with the map's GL context
 * current and reads a batch's vertex buffer back from the GPU. The second checks GeometryList's
 * merged arrays on the CPU alone.
 */
using Silk.NET.OpenGLES;
using Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;
using Xunit;

namespace Mapa3DLight.Tests;

public class EngineTests
{
    [Fact]
    public Task BatchUploadsWhatIsAddedAfterACollectionMovesTheHeap() => MapWindow.Run(async map =>
    {
        float[] uploaded = new float[4];
        map.InContext = () =>
        {
            unsafe
            {
                using Batch batch = new Batch(4, new BufferLayout(new LayoutElement(Shader.DataType.Vector2f, "v_position")), Primitive.Triangle);
                batch.Begin();
                // A forced, blocking and compacting full collection between Begin and AddVertices
                // may move managed objects, and the values read back must still be the ones added
                // after it.
                GC.Collect(2, GCCollectionMode.Forced, true, true);
                float[] vertices = { 1, 2, 3, 4 };
                // The array is pinned only while AddVertices runs, and SendToGPU comes after the
                // fixed block has ended.
                fixed (float* data = vertices)
                    batch.AddVertices(data, sizeof(float) * 4);
                // SendToGPU leaves the batch's vertex buffer bound.
                batch.SendToGPU();
                // Maps the first 16 bytes of the bound array buffer for reading; the copy must
                // finish before UnmapBuffer, because the pointer is no longer valid after that.
                void* mapped = GPUContext.GL.MapBufferRange(BufferTargetARB.ArrayBuffer, 0, sizeof(float) * 4, MapBufferAccessMask.MapReadBit);
                new Span<float>(mapped, 4).CopyTo(uploaded);
                GPUContext.GL.UnmapBuffer(BufferTargetARB.ArrayBuffer);
            }
        };
        await map.NextFrame();

        Assert.Equal(new float[] { 1, 2, 3, 4 }, uploaded);
    });

    [Fact]
    public void GeometryListDropsARemovedMeshFromTheMergedArrays()
    {
        // Each vertex is two floats, so each six-float mesh below holds three vertices.
        GeometryList list = new GeometryList(new BufferLayout(new LayoutElement(Shader.DataType.Vector2f, "v_position")));
        uint first = list.Add(new float[] { 0, 0, 1, 0, 0, 1 }, new uint[] { 0, 1, 2 });
        list.Add(new float[] { 5, 5, 6, 5, 5, 6 }, new uint[] { 2, 1, 0 });
        // The second mesh's indices are shifted by the three vertices before it, so 2, 1, 0 become
        // 5, 4, 3.
        Assert.Equal(new uint[] { 0, 1, 2, 5, 4, 3 }, list.GetIndices().GetArray().Take(6));

        // Removing the first mesh by the id that Add returned must drop its floats and move the
        // second mesh's indices back to 2, 1, 0.
        list.Remove(first);

        Assert.Equal(new float[] { 5, 5, 6, 5, 5, 6 }, list.GetVertices().GetArray().Take((int)list.GetVertices().Count));
        Assert.Equal(new uint[] { 2, 1, 0 }, list.GetIndices().GetArray().Take((int)list.GetIndices().Count));
    }
}
