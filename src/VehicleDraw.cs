/*
 * Draws vehicles and their implements in one of three styles chosen through SetGraphicsType.
 * Basico uses flat 2D arrow and section shapes, and Blindado uses 3D arrow and implement meshes.
 * Any other value draws the multi-mesh tractor model and moves the sprayer particle emitters with
 * each vehicle. Init must run first to build the shaders, vertex arrays, loaded models and
 * emitters, and Shutdown releases them. Draw turns depth testing on only while it runs, and draws
 * implement sections relative to their vehicle with the vehicle's scale set to one.
 */
using System.Numerics;

using Silk.NET.OpenGLES;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia;

using NanoEngine;
using Solribex.Mapa.Mensagens.Mapas.Dados;

internal static class VehicleDraw
{
    public static unsafe void Init()
    {
        objectShader = new Shader(ResourceLoader.LoadText("Assets/legend.vs"), ResourceLoader.LoadText("Assets/object.fs"));

        meshShader = new Shader(ResourceLoader.LoadText("Assets/Mesh.vs"), ResourceLoader.LoadText("Assets/Mesh.fs"));

        // The same local is reused for the arrow buffer and then the section buffer. Each buffer
        // is attached to its own vertex array before the local is reassigned.
        VertexBuffer vertexBuffer;

        // A single 2-float position makes the stride 8 bytes, which matches the x,y pairs in
        // arrowVertices and sectionVertices.
        BufferLayout bufferLayout = new BufferLayout(
        new LayoutElement(Shader.DataType.Vector2f, "v_position", false)
        );

        // The array pointer is valid only inside the fixed block, so the buffer is built there.
        fixed (float* ptr = arrowVertices)
        {
            vertexBuffer = new VertexBuffer(ptr, (uint)(arrowVertices.Length * sizeof(float)), Buffer.Type.StaticDraw, bufferLayout);
        }

        arrow2DVertexArray = new VertexArray(Primitive.Triangle);
        arrow2DVertexArray.AddVertexBuffer(vertexBuffer);

        fixed (float* ptr = sectionVertices)
        {
            vertexBuffer = new VertexBuffer(ptr, (uint)(sectionVertices.Length * sizeof(float)), Buffer.Type.StaticDraw, bufferLayout);
        }
        section2DVertexArray = new VertexArray(Primitive.Triangle);
        section2DVertexArray.AddVertexBuffer(vertexBuffer);

        NodeData nodeData = ResourceLoader.LoadModel("Assets/Pulverizador.gltf");

        // Each mesh of the first child node becomes its own vertex array, paired with the material
        // at the same index in Materials.
        for (int i = 0; i < nodeData.Children[0].Meshes.Count; i++)
        {
            VertexArray meshVertexArray = MeshToVertexArray(nodeData.Children[0].Meshes[i]);

            Tuple<VertexArray, MaterialData> model = new Tuple<VertexArray, MaterialData>(meshVertexArray, nodeData.Children[0].Materials[i]);

            tractorModel.Add(model);
        }

        // The arrow and implement models use only the first mesh and material of their first
        // child.
        nodeData = ResourceLoader.LoadModel("Assets/Arrow.gltf");
        VertexArray vertexArray = MeshToVertexArray(nodeData.Children[0].Meshes[0]);
        arrowModel = new Tuple<VertexArray, MaterialData>(vertexArray, nodeData.Children[0].Materials[0]);

        nodeData = ResourceLoader.LoadModel("Assets/Implement.gltf");
        vertexArray = MeshToVertexArray(nodeData.Children[0].Meshes[0]);
        sectionModel = new Tuple<VertexArray, MaterialData>(vertexArray, nodeData.Children[0].Materials[0]);

        //Create the sprayer vfx
        Vector3[] positions =
        {
            new Vector3(-10.949f, 0f, 4.277f),
            new Vector3(-9.725f, 0f, 4.028f),
            new Vector3(-8.494f, 0.0f, 3.822f),
            new Vector3(-7.242f, 0.0f, 3.587f),
            new Vector3(-6.019f, 0.0f, 3.381f),
            new Vector3(-4.780f, 0.0f, 3.1469998f),
            new Vector3(-3.571f, 0.0f, 2.904f),
            new Vector3(-2.319f, 0f, 2.699f),
            new Vector3(-0.780f, 0f, 2.638f),
            new Vector3(0.780f, 0f, 2.638f),
            new Vector3(2.319f, 0f, 2.699f),
            new Vector3(3.571f, 0.0f, 2.904f),
            new Vector3(4.780f, 0.0f, 3.1469998f),
            new Vector3(6.019f, 0.0f, 3.381f),
            new Vector3(7.242f, 0.0f, 3.587f),
            new Vector3(8.494f, 0f, 3.822f),
            new Vector3(9.725f, 0f, 4.028f),
            new Vector3(10.949f, 0f, 4.277f),
        };

        // The particle system is set up before any emitter is added to it.
        ParticleSystem.Init();

        // One smoke texture is shared by every emitter and is disposed in Shutdown.
        particleTexture = new NanoEngine.Texture(ResourceLoader.LoadImage("Assets/smoke.png"), TextureSampling.Smooth());

        for (int i = 0; i < positions.Length; i++)
        {
            EmitterData emitterData = new EmitterData();
            emitterData.Emitter = new Emitter(500);
            emitterData.Texture = particleTexture;
            emitterData.Color = new Vector4(1.0f, 1f, 1f, 1.0f);
            // Each random quantity is given as a minimum plus a range. The position range is zero,
            // so particles start exactly at the emitter.
            emitterData.MinPosition = new Vector3(0f, 0f, 0f);
            emitterData.PositionRange = new Vector3(0.0f, 0.0f, 0f);
            emitterData.MinLife = 1f;
            emitterData.LifeRange = 2f;
            emitterData.MinVelocity = new Vector3(-0.4f, -2.0f, -0.2f);
            emitterData.VelocityRange = new Vector3(1.0f, 0.2f, 0.4f);
            emitterData.MinSize = 16f;
            emitterData.SizeRange = 2f;

            emitterData.Visible = true;
            emitterData.Running = true;
            emitterData.Transform = new Transform();
            emitterData.Transform.Position = positions[i];
            emitterData.Transform.Scale = Vector3.One;
            emitterData.Transform.Rotation = Quaternion.Identity;
            // Keeps the nozzle's local transform at index i. Draw combines it with the vehicle
            // transform and passes the result to SetEmitterTransform with the same index.
            sprayersTransform[i] = emitterData.Transform;

            ParticleSystem.AddEmitterData(emitterData);
        }
    }

