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
	public class InputV3
	{
		public InputV3(InputV3.EndFindPadCB endFindPadCB, InputV3.ButtonActionCB buttonActionCB) { }
		public static Vector2 DPad { get; set; }
		public bool isPressedV3(Buttons b) { throw new NotImplementedException(); }
		public bool justReleasedV3(Buttons b) { throw new NotImplementedException(); }
		public static Vector2 MergeSticks(Vector2 a, Vector2 b) { throw new NotImplementedException(); }
		public bool PadIndexFound { get; set; }
		public PlayerIndex PlayerIndex { get; set; }
		public bool SinglePadDisconnected { get; set; }
		public static Vector2 StickLeft { get; set; }
		public static Vector2 StickRight { get; set; }
		public static Vector2 Triggers { get; set; }
		public virtual void Update(GameTime gameTime) { throw new NotImplementedException(); }
		public delegate void EndFindPadCB(GameTime gameTime);
		public delegate void ButtonActionCB(GameTime gameTime, Buttons b, Utils.Input.PressOrRelease pressOrRelease);
	}
}
