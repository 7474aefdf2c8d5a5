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
	public class OrientedBoundingBox
	{
		public static OrientedBoundingBox CreateFromBoundingBox(BoundingBox box) { throw new NotImplementedException(); }
	}
}
