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
	public static class SaveLoad
	{
		public static void Load() { throw new NotImplementedException(); }
		public static void Save() { throw new NotImplementedException(); }
	}
}
