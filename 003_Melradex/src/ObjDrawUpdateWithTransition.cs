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
	public class ObjDrawUpdateWithTransition : ObjDrawUpdate
	{
		public ObjDrawUpdateWithTransition(float transitionTimeSeconds) { }
		public ObjDrawUpdateWithTransition(float transitionTimeSeconds, bool initialShownState, bool useAutoUpdate, bool useAutoDraw) { }
		public void ForceResetWithoutTransition(bool b) { throw new NotImplementedException(); }
		protected virtual void OnShown() { throw new NotImplementedException(); }
		public bool Shown { get; set; }
		public float Transition { get; set; }
	}
}
