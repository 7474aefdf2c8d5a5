using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Melradex
{
	/// <summary>
	/// Saves are files in this user's data folder (LocalApplicationData, i.e. XDG_DATA_HOME or
	/// ~/.local/share on Linux) under Melradex/&lt;program name&gt;. A save file holds its buffers in
	/// order, each as an Int32 byte count and the bytes.
	/// </summary>
	public static class Storage
	{
		static string PathOf(string fileName)
		{
			string program = Assembly.GetEntryAssembly()?.GetName().Name ?? "Melradex";
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melradex", program);
			return Path.Combine(folder, fileName);
		}

		public static void Save(byte[][] buffers, string fileName)
		{
			string path = PathOf(fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var writer = new BinaryWriter(File.Create(path)))
			{
				foreach (byte[] buffer in buffers)
				{
					writer.Write(buffer.Length);
					writer.Write(buffer);
				}
			}
		}

		/// <summary>
		/// Reads the save into the caller's buffers, each filled from its start with what was saved
		/// for it (a buffer must be at least that long). False when there is no such save.
		/// </summary>
		public static bool Load(byte[][] buffers, string fileName)
		{
			string path = PathOf(fileName);
			if (!File.Exists(path))
				return false;
			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				foreach (byte[] buffer in buffers)
				{
					int length = reader.ReadInt32();
					reader.BaseStream.ReadExactly(buffer, 0, length);
				}
			}
			return true;
		}

		public static void RemoveSave(string fileName)
		{
			string path = PathOf(fileName);
			if (File.Exists(path))
				File.Delete(path);
		}

		/// <summary>
		/// Writes value's bytes (this machine's order, little-endian here) at index;
		/// newIndex is just past them.
		/// </summary>
		public static void CopyAsBytes<T>(T value, byte[] destination, int index, out int newIndex) where T : unmanaged
		{
			MemoryMarshal.Write(destination.AsSpan(index), in value);
			newIndex = index + Unsafe.SizeOf<T>();
		}

		public static T ReadFromBytes<T>(byte[] source, int index, out int newIndex) where T : unmanaged
		{
			newIndex = index + Unsafe.SizeOf<T>();
			return MemoryMarshal.Read<T>(source.AsSpan(index));
		}
	}
}