    public static void Shutdown()
    {

        // Every tractor mesh array is disposed, and the list is cleared so a later Init starts
        // from an empty list.
        for (int i = 0; i < tractorModel.Count; i++)
        {
            tractorModel[i].Item1.Dispose();
        }
        tractorModel.Clear();

        // The null-conditional calls skip any fields that Init never assigned.
        arrowModel?.Item1.Dispose();
        sectionModel?.Item1.Dispose();

        ParticleSystem.Deinit();

        particleTexture?.Dispose();

        arrow2DVertexArray?.Dispose();
        section2DVertexArray?.Dispose();

        objectShader?.Dispose();
        meshShader?.Dispose();
    }

    public static void Draw(Dictionary<uint, Vehicle> vehicles, Dictionary<uint, Implement> implements, Matrix4x4 projectionView, bool perspectiveMode)
    {
        RendererCommand.DepthTest(true);

        // The Basico and Blindado branches have the same structure. They differ only in the
        // shader, the color uniform name ("color" against "albedo") and the vertex arrays drawn.
        if (graphicsType == GraphicsType.Basico)
        {
            objectShader.Bind();
            objectShader.SetMatrix4f("projectionView", projectionView);
            objectShader.SetBoolean("perspectiveMode", perspectiveMode);

            // Each visible vehicle is drawn as a blue arrow using its own model matrix.
            foreach (KeyValuePair<uint, Vehicle> vehicle in vehicles)
            {
                if (vehicle.Value.Visible)
                {
                    objectShader.SetMatrix4f("model", vehicle.Value.Transform.ToMatrix());
                    objectShader.SetVector4f("color", new Vector4(0.0f, 0.0f, 1f, 1.0f));
                    RendererCommand.Draw(arrow2DVertexArray);
                }
            }

            foreach (KeyValuePair<uint, Implement> implement in implements)
            {
                if (!implement.Value.Visible)
                {
                    continue;
                }

                // An implement whose VehicleID is not in vehicles is not drawn.
                if (vehicles.TryGetValue(implement.Value.VehicleID, out Vehicle vehicle))
                {
                    for (int i = 0; i < implement.Value.Transform.Length; i++)
                    {
                        // The vehicle transform is taken with Scale set to one, so vehicle scaling
                        // does not change section size. Each section transform is then combined
                        // with it through Apply.
                        Transform carTransform = vehicle.Transform;
                        carTransform.Scale = Vector3.One;
                        objectShader.SetMatrix4f("model", implement.Value.Transform[i].Apply(carTransform).ToMatrix());
                        // State is read in parallel with Transform. True draws the section green,
                        // and false draws it red.
                        if (implement.Value.State[i])
                        {
                            objectShader.SetVector4f("color", new Vector4(0.0f, 1.0f, 0f, 1.0f));
                        }
                        else
                        {
                            objectShader.SetVector4f("color", new Vector4(1.0f, 0.0f, 0f, 1.0f));
                        }

                        RendererCommand.Draw(section2DVertexArray);
                    }
                }
            }
        }
        else if (graphicsType == GraphicsType.Blindado)
        {
            meshShader.Bind();
            meshShader.SetMatrix4f("projectionView", projectionView);
            meshShader.SetBoolean("perspectiveMode", perspectiveMode);

            foreach (KeyValuePair<uint, Vehicle> vehicle in vehicles)
            {
                if (vehicle.Value.Visible)
                {
                    meshShader.SetMatrix4f("model", vehicle.Value.Transform.ToMatrix());
                    meshShader.SetVector4f("albedo", new Vector4(0.365f, 0.894f, 1f, 1.0f));
                    // The 3D arrow is drawn in a light blue albedo.
                    RendererCommand.Draw(arrowModel.Item1);
                }
            }

            foreach (KeyValuePair<uint, Implement> implement in implements)
            {
                if (!implement.Value.Visible)
                {
                    continue;
                }

                if (vehicles.TryGetValue(implement.Value.VehicleID, out Vehicle vehicle))
                {
                    for (int i = 0; i < implement.Value.Transform.Length; i++)
                    {
                        Transform carTransform = vehicle.Transform;
                        carTransform.Scale = Vector3.One;
                        meshShader.SetMatrix4f("model", implement.Value.Transform[i].Apply(carTransform).ToMatrix());
                        if (implement.Value.State[i])
                        {
                            meshShader.SetVector4f("albedo", new Vector4(0.0f, 1.0f, 0f, 1.0f));
                        }
                        else
                        {
                            meshShader.SetVector4f("albedo", new Vector4(1.0f, 0.0f, 0f, 1.0f));
                        }

                        RendererCommand.Draw(sectionModel.Item1);
                    }
                }
            }
        }
        else
        {
            // In this mode, implements are not drawn. Each tractor mesh shares the vehicle's model
            // matrix and takes its albedo from its own material.
            meshShader.Bind();
            meshShader.SetMatrix4f("projectionView", projectionView);
            meshShader.SetBoolean("perspectiveMode", perspectiveMode);

            foreach (KeyValuePair<uint, Vehicle> vehicle in vehicles)
            {
                if (!vehicle.Value.Visible) continue;
                for (int i = 0; i < tractorModel.Count; i++)
                {
                    meshShader.SetMatrix4f("model", vehicle.Value.Transform.ToMatrix());
                    meshShader.SetVector4f("albedo", tractorModel[i].Item2.Albedo);
                    RendererCommand.Draw(tractorModel[i].Item1);
                }

                // The nozzles follow the vehicle drawn.
                for (int i = 0; i < sprayersTransform.Length; i++)
                {
                    ParticleSystem.SetEmitterTransform(sprayersTransform[i].Apply(vehicle.Value.Transform), i);
                }
            }
        }

        // Depth testing is turned off again so that later passes start with it disabled.
        RendererCommand.DepthTest(false);
    }

