using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
	/// <summary>
	/// 2D sprite particles: each burst fires particles that move, turn,
	/// grow and fade over their lifetime. Room is made for howManyEffects bursts at once. A
	/// subclass sets the ranges below in InitializeConstants. As a game component it is updated and
	/// drawn by the game; with dontBeAComponent the owner calls Initialize, Update and Draw itself.
	/// </summary>
	public abstract class ParticleSystem2D : DrawableGameComponent
	{
		readonly SpriteBatch sb;
		readonly string textureFilename;
		readonly int howManyEffects;
		readonly Random random = new Random();
		Texture2D texture;
		Vector2 origin;
		Particle2D[] particles;
		Queue<Particle2D> freeParticles;

		protected BlendState blendState = BlendState.AlphaBlend;
		protected float minInitialSpeed, maxInitialSpeed;
		protected float minAcceleration, maxAcceleration;
		protected float minLifetime, maxLifetime;
		protected float minScale, maxScale;
		protected int minNumParticles, maxNumParticles;
		protected float minRotationSpeed, maxRotationSpeed;

		/// <summary>
		/// flag has no use the callers imply; it is kept for their calls.
		/// </summary>
		public ParticleSystem2D(Game game, SpriteBatch sb, string textureFilename, int howManyEffects, bool flag, bool dontBeAComponent)
			: base(game)
		{
			this.sb = sb;
			this.textureFilename = textureFilename;
			this.howManyEffects = howManyEffects;
			if (!dontBeAComponent)
				game.Components.Add(this);
		}

		protected abstract void InitializeConstants();

		public override void Initialize()
		{
			InitializeConstants();
			particles = new Particle2D[howManyEffects * maxNumParticles];
			freeParticles = new Queue<Particle2D>(particles.Length);
			for (int i = 0; i < particles.Length; i++)
			{
				particles[i] = new Particle2D();
				freeParticles.Enqueue(particles[i]);
			}
			base.Initialize();
		}

		protected override void LoadContent()
		{
			texture = Game.Content.Load<Texture2D>(textureFilename);
			origin = new Vector2(texture.Width / 2, texture.Height / 2);
			base.LoadContent();
		}

		float RandomBetween(float min, float max)
		{
			return MathHelper.Lerp(min, max, (float)random.NextDouble());
		}

		/// <summary>
		/// Sends p off from where in a random direction, with speeds, lifetime, scale and spin drawn
		/// from the ranges.
		/// </summary>
		protected virtual void InitializeParticle(Particle2D p, Vector2 where)
		{
			Vector2 direction = Utils.MoveInCircle((float)random.NextDouble());
			p.Position = where;
			p.Velocity = direction * RandomBetween(minInitialSpeed, maxInitialSpeed);
			p.Acceleration = direction * RandomBetween(minAcceleration, maxAcceleration);
			p.Lifetime = RandomBetween(minLifetime, maxLifetime);
			p.Scale = RandomBetween(minScale, maxScale);
			p.Rotation = RandomBetween(0, MathHelper.TwoPi);
			p.RotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
			p.TimeSinceStart = 0;
		}

		public override void Update(GameTime gameTime)
		{
			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			foreach (Particle2D p in particles)
			{
				if (!p.Active)
					continue;
				p.Update(dt);
				if (!p.Active)
					freeParticles.Enqueue(p);
			}
			base.Update(gameTime);
		}

		/// <summary>
		/// Alpha rises then falls over a particle's life (peak at mid-life); it grows from 75% of
		/// its scale.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			sb.Begin(SpriteSortMode.Deferred, blendState);
			foreach (Particle2D p in particles)
			{
				if (!p.Active)
					continue;
				float life = p.TimeSinceStart / p.Lifetime;
				float alpha = 4 * life * (1 - life);
				float scale = p.Scale * (0.75f + 0.25f * life);
				sb.Draw(texture, p.Position, null, Color.White * alpha, p.Rotation, origin, scale, SpriteEffects.None, 0f);
			}
			sb.End();
			base.Draw(gameTime);
		}
	}

	public class Particle2D
	{
		public Vector2 Position;
		public Vector2 Velocity;
		public Vector2 Acceleration;
		public float Lifetime;
		public float TimeSinceStart;
		public float Scale;
		public float Rotation;
		public float RotationSpeed;

		public bool Active { get { return TimeSinceStart < Lifetime; } }

		public void Update(float dt)
		{
			Velocity += Acceleration * dt;
			Position += Velocity * dt;
			Rotation += RotationSpeed * dt;
			TimeSinceStart += dt;
		}
	}
}
