using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
	/// <summary>
	/// A framed 2D box drawn with the shared SpriteBatch at a layer depth (between Begin and End).
	/// The frame is BorderSize pixels inside rect; insideRect is what it encloses. transitionRatio
	/// fades the box in (0 hidden, 1 shown).
	/// </summary>
	public class UIBox
	{
		const int BorderSize = 2;

		public static SpriteBatch sb;
		public static Texture2D blankTex;

		readonly Rectangle rect;
		protected Rectangle insideRect;
		protected float depth;
		protected float transitionRatio = 1;

		public UIBox(Rectangle rect, float depth)
		{
			this.rect = rect;
			this.depth = depth;
			insideRect = rect;
			insideRect.Inflate(-BorderSize, -BorderSize);
		}

		public static void Initialize(Drawing2D draw2D)
		{
			sb = draw2D.SpriteBatch;
			blankTex = draw2D.BlankTex;
		}

		public virtual void Draw()
		{
			Color c = Color.White * transitionRatio;
			DrawBar(new Rectangle(rect.X, rect.Y, rect.Width, BorderSize), c);
			DrawBar(new Rectangle(rect.X, rect.Bottom - BorderSize, rect.Width, BorderSize), c);
			DrawBar(new Rectangle(rect.X, insideRect.Y, BorderSize, insideRect.Height), c);
			DrawBar(new Rectangle(rect.Right - BorderSize, insideRect.Y, BorderSize, insideRect.Height), c);
		}

		protected void DrawBar(Rectangle r, Color c)
		{
			sb.Draw(blankTex, r, null, c, 0f, Vector2.Zero, SpriteEffects.None, depth);
		}
	}

	public class UIBoxRatio : UIBox
	{
		public UIBoxRatio(Rectangle rect, float depth) : base(rect, depth) { }
	}

	public class UIBoxRatio_DoubleSided : UIBox
	{
		public UIBoxRatio_DoubleSided(Rectangle rect, float depth) : base(rect, depth) { }
	}
}
