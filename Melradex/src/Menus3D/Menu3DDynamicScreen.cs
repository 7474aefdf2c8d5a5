/*
 * Shows a table of strings as a 3D menu item. Callers fill Data, which is stored column-major, and
 * set UpToDate to false. On a frame where that flag is clear, the nested Renderer draws every cell
 * into an off-screen texture and sets the flag again. DrawnTexture exposes that texture to the
 * base item's drawing. Column 1 holds car IDs drawn as icons, and the other columns are drawn as
 * outlined text.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Melradex.Racing;

namespace Melradex.Menus3D
{

public class Menu3DDynamicScreen : Menu3DItem
{
	public readonly int columns;
	public readonly int maxLines;
	public int[] ColumnsWidth;
	public bool[] AlignLeft;
	/// <summary>
	/// Indexed column first, then row, as Data[c][row]. Columns may have different lengths.
	/// </summary>
	public List<List<string>> Data;
	Renderer render;
	
	public bool UpToDate { get { return render.UpToDate; } set { render.UpToDate = value; } }
	
	/// <summary>
	/// Render compares this with each row index, so every text cell in that row gets the title
	/// color; -1 matches no row.
	/// </summary>
	public int Selection = -1; // -1 accepts an -1 selection index
	
	public Menu3DDynamicScreen (int columns, int maxLines, int width, int height) : base (-1, "A")
	{
		this.columns = columns;
		this.maxLines = maxLines;
		
		render = new Renderer (width, height, this);
		
		ColumnsWidth = new int [columns];
		AlignLeft = new bool [columns];
		
		Data = new List<List<string>> (columns);
		for (int c = 0 ; c < columns ; ++c)
			Data.Add (new List<string> ());
		
		//
		// set scaling
		//
		
		settings.Scale.Z = maxLines * MelradexGame.Draw2D.Font.LineSpacing * 2.0f / 3.0f / settings.Height;
		settings.Scale.X = settings.Scale.Z / 10 * width / height;
		
		settings.Scale *= 0.8f;
	}

	protected override void LoadSettings ()
	{
		base.LoadSettings ();
		
		settings.RotateLeft = false;
		
		settings.Scale = Vector3.One;
		
		settings.PosLeftMax = 0.2f;
	}
	
	public override void PreRender ()
	{
	}

	public override Texture2D DrawnTexture { get { return render.Texture; } }
	
	public override void DrawPass (float parentMenuTransition, float scaleWidth, bool isFirstPass)
	{
		// The table is only drawn on the non-first pass.
		if (!isFirstPass)
			base.DrawPass (parentMenuTransition, scaleWidth, isFirstPass);
	}
	class Renderer : PreRenderTarget
	{
		Menu3DDynamicScreen screen;
		/// <summary>
		/// Starts true, so nothing is rendered until a caller clears UpToDate.
		/// </summary>
		bool upToDate;
		
		public bool UpToDate { get { return upToDate; } set { upToDate = value; } }

		public override bool RenderThisFrame { get { return !upToDate; } }

		public Renderer (int width, int height, Menu3DDynamicScreen screen) : base(width, height)
		{
			upToDate = true;
			
			this.screen = screen;
		}
		
		protected override void Render ()
		{
            // Clears to transparent so only the border and cells show on the texture.
            MelradexGame.Draw2D.Device.Clear(Color.Transparent);
            MelradexGame.Draw2D.SpriteBatch.Begin ();

			// copy border texture
			screen.copyBorderTexture (true);
			
			// Columns are walked outermost, and each column uses its own row count, so shorter
			// columns just leave blanks below.
			for (int c = 0 ; c < screen.columns ; ++c)
				for (int row = 0 ; row < screen.Data [c].Count ; ++row)
			{
				//
				// Draw Text
				//
				
				// compute row rectangle
				int lineHeight = (int) (MelradexGame.Draw2D.Font.LineSpacing * 2.0f / 3.0f);
				
				// from left
				Vector2 pos = Vector2.UnitX * 60 + Vector2.UnitY * lineHeight;
				// The X offset is 60 plus the widths of all earlier columns: with widths {100, 40,
				// 200}, column 2 starts at 60+100+40 = 200.
				for (int prev = c - 1 ; prev >= 0 ; --prev)
					pos.X += screen.ColumnsWidth [prev];
				
				// and top
				pos.Y = (row + 0.5f) * lineHeight;

				// create row
				Rectangle rect = new Rectangle ((int)pos.X, (int)pos.Y, screen.ColumnsWidth [c], lineHeight);
				// Text is drawn centred on this point. For left-aligned columns the centre moves
				// right by half the text width minus half the column width, so the text starts at
				// the column's left edge.
				Vector2 rectCenter = Utils.PointToVec2 (rect.Center);
				
				string str = screen.Data [c][row];
				
				// check if c is row icon
				if (c == 1)
				{
					// parse int
					try
					{
						// A string that is not an integer throws; the exception is logged and the
						// cell is skipped.
						int carID = int.Parse (str);
						// -1 corresponds to no column
						if (carID >= 0)
						{
							// Draws black copies at the eight one-pixel offsets around the centre
							// (only i = j = 0 is excluded) as an outline. This is skipped for
							// Car.PlayerCarIDs.X. The white icon then goes on top at half scale.
							for (int i = -1 ; i <= 1 ; ++i)
								for (int j = -1 ; j <= 1 ; ++j)
									if (i != j || i != 0)
										if (carID != Car.PlayerCarIDs.X )
											MelradexGame.Draw2D.SpriteBatch.Draw ( CarIcons.Instance.Texture (carID), rectCenter + new Vector2 (i, j), CarIcons.Instance.SourceRectangle (carID), Color.Black, 0, CarIcons.Origin, 0.5f, SpriteEffects.None, 0);
							
							MelradexGame.Draw2D.SpriteBatch.Draw ( CarIcons.Instance.Texture (carID), rectCenter, CarIcons.Instance.SourceRectangle (carID), Color.White, 0, CarIcons.Origin, 0.5f, SpriteEffects.None, 0);
						}
					}
					catch (Exception e)
					{
						Utils.DebugOut (e);
						Utils.BreakDebugger ();
					}
				}
				else
				{
					// align left
					if (screen.AlignLeft [c])
						rectCenter.X += (MelradexGame.Draw2D.Font.MeasureString (str).X / 2) - (rect.Width / 2);
					
					// draw string centered in row
					MelradexGame.Draw2D.DrawStringOutlined (
						str,
						MelradexGame.Draw2D.Font,
						rectCenter,
						row == screen.Selection ? Menu3DItemTitle.Color : Color.White,
						1.0f,
						2
					);
				}
			}
			
			// Marking the texture current stops further renders until a caller clears UpToDate
			// again.
			MelradexGame.Draw2D.SpriteBatch.End();

			// done - import rendered texture
			upToDate = true;
		}
	}
}

}
