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
	public class CurveRelationship
	{
		public CurveRelationship(RelationShipCB CB, float precision) { }
		public CurveRelationship(RelationShipCB CB, float precision, Rectangle drawLocation, Color drawColor, Color bgCol) { }
		public virtual float Evaluate(float x) { throw new NotImplementedException(); }
		public float MaximumIndex { get; set; }
	}
	public delegate float RelationShipCB(float x);
}
