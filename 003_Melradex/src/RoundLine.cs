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
	public class RoundLine
	{
		public RoundLine(Vector2 p0, Vector2 p1) { }
		public RoundLine(float x0, float y0, float x1, float y1) { }
		public Vector2 P0 { get; set; }
		public Vector2 P1 { get; set; }
	}
}
