using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Melradex
{
	/// <summary>
	/// The shared 2D drawing kit (MelradexGame.Draw2D). The DrawString methods draw into the
	/// SpriteBatch the caller has begun.
	/// </summary>
	public class Drawing2D
	{
		public GraphicsDevice Device { get; }
		public SpriteBatch SpriteBatch { get; }
		/// <summary>
		/// One white pixel, stretched and tinted for plain rectangles.
		/// </summary>
		public Texture2D BlankTex { get; }
		public SpriteFont Font { get; }
		public SpriteFont FontTitle { get; }

		public Drawing2D(GraphicsDevice device, ContentManager content)
		{
			Device = device;
			SpriteBatch = new SpriteBatch(device);
			BlankTex = new Texture2D(device, 1, 1);
			BlankTex.SetData(new Color[] { Color.White });
			Font = content.Load<SpriteFont>("Fonts/font");
			FontTitle = content.Load<SpriteFont>("Fonts/fontTitle");
		}

		public void DrawString(string text, Vector2 position, Color color)
		{
			SpriteBatch.DrawString(Font, text, position, color);
		}

		public void DrawString(string text, Vector2 position, Color color, Vector2 scale)
		{
			SpriteBatch.DrawString(Font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		}

		public void DrawStringOutlined(string text, SpriteFont font, Vector2 centerPosition, Color color, float scale)
		{
			DrawStringOutlined(text, font, centerPosition, color, scale, 2);
		}

		public void DrawStringOutlined(string text, SpriteFont font, Vector2 centerPosition, Color color, float scale, int outlineSize)
		{
			DrawStringOutlined(text, font, centerPosition, color, scale, outlineSize, SpriteEffects.None);
		}

		public void DrawStringOutlined(string text, SpriteFont font, Vector2 centerPosition, Color color, float scale, int outlineSize, SpriteEffects effects)
		{
			DrawOutlined(text, null, font, centerPosition, font.MeasureString(text) / 2, color, scale, outlineSize, effects);
		}

		public void DrawStringOutlined(StringBuilder text, SpriteFont font, Vector2 centerPosition, Color color, float scale, int outlineSize)
		{
			DrawOutlined(null, text, font, centerPosition, font.MeasureString(text) / 2, color, scale, outlineSize, SpriteEffects.None);
		}

		/// <summary>
		/// position is the top-left corner of the text.
		/// </summary>
		public void DrawStringOutlinedNotCentered(string text, SpriteFont font, Vector2 position, Color color, float scale, int outlineSize)
		{
			DrawOutlined(text, null, font, position, Vector2.Zero, color, scale, outlineSize, SpriteEffects.None);
		}

		/// <summary>
		/// Black copies at every offset up to outlineSize pixels in each axis, then the text in
		/// color on top. The outline fades with color's alpha. One of text and builder is null.
		/// </summary>
		void DrawOutlined(string text, StringBuilder builder, SpriteFont font, Vector2 position, Vector2 origin, Color color, float scale, int outlineSize, SpriteEffects effects)
		{
			Color outline = Color.Black * (color.A / 255f);
			for (int x = -outlineSize; x <= outlineSize; x++)
				for (int y = -outlineSize; y <= outlineSize; y++)
					if (x != 0 || y != 0)
						DrawText(text, builder, font, position + new Vector2(x, y), origin, outline, scale, effects);

			DrawText(text, builder, font, position, origin, color, scale, effects);
		}

		void DrawText(string text, StringBuilder builder, SpriteFont font, Vector2 position, Vector2 origin, Color color, float scale, SpriteEffects effects)
		{
			if (text != null)
				SpriteBatch.DrawString(font, text, position, color, 0, origin, scale, effects, 0);
			else
				SpriteBatch.DrawString(font, builder, position, color, 0, origin, scale, effects, 0);
		}

		/// <summary>
		/// Restores the device states that SpriteBatch changes, for 3D drawing.
		/// </summary>
		public void PrepareFor3D()
		{
			Device.BlendState = BlendState.Opaque;
			Device.DepthStencilState = DepthStencilState.Default;
			Device.RasterizerState = RasterizerState.CullCounterClockwise;
			Device.SamplerStates[0] = SamplerState.LinearWrap;
		}
	}
}
