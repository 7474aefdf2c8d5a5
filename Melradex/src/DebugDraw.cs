/*
 * Draws a wire sphere as three circles, one per axis plane, through one BasicEffect with vertex
 * colours and no lighting or texture. The instance is created on first access from Draw2D's
 * device, so Draw2D must exist by then. Each call takes view and projection from the game camera
 * as it is at that moment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
	/// <summary>
	/// Draws debug wire shapes at once, seen through the game's camera.
	/// </summary>
	public class DebugDraw
	{
		static DebugDraw instance;
		readonly BasicEffect effect;

		DebugDraw(GraphicsDevice device)
		{
			effect = new BasicEffect(device) { VertexColorEnabled = true, LightingEnabled = false, TextureEnabled = false };
		}

		public static DebugDraw Instance
		{
			get { return instance ?? (instance = new DebugDraw(MelradexGame.Draw2D.Device)); }
		}

		/// <summary>
		/// Three circles of the sphere, one in each axis plane, each made of segments lines.
		/// </summary>
		public void DrawWireSphereDetails(BoundingSphere sphere, Color color, int segments)
		{
			// Each segment stores its own two endpoints for a line list: 16 segments give 3 * 16 *
			// 2 = 96 vertices and 48 lines.
			var vertices = new VertexPositionColor[3 * segments * 2];
			int v = 0;
			for (int plane = 0; plane < 3; plane++)
			{
				for (int i = 0; i < segments; i++)
				{
					vertices[v++] = new VertexPositionColor(CirclePoint(sphere, plane, (float)i / segments), color);
					vertices[v++] = new VertexPositionColor(CirclePoint(sphere, plane, (float)(i + 1) / segments), color);
				}
			}

			// The vertices are already in world space, so World is identity.
			effect.World = Matrix.Identity;
			effect.View = MelradexGame.Instance.Camera.View;
			effect.Projection = MelradexGame.Instance.Camera.Proj;
			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				effect.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
			}
		}

		static Vector3 CirclePoint(BoundingSphere sphere, int plane, float ratio)
		{
			Vector2 c = Utils.MoveInCircle(ratio) * sphere.Radius;
			// Plane 0 lays the circle in XY, 1 in XZ and 2 in YZ, offset from the centre by
			// MoveInCircle's point times the radius.
			Vector3 offset = plane == 0 ? new Vector3(c.X, c.Y, 0) : (plane == 1 ? new Vector3(c.X, 0, c.Y) : new Vector3(0, c.X, c.Y));
			return sphere.Center + offset;
		}
	}
}
