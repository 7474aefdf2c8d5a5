/*
 * Draws a non-negative integer on screen with a sprite sheet of ten equal-width digit glyphs,
 * leaving an extra gap after every third digit from the right. LoadContent must run before Draw,
 * because it slices the sheet and creates the static digit list that Draw reuses on every call.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
  using Microsoft.Xna.Framework.Graphics;

  public class CustomDigits
  {
    static Texture2D TextureSheet;
    static Rectangle[] sourceRects;
    static List<int> values;

    /// <summary>
    /// Clears the list and fills it with the decimal digits, most significant first, by taking the
    /// units digit and inserting it at the front: 407 gives 7, then 0, then 4, so the list reads
    /// [4, 0, 7]. A negative value skips the loop and leaves the list empty.
    /// </summary>
    public static void DivideBigIntegerIntoListOfDigits(int value, List<int> list)
    {
      list.Clear();
      if(value == 0)
      {
        list.Add(0);
        return;
      }
      while (value > 0)
      {
        // For a positive value this equals value % 10.
        int unitDigit = value - (value / 10 * 10);
        list.Insert(0, unitDigit);
        value /= 10;
      }
    }

    public static void LoadContent(Texture2D textureSheet, Rectangle sourceRect)
    {
      if(sourceRect.Width % 10 != 0)
        throw new Exception("Digits texture must have same width for every digit : total width multiple of 10");

      TextureSheet = textureSheet;

      // Each glyph is a tenth of the source width, side by side: a 300-wide rectangle yields ten
      // 30-wide rectangles at X, X+30 and so on.
      sourceRects = new Rectangle[10];
      for (int i = 0; i < 10; i++)
        sourceRects[i] = new Rectangle(sourceRect.X + i * sourceRect.Width / 10, sourceRect.Y, sourceRect.Width / 10, sourceRect.Height);

      values = new List<int>();
    }

    public static void Draw(int value, Vector2 pos, Color color, float scale)
    {
      DivideBigIntegerIntoListOfDigits(value, values);
      int nbCommas = values.Count / 3;
      // nbCommas / 2 is integer division. Seven digits give nbCommas 2, so the width counts 7 + 1
      // = 8 glyphs.
      int totalWidth = (int)(sourceRects[0].Width * (values.Count + nbCommas / 2) * scale);
      Vector2 drawPos = pos;
      drawPos.X -= sourceRects[0].Width / 2 * scale;
      drawPos.Y -= sourceRects[0].Height / 2 * scale;
      drawPos.X += totalWidth / 2;
      // Draws from the least significant digit and steps left by 1.1 glyph widths each time.
      for (int i = 0; i < values.Count; i++)
      {
        int digitIndex = values.Count - 1 - i;
        // True for i = 2, 5 and so on, putting a half-glyph gap before each group of three digits.
        bool isToPlaceACommaAfter = i % 3 == 2;
        int digit = values[digitIndex];
        Rectangle src = sourceRects[digit];

        MelradexGame.Draw2D.SpriteBatch.Draw(TextureSheet, drawPos, src, color,
          0, Vector2.Zero, scale, SpriteEffects.None, 0);
        drawPos -= Vector2.UnitX * sourceRects[0].Width * scale * 1.1f;
        
        if(isToPlaceACommaAfter)
        {
          drawPos -= Vector2.UnitX * sourceRects[0].Width / 2 * scale;
        }
      }
    }
  }
}
