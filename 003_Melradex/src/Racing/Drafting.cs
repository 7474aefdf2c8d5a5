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
	public static class Drafting
	{
		public static void DrawEffect() { throw new NotImplementedException(); }
		public static void LoadContent() { throw new NotImplementedException(); }
		public static void Reset() { throw new NotImplementedException(); }
		public static void Update() { throw new NotImplementedException(); }
	}
}
