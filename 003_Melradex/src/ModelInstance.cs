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
	public class ModelInstance
	{
		public ModelInstance(Model model) { }
		protected void AddRotation(int boneIndex, Vector3 rotation) { throw new NotImplementedException(); }
		public int FindBoneIndex(string boneName) { throw new NotImplementedException(); }
		protected Model model;
		public void ResetModel(Model model) { throw new NotImplementedException(); }
		protected void SetRotationZ(int boneIndex, float angle) { throw new NotImplementedException(); }
		protected Matrix[] transforms;
	}
}
