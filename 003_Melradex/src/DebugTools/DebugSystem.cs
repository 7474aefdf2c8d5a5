using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex.DebugTools
{
	public class DebugSystem
	{
		public static DebugSystem Instance { get; set; }
		public TimeRuler TimeRuler { get; set; }
	}
	public class TimeRuler
	{
		public bool Visible { get; set; }
	}
}