    /// <summary>
    /// The new style takes effect on the next Draw. Until a call is made, the default is Blindado.
    /// </summary>
    public static void SetGraphicsType(GraphicsType graphicsType)
    {
        VehicleDraw.graphicsType = graphicsType;
    }

    /// <summary>
    /// The layout describes a position followed by a normal, 24 bytes, while buffer sizes come from
    /// Marshal.SizeOf&lt;VertexData&gt;. VertexData must therefore have that same layout, or the
    /// attributes will read the wrong bytes.
    /// </summary>
    private static unsafe VertexArray MeshToVertexArray(MeshData data)
    {
        int vertexSize = System.Runtime.InteropServices.Marshal.SizeOf<VertexData>();
        int indexSize = System.Runtime.InteropServices.Marshal.SizeOf<uint>();

        BufferLayout bufferLayout = new BufferLayout(
         new LayoutElement(Shader.DataType.Vector3f, "v_position", false),
         new LayoutElement(Shader.DataType.Vector3f, "v_normal", false)
         );

        VertexArray vertexArray;

        fixed (void* vp = data.Vertices)
        {
            fixed (void* ip = data.Indices)
            {
                NanoEngine.VertexBuffer vertexBuffer = new NanoEngine.VertexBuffer(vp, (uint)(data.Vertices.Length * vertexSize), Buffer.Type.StaticDraw, bufferLayout);

                NanoEngine.IndexBuffer indexBuffer = new NanoEngine.IndexBuffer(ip, (uint)(data.Indices.Length * indexSize), Buffer.Type.StaticDraw);
                // Indices are drawn as 32-bit unsigned integers, matching the 4-byte indexSize.
                indexBuffer.ElementType = DrawElementsType.UnsignedInt;

                vertexArray = new VertexArray(Primitive.Triangle);
                vertexArray.AddVertexBuffer(vertexBuffer);
                vertexArray.SetIndexBuffer(indexBuffer);
            }
        }

        return vertexArray;
    }

