using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex.Racing
{
	public class Tachometer
	{
		public static Tachometer Instance { get; set; }
		public static void LoadContent(Effect effect) { throw new NotImplementedException(); }
		public void Render(bool isColorPass, string techniqueName) { throw new NotImplementedException(); }
		public RenderTarget2D RenderNormalDepth { get; set; }
		public RenderTarget2D RenderScene { get; set; }
		public float Value { get; set; }
	}
}
