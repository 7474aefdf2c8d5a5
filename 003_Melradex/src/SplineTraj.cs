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
	public class SplineTraj
	{
		public SplineTraj(List<Vector3> points) { }
		public Vector3 GetByRatio(float ratio) { throw new NotImplementedException(); }
		public float Length { get; set; }
		protected virtual float PartialLen(int index) { throw new NotImplementedException(); }
		public Vector3 Tangente(float ratio, float delta) { throw new NotImplementedException(); }
	}
}