    private static List<Tuple<VertexArray, MaterialData>> tractorModel = new List<Tuple<VertexArray, MaterialData>>();

    private static Tuple<VertexArray, MaterialData> arrowModel;
    private static Tuple<VertexArray, MaterialData> sectionModel;

    private static NanoEngine.Texture particleTexture;

    private static VertexArray arrow2DVertexArray;
    private static VertexArray section2DVertexArray;

    /// <summary>
    /// Two triangles that share the edge from (0,0.3334) to (0,3.3332) form an arrow with its tip
    /// at (0,3.3332), pointing along +Y.
    /// </summary>
    private static float[] arrowVertices =
    {
        -1.1667f, 0.0f,
        0.0f, 3.3332f,
        0.0f, 0.33340001f,

        0.0f, 0.33340001f,
        0.0f, 3.3332f,
        1.1667f, 0.0f,
    };

    /// <summary>
    /// A quad one unit wide, running from y=-1 to y=0, so each section lies behind its origin.
    /// </summary>
    private static float[] sectionVertices =
    {
        -0.5f, -1.0f,
        0.5f, -1.0f,
        0.5f, 0f,

        0.5f, 0f,
        -0.5f, 0f,
        -0.5f, -1.0f
    };

    /// <summary>
    /// One local nozzle transform per entry in Init's positions array.
    /// </summary>
    private static Transform[] sprayersTransform = new Transform[18];

    private static NanoEngine.Shader meshShader;
    private static NanoEngine.Shader objectShader;

    private static GraphicsType graphicsType = GraphicsType.Blindado;
}
