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
	public class UIBox
	{
		public UIBox(Rectangle rect, float depth) { }
		public static Texture2D blankTex;
		protected float depth;
		public virtual void Draw() { throw new NotImplementedException(); }
		public static void Initialize(Drawing2D draw2D) { throw new NotImplementedException(); }
		protected Rectangle insideRect;
		public static SpriteBatch sb;
		protected float transitionRatio;
	}
	public class UIBoxRatio
	{
	}
	public class UIBoxRatio_DoubleSided
	{
	}
}
