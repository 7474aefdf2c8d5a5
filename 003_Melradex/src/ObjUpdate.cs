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
	public abstract class ObjUpdate
	{
		public ObjUpdate() { }
		public ObjUpdate(bool useAutoUpdate) { }
		public bool PauseWithGameplay { get; set; }
		public static bool Skip;
		public virtual void Update(GameTime gameTime) { throw new NotImplementedException(); }
	}
}
