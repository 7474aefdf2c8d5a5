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
	public static class Storage
	{
		public static void CopyAsBytes<T>(T value, byte[] destination, int index, out int newIndex) { throw new NotImplementedException(); }
		public static bool Load(byte[][] buffers, string fileName) { throw new NotImplementedException(); }
		public static T ReadFromBytes<T>(byte[] source, int index, out int newIndex) { throw new NotImplementedException(); }
		public static void RemoveSave(string fileName) { throw new NotImplementedException(); }
		public static void Save(byte[][] buffers, string fileName) { throw new NotImplementedException(); }
	}
}
