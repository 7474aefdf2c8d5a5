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
	public static class Trial
	{
		public static bool IsTrial { get; set; }
		public static bool IsTrialAndCanPurchase(PlayerIndex p) { throw new NotImplementedException(); }
		public static bool UserCanPurchase(PlayerIndex p) { throw new NotImplementedException(); }
	}
}
