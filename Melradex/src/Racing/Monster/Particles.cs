/*
 * Keeps a fixed-size pool of short-lived particles for each Particles instance and draws them as
 * instances of one mesh. Add fills the slots in ring order. One background thread advances every
 * particle of every registered system each time ResetEvent is signalled. Draw submits the living
 * particles' transforms with a solid color texture.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing.Monster
{
  public class Particles
  {
    #region Data Members

    struct Particle
    {
      private float timeRatio;
      private Vector3 pos;
      private float scaleStart, scale;
      private float rotation, angularVelo;
      private Vector2 velo;

      public Matrix Transform;

      public bool alive
      {
        get { return timeRatio < 1; }
      }

      public void Reset()
      {
        //particles aren't rendered unless alive is true
        timeRatio = 2;
        Transform = Matrix.CreateScale(0);
      }

      public void Enable(Vector3 pos, Vector2 velo, float angularVelo, float scale)
      {
        Reset();
        this.pos = pos;
        // Scales velocity to the target frame step against about 16.66 ms: at a 33.33 ms step velo
        // is doubled, keeping distance per second roughly the same.
        this.velo = velo *
          (float)MelradexGame.Instance.TargetElapsedTime.TotalMilliseconds / 16.66f;
        this.angularVelo = angularVelo;
        this.scaleStart = scale;
        timeRatio = 0;
      }

      private Matrix ComputeTransform
      {
        get
        {
          return
            Matrix.CreateScale(scale)
            * Matrix.CreateRotationX(rotation) * Matrix.CreateTranslation(pos);
        }
      }

      public void Update(bool isHotGas, float maxTime)
      {
        if (alive)
        {
          // Life advances by one step over maxTime; with a 1/60 s step and maxTime 2, the particle
          // dies after 120 updates.
          timeRatio += (float)MelradexGame.Instance.TargetElapsedTime.TotalSeconds / maxTime;
          if (isHotGas && timeRatio > 0.25f)
            velo += Vector2.UnitY * 0.0005f;
          scale = MathHelper.Lerp(1, 2, timeRatio) * scaleStart;
          // Scale grows from 1 to 2 times scaleStart, then collapses to 0 over the last tenth of
          // life: at timeRatio 0.95, shrinkRatio is 0.5 and scale is 1.95 × scaleStart × 0.5.
          float shrinkRatio = timeRatio < 0.9f ? 0 : (timeRatio-0.9f) / .1f;
          scale = MathHelper.Lerp(scale, 0, shrinkRatio);
          pos += CollObject.Convert3D(velo);
          rotation += angularVelo;
          Transform = ComputeTransform;
        }
      }

    }
    

    private static List<Particles> particlesSystems = new List<Particles>();

    public MeshInstance MeshInstance;

    private readonly float scale;
    /// <summary>
    /// Each Set releases one pass of UpdateCB over all systems; being auto-reset, Sets made while
    /// it is already signalled add no extra pass.
    /// </summary>
    public static AutoResetEvent ResetEvent = new AutoResetEvent(false);
    private readonly bool hotGas;
    private readonly float maxTime;
    private readonly Texture2D ColorTexture;
    Particle[] particles;
    int freeParticle;
    #endregion

    #region Methods

    public Particles(ModelMesh mesh, int maxInstances, Color color, float scale, bool hotGas, float maxTime)
    {
      MeshInstance = new MeshInstance(mesh, maxInstances);
      ColorTexture = new SolidTexture(color);
      this.scale = scale;
      this.hotGas = hotGas;
      this.maxTime = maxTime;
      particles = new Particle[maxInstances];
      freeParticle = 0;

      // Only the first system created starts the updater thread; later ones just join
      // particlesSystems.
      if (particlesSystems.Count == 0)
        LoadUpdater();
      for (int i = 0; i < particles.Length; i++)
        particles[i].Reset();
      particlesSystems.Add(this);

    }

    public void Draw(bool isColorPass, string techniqueName)
    {
      MeshInstance.StartFrame();
      for (int i = 0; i < particles.Length; i++)
        if (particles[i].alive)
          MeshInstance.AddCall(particles[i].Transform, false);

      MeshInstance.OverrideTexture = ColorTexture;
      
      MeshInstance.Draw(techniqueName, true,
          Vector3.Right, false, Vector3.Zero,
          //draw shadows on 0 level
          MelradexGame.Instance.Camera.View, MelradexGame.Instance.Camera.Proj
      );
    }

    public void Add(Vector3 pos, Vector2 velo, float scaleFactor)
    {
      // Jitters velocity by up to ±5% of its length on each axis, with a spin of ±0.1 per update
      // and a size of 0.5 to 1.5 times the system scale times scaleFactor.
      particles[freeParticle].Enable(pos, velo
        + (Vector2.UnitX * MathHelper.Lerp(-1, 1, Utils.RandomRatio)
        + Vector2.UnitY * MathHelper.Lerp(-1, 1, Utils.RandomRatio))
          * velo.Length() * 0.05f
        , MathHelper.Lerp(-0.1f, 0.1f, Utils.RandomRatio),
        scale * MathHelper.Lerp(.5f, 1.5f, Utils.RandomRatio) * scaleFactor);
      // Once every slot has been used, the oldest particle is overwritten even while still alive.
      freeParticle = (freeParticle + 1) % particles.Length;
    }

    #endregion

    #region Static Methods
    /// <summary>
    /// Loads the update thread
    /// </summary>
    private static void LoadUpdater()
    {
      Threading.ManagedThread thread=new Threading.ManagedThread(4);
      thread.AddTask(new Threading.ThreadTask(UpdateCB));
    }

    private static void UpdateCB()
    {
      // Indexing the array updates each Particle struct in place; copying it to a local first
      // would discard the changes.
      while (true)
      {
        //wait for signal
        ResetEvent.WaitOne();
        //signal received, update
        foreach (Particles p in particlesSystems)
          for (int i = 0; i < p.particles.Length; i++)
            p.particles[i].Update(p.hotGas, p.maxTime);
      }
    }
    #endregion
  }
}
