using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex
{
	public abstract class ParticleSystem2D : Microsoft.Xna.Framework.DrawableGameComponent
	{
		public ParticleSystem2D(Game game, SpriteBatch sb, string textureFilename, int howManyEffects, bool flag, bool dontBeAComponent) : base(game) { }
		protected BlendState blendState;
		protected abstract void InitializeConstants();
		protected virtual void InitializeParticle(Particle2D p, Vector2 where) { throw new NotImplementedException(); }
		protected float maxAcceleration;
		protected float maxInitialSpeed;
		protected float maxLifetime;
		protected int maxNumParticles;
		protected float maxRotationSpeed;
		protected float maxScale;
		protected float minAcceleration;
		protected float minInitialSpeed;
		protected float minLifetime;
		protected int minNumParticles;
		protected float minRotationSpeed;
		protected float minScale;
	}
	public class Particle2D
	{
		public Vector2 Acceleration;
		public float Lifetime;
		public Vector2 Velocity;
	}
}
