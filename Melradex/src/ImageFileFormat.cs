/*
 * Lists the Bmp, Jpg and Png image formats with fixed integer values.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Melradex
{
	public enum ImageFileFormat
	{
		Bmp = 0,
		Jpg = 1,
		Png = 2
	}
}
