/*
 * Runs GPU particle emitters through two shader programs held in static state. Init must run
 * first: it creates the emitter list, enables program point size and compiles a simulation shader,
 * which is given a list of output variable names, and a render shader. Update binds the simulation
 * shader and, for each registered emitter, uploads its generation ranges before calling that
 * emitter's own Update; Render then binds the render shader and draws each visible emitter with
 * its texture on unit 0. Deinit releases both shaders but keeps the emitter list, which a later
 * Init replaces with an empty one.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using Silk.NET.OpenGLES;
using UnmanagedType = System.Runtime.InteropServices.UnmanagedType;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public static class ParticleSystem {
  private static bool initialized;

  private static Shader particleShader;
  private static Shader particleRenderShader;

  private static List<EmitterData> emitters;

  /// <summary>
  /// The initialized flag makes repeated calls do nothing, so shaders are compiled only once per
  /// Init/Deinit cycle.
  /// </summary>
  public static void Init() {
    if(!initialized) {
      initialized = true;
      emitters = new();
      GPUContext.GL.Enable(EnableCap.ProgramPointSize);

      LoadShaders();
    }
  }

  public static void Deinit() {
    if(initialized) {
      initialized = false;
      UnloadShaders();
    }
  }

  public static void Update() {
    particleShader.Bind();

    for(int i = 0; i < emitters.Count; i++) {
      var emitter = emitters[i];
      particleShader.SetVector3f("generatedPositionMin", emitter.MinPosition);
      particleShader.SetVector3f("generatedPositionRange", emitter.PositionRange);
      particleShader.SetFloat("generatedLifetimeMin", emitter.MinLife);
      particleShader.SetFloat("generatedLifetimeRange", emitter.LifeRange);
      particleShader.SetVector3f("generatedVelocityMin", emitter.MinVelocity);
      particleShader.SetVector3f("generatedVelocityRange", emitter.VelocityRange);
      // The angular velocity range is fixed at min 1 and range 1 for every emitter, not read from
      // EmitterData.
      particleShader.SetFloat("generatedAngularVelocityMin", 1);
      particleShader.SetFloat("generatedAngularVelocityRange", 1);
      particleShader.SetFloat("generatedSizeMin", emitter.MinSize);
      particleShader.SetFloat("generatedSizeRange", emitter.SizeRange);
      particleShader.SetBoolean("running", emitter.Running);
      // Each Update call advances every emitter by a fixed 0.1, regardless of real frame time.
      particleShader.SetFloat("deltaTime", 0.1f);
      particleShader.SetMatrix4f("model", Matrix4x4.Identity);

      emitter.Emitter.Update();
    }

    particleShader.Unbind();
  }

  public static void Render(Matrix4x4 projectionView, Vector3 cameraPosition) {
    // Particles are drawn with the depth test off, so scene geometry does not hide them and later
    // emitters draw over earlier ones; the test is switched back on afterwards regardless of its
    // previous state.
    GPUContext.GL.Disable(EnableCap.DepthTest);

    particleRenderShader.Bind();
    particleRenderShader.SetMatrix4f("projectionView", projectionView);
    particleRenderShader.SetVector3f("cameraPosition", cameraPosition);

    for(int i = 0; i < emitters.Count; i++) {
      var emitter = emitters[i];

      if(emitter.Visible) {
        particleRenderShader.SetMatrix4f("model", emitter.Transform.ToMatrix());
        particleRenderShader.SetVector3f("emitterPosition", emitter.Transform.Position);
        // The emitter texture is bound to unit 0 only for the duration of this emitter's draw.
        emitter.Texture.Bind(0);

        emitter.Emitter.Render();

        emitter.Texture.Unbind(0);
      }
    }

    particleRenderShader.Unbind();
    GPUContext.GL.Enable(EnableCap.DepthTest);
  }

  public static void AddEmitterData(EmitterData emitterData) {
    emitters.Add(emitterData);
  }

  /// <summary>
  /// Reads the entry, replaces its Transform and writes it back, which is what makes the change
  /// stick if EmitterData is a value type; an index outside the list throws.
  /// </summary>
  public static void SetEmitterTransform(Transform t, int index) {
    var emitter = emitters[index];
    emitter.Transform = t;
    emitters[index] = emitter;
  }

  private static void LoadShaders() {
    particleRenderShader = new(ResourceLoader.LoadText("Assets/ParticleRender.vs"), ResourceLoader.LoadText("Assets/ParticleRender.fs"));
    particleShader = new(ResourceLoader.LoadText("Assets/Particle.vs"), ResourceLoader.LoadText("Assets/Particle.fs"),
      new List<string>{"outType",
                   "outPosition",
                   "outVelocity",
                   "outLifetime",
                   "outSize",
                   "outLife",
                   "outColor",
                   "outAngularVelocity",
                   "outRotation"});
  }

  private static void UnloadShaders() {
    particleRenderShader?.Dispose();
    particleShader?.Dispose();

    particleRenderShader = null;
    particleShader = null;
  }
}
