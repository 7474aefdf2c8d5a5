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
	public class Drawing2D
	{
		public Texture2D BlankTex { get; set; }
		public GraphicsDevice Device { get; set; }
		public void DrawString(string text, Vector2 position, Color color) { throw new NotImplementedException(); }
		public void DrawString(string text, Vector2 position, Color color, Vector2 scale) { throw new NotImplementedException(); }
		public void DrawStringOutlined(StringBuilder text, SpriteFont font, Vector2 centerPosition, Color color, float scale, int outlineSize) { throw new NotImplementedException(); }
		public void DrawStringOutlined(string text, SpriteFont font, Vector2 centerPosition, Color color, float scale) { throw new NotImplementedException(); }
		public void DrawStringOutlined(string text, SpriteFont font, Vector2 centerPosition, Color color, float scale, int outlineSize) { throw new NotImplementedException(); }
		public void DrawStringOutlined(string text, SpriteFont font, Vector2 centerPosition, Color color, float scale, int outlineSize, SpriteEffects effects) { throw new NotImplementedException(); }
		public void DrawStringOutlinedNotCentered(string text, SpriteFont font, Vector2 position, Color color, float scale, int outlineSize) { throw new NotImplementedException(); }
		public SpriteFont Font { get; set; }
		public SpriteFont FontTitle { get; set; }
		public void PrepareFor3D() { throw new NotImplementedException(); }
		public SpriteBatch SpriteBatch { get; set; }
	}
}
