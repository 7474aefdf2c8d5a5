using Microsoft.Xna.Framework.Graphics;

namespace MelradexDataTypes
{
	/// <summary>
	/// One frame of an Animation2D.
	/// </summary>
	public class Layer
	{
		public Texture2D Tex;
	}
}
