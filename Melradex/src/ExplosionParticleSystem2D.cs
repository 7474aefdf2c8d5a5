using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Melradex 
{
	public class ExplosionParticleSystem2D : ParticleSystem2D
	{
		public ExplosionParticleSystem2D(Game game, SpriteBatch sb, string texFileName, int howManyEffects, bool dontBeAComponent)
			: base(game, sb, texFileName, howManyEffects, false, dontBeAComponent)	//this passes it to it's parent ^
		{
		}

		protected override void InitializeConstants()
		{
			minInitialSpeed = 40;
			maxInitialSpeed = 500;

			// Acceleration is set per particle in InitializeParticle, so these stay zero.
			minAcceleration = 0f;
			maxAcceleration = 0f;

			minLifetime = 0.5f;
			maxLifetime = 1f;

			minScale = 0.3f;
			maxScale = 1f;

			minNumParticles = 20;
			maxNumParticles = 25;

			minRotationSpeed = -MathHelper.PiOver4;
			maxRotationSpeed = MathHelper.PiOver4;

			// Use additive blending.
			blendState = BlendState.Additive;

			DrawOrder = 200;	//this is about the highest draw priority that can be used before the id_text flickers. It ia perfect z priority
		}

		protected override void InitializeParticle(Particle2D p, 
			Vector2 where)
		{
			base.InitializeParticle(p, where);

			// The particles will spread out radially from the emitter.
			p.Acceleration = -p.Velocity / p.Lifetime;
		}
	}
}
