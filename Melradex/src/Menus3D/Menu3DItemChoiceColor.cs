/*
 * Implements menu rows that change sideways: a color slider (a gradient bar with a cursor), a
 * wrapping list of named choices, an item showing a given texture, an item that runs an extra draw
 * callback, and an item whose texture is picked by index. The color slider has three parts that
 * work from one ratio: a CallbackColor holds it, a Menu3DItemColor paints the gradient from
 * ColorByRatio, and a Menu3DCursor is placed along the bar from it. CallbackColor.LoadContent must
 * run before any color is computed. Input handlers change the callback's value and then move the
 * cursor or the selection to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static Melradex.MelradexGame;

namespace Melradex.Menus3D
{
    class Menu3DCursor : Menu3DItem
    {
        /// <summary>
        /// Has to be assigned before the first PreRender, which stamps it once in black per outline
        /// offset and once in SelectedColor.
        /// </summary>
        public static Texture2D CursorTexture;
        /// <summary>
        /// Shared by every cursor. The first PreRender call renders it at that cursor's Width and
        /// Height, and all later calls and instances reuse it as it is.
        /// </summary>
        static RenderTarget2D CursorRendered = null;

        float PosOriginal;

        /// <summary>
        /// Takes the color bar's settings so that Ratio, which reads settings.WidthUsed, uses the
        /// bar's width for the cursor's travel. Call it before Ratio is set.
        /// </summary>
        public void Attach(Settings otherSettings)
        {
            this.settings = otherSettings;
            settings.OffsetBackward = 0.001f;

            PosOriginal = settings.PosLeftMax;
        }

        /// <summary>
        /// Write-only. Maps the value, after Utils.clampRatio, to a lateral shift of 2 × WidthUsed
        /// × (0.5 − ratio). With WidthUsed 0.8, ratio 0 gives 0.8, ratio 0.5 gives 0 and ratio 1
        /// gives −0.8, so the cursor sweeps evenly about the bar's centre.
        /// </summary>
        public float Ratio
        {
            set
            {
                settings.TranslationLateral = 2 * settings.WidthUsed * (0.5f - Utils.clampRatio(value));
            }
        }

        public Menu3DCursor() : base(-1, "A") { }

        public override Texture2D DrawnTexture
        {
            get { return CursorRendered; }
        }

        public override void PreRender()
        {
            if (CursorRendered != null)
                return;

            CursorRendered = Drawing3D_V2.NewRenderTarget(settings.Width, settings.Height);

            Draw2D.Device.SetRenderTarget(CursorRendered);
            Draw2D.Device.Clear(Color.Transparent);
            Draw2D.SpriteBatch.Begin();

            // Stamps the texture in black at the 24 offsets within two pixels of the centre, which
            // forms a dark outline under the colored copy. The condition is false only at (0,0).
            for (int i = -2; i <= 2; i++)
                for (int j = -2; j <= 2; j++)
                    if (i != j || i != 0)
                        Draw2D.SpriteBatch.Draw(CursorTexture, new Vector2(i + settings.Width / 2, j + settings.Height / 2), null, Color.Black, 0, new Vector2(CursorTexture.Width / 2, CursorTexture.Height / 2), 1, SpriteEffects.None, 0);

            Draw2D.SpriteBatch.Draw(CursorTexture,
                new Vector2(settings.Width / 2, settings.Height / 2),
                null, new Color(SelectedColor), 0, new Vector2(CursorTexture.Width / 2, CursorTexture.Height / 2), 1, SpriteEffects.None, 0);
            
            Draw2D.SpriteBatch.End();
        }
    }

    public class Menu3DItemChoiceColor : Menu3DItem
    {
        public delegate CallbackColor DynamicCallbackColor();
        
        public class CallbackColor
        {
            Color[] colorsForTexturePaint;
            static Color[] colorsBand;

            public Texture2D TextureColor, Texture;

            protected float ratio;

            public virtual Vector3 DiffuseColor
            {
                get { return Color.White.ToVector3(); }
            }

            public virtual Color ColorByRatio(float ratio)
            {
                return ColorByRatioStatic(ratio);
            }

            /// <summary>
            /// Splits the range into colorsBand.Length equal segments and blends the two ends of
            /// one segment with a smoothed fraction. With 11 colors and ratio 0.5, 5.5 gives pos 5
            /// and a fraction of 0.5, between entries 5 and 6. pos is capped at Length − 2 so that
            /// pos + 1 stays in range. Ratio 1 then gives pos 9 with fraction 2, and the result
            /// depends on how Utils.SmoothStep handles that.
            /// </summary>
            public static Color ColorByRatioStatic(float ratio)
            {
                int pos = Math.Min(colorsBand.Length - 2, (int)(ratio * colorsBand.Length));
                ratio -= (float)pos / colorsBand.Length;
                // Dividing by one segment width (1/Length) turns the offset into a 0–1 position
                // inside the segment.
                ratio /= (pos + 1) / ((float)colorsBand.Length) - ((float)pos / colorsBand.Length);

                return Color.Lerp(colorsBand[pos], colorsBand[pos + 1], Utils.SmoothStep(ratio));
            }

            public CallbackColor()
            {
                // Uses Draw2D.Device, so instances can be made only after the device exists.
                TextureColor = new Texture2D(Draw2D.Device, 2, 2, false, SurfaceFormat.Color);
                colorsForTexturePaint = new Color[TextureColor.Width * TextureColor.Height];
                ratio = 0;
            }

            /// <summary>
            /// The first two entries are equal, so every ratio below 1/11 gives the same MaxBlack
            /// gray.
            /// </summary>
            public static void LoadContent(float MaxBlack)
            {
                colorsBand = new Color[]
                {
                    new Color(new Vector3(MaxBlack, MaxBlack, MaxBlack)),
                    new Color(new Vector3(MaxBlack, MaxBlack, MaxBlack)),
                    new Color(new Vector3(1, 1, 1)),
                    new Color(new Vector3(1, 0, 0)),
                    new Color(new Vector3(1, .4f, 0)),
                    new Color(new Vector3(1, 1, 0)),
                    new Color(new Vector3(0, .627451f, 0)),
                    new Color(new Vector3(0, 1, 1)),
                    new Color(new Vector3(0, 0, 1)),
                    new Color(new Vector3(1, 0, 1)),
                    new Color(new Vector3(127f / 255, 051f / 255, 0))
                };
            }

            public Color ValueColor
            {
                set
                {
                    Value = FindColorRatio(value);
                }
            }

            /// <summary>
            /// Scans ratios from 0 in steps of 0.001 and returns the one whose palette color is
            /// nearest to value in RGB distance. On a tie the earliest ratio wins, because only a
            /// strictly smaller distance replaces the best. The result is accurate to one step.
            /// </summary>
            public static float FindColorRatio(Color value)
            {
                // bestDistance holds the best distance so far and bestRatio its ratio. A value
                // of -1 marks that none has been found yet.
                float ratio = 0, bestDistance = -1, bestRatio = -1;

                for (ratio = 0; ratio <= 1; ratio += 0.001f)
                {
                    float distance = Vector3.Distance(ColorByRatioStatic(ratio).ToVector3(), value.ToVector3());

                    if (bestDistance < 0 || distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestRatio = ratio;
                    }
                }

                return bestRatio;
            }

            /// <summary>
            /// The setter clamps through Utils.clampRatio and repaints TextureColor straight away,
            /// so a caller's += ends on the clamped value.
            /// </summary>
            public virtual float Value
            {
                get
                {
                    return ratio;
                }
                set
                {
                    ratio = Utils.clampRatio(value);

                    Update();
                }
            }

            /// <summary>
            /// Calls the virtual ColorByRatio, so an override's palette fills all four texels.
            /// </summary>
            void Update()
            {
                Color color = ColorByRatio(this.Value);

                for (int i = 0; i < colorsForTexturePaint.Length; i++)
                    colorsForTexturePaint[i] = color;

                TextureColor.SetData(colorsForTexturePaint);
            }
        }

        /// <summary>
        /// A color bar whose tint and whose gradient columns come from whatever CallbackColor the
        /// delegate returns at that moment.
        /// </summary>
        class Menu3DItemColor : Menu3DItem
        {
            public DynamicCallbackColor callback;

            protected override Vector3 DiffuseColor
            {
                get { return callback().DiffuseColor; }
            }

            public Menu3DItemColor(DynamicCallbackColor callback) : base(-1, "A")
            {
                this.callback = callback;
            }

            protected override void LoadSettings()
            {
                base.LoadSettings();
                settings.PosLeftMax = 0.2f;
                settings.RotateLeft = false;
            }

            public override void PreRender()
            {
                this.PreRenderBegin();

                // Draws one column per pixel. Column i samples i / (Width − 1), so the first
                // column gets ratio 0 and the last gets ratio 1.
                for (int i = 0; i < this.settings.Width; i++)
                {
                    float position = i / (float)(this.settings.Width - 1);
                    Color color = this.callback().ColorByRatio(position);
                    // Fades both ends: the left factor rises linearly over the first 5% of the
                    // width, and the right one follows a square root over the last 5%. With Width
                    // 200, column 5 is scaled by 0.5 and column 195 by about 0.71. Color * float
                    // also scales alpha.
                    color *= Utils.clampRatio(i / (this.settings.Width * 0.05f)) * (float)Math.Sqrt(Utils.clampRatio((this.settings.Width - i) / (this.settings.Width * 0.05f)));

                    Draw2D.SpriteBatch.Draw(Draw2D.BlankTex, new Rectangle(
                        i, Menu3DManager.Instance.BorderSize.X, 1, this.settings.Height - 2 * Menu3DManager.Instance.BorderSize.X),
                        color);
                }

                this.copyBorderTexture(false);
                Draw2D.SpriteBatch.End();
            }
        }

        Menu3DItemColor itemValue;
        Menu3DCursor cursor;

        public Menu3DItemChoiceColor(int callbackID, string name, float? valuePositionY, 
            DynamicCallbackColor callback)
            : base(callbackID, name)
        {
            cursor = new Menu3DCursor();
            itemValue = new Menu3DItemColor(callback);
            // The cursor takes the bar's settings so its travel matches the bar. An explicit
            // valuePositionY puts both parts on the same row.
            cursor.Attach(itemValue.settings);

            if (valuePositionY != null)
            {
                itemValue.PositionY = valuePositionY.Value;
                cursor.PositionY = valuePositionY.Value;
            }
        }

        public override void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass)
        {
            base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);
            
            // The bar and the cursor draw only in the second pass, scaled by this item's
            // Transition, with the cursor drawn after the bar.
            if (!isFirstPass)
            {
                itemValue.DrawPass(parentMenuTransition * Transition, scaleWidth, isFirstPass);
                cursor.DrawPass(parentMenuTransition * Transition, scaleWidth, isFirstPass);
            }
        }

        public override void HandleInput(Vector2 direction)
        {
            // Ignores tilts of 0.02 or less and moves only toward an end not yet reached. A full
            // tilt of 1 adds 0.01 per call. The Value setter clamps any overshoot before the
            // cursor copies the value.
            if (Math.Abs(direction.X) > 0.02f)
                if ((itemValue.callback().Value < 1 && direction.X > 0) ||
                    itemValue.callback().Value > 0 && direction.X < 0)
                {
                    itemValue.callback().Value += direction.X * .01f;
                    cursor.Ratio =  itemValue.callback().Value;
                }
        }

        public override void Enable()
        {
            base.Enable();
            cursor.Ratio = itemValue.callback().Value;
        }
    }

    public class Menu3DItemChoice : Menu3DItem
    {
        public class Callback
        {
            int data;

            public virtual int Value { get { return data; } set { data = value; } }

            public Callback()
            {
                this.data = 0;
            }
        }

        List<Menu3DItemLateral> choices;
        Callback callback;

        int selection;

        public Menu3DItemChoice(int callbackId, string name, List<string> choiceNames, Callback callback) : base(callbackId, name)
        {
            choices = new List<Menu3DItemLateral>();

            // Each choice's Index is its list position, because Count is read before the Add.
            foreach (string choiceName in choiceNames)
                choices.Add(new Menu3DItemLateral(choices.Count, choiceName));

            this.callback = callback;
        }

        public override void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass)
        {
            // Lays out a window of up to six choices that starts three before the selection.
            // xDrawn starts as the summed widths of from..to−1, which is the x of choice to. Each
            // step to the left subtracts one width, so choice from ends at 0. Example: with 10
            // choices and selection 5, from is 2 and to is 7.
            float xDrawn = 0;
            int from = Math.Max(0, selection - 3);
            int to = Math.Min(choices.Count - 1, from + 6 - 1);

            for (int i = from; i < to; i++)
                xDrawn += choices[i].Width;

            // The choice just past the window is parked right after its last member, and the one
            // before the window is parked one width left of 0.
            if (to < choices.Count - 1)
                choices[to + 1].posRight = xDrawn + choices[to].Width;

            for (int i = to; i >= from; i--)
            {
                choices[i].DrawPass(parentMenuTransition, xDrawn, PositionY, isFirstPass);

                if (i > from)
                    xDrawn -= choices[i - 1].Width;
            }

            if (from > 0)
                choices[from - 1].posRight = xDrawn - choices[from - 1].Width;
            
            base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);
        }

        public override void Enable()
        {
            base.Enable();
            selection = callback.Value;
        }

        public override void HandleInput(Vector2 direction)
        {
            base.HandleInput(direction);

            if (Menu3D.AllowSelectionChange(direction.X, choices[selection]))
            {
                // Adding Count before the modulo keeps the result non-negative. With 4 choices,
                // selection 0 and a push to the left, (0 + 4 − 1) % 4 gives 3.
                selection = (selection + choices.Count + Math.Sign(direction.X)) % choices.Count;
                callback.Value = selection;
            }
        }

        public override void Update(bool selected)
        {
            base.Update(selected);

            foreach (Menu3DItemLateral choice in choices)
                choice.Shown = choice.Index == selection;
        }
    }

    public class Menu3DItemWithCustomTexture : Menu3DItem
    {
        public Texture2D customTex;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        /// <param name="callbackId">The id associated with the delegate</param>
        /// <param name="customTex">The texture drawn for this item</param>
        public Menu3DItemWithCustomTexture(int callbackID, Texture2D customTex) : base(callbackID, " ")
        {
            this.customTex = customTex;
        }

        public override Texture2D DrawnTexture
        {
            get { return customTex; }
        }

        public override void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass)
        {
            // Draws nothing in the first pass, so the custom texture appears only in later passes.
            if (isFirstPass)
                return;

            base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);
        }
    }

    public class Menu3DItemWithAdditionalDrawCallback : Menu3DItem
    {
        public delegate void AdditionalDrawCallback(int callbackCode, float parentMenuTransition, float itemTransition, Vector3 selectedColor);

        AdditionalDrawCallback additionalDrawCallback;
        int additionalCallbackCode;

        public Menu3DItemWithAdditionalDrawCallback(int callbackID, string name, AdditionalDrawCallback additionalDrawCallback, int additionalCallbackCode) : base(callbackID, name)
        {
            this.additionalDrawCallback = additionalDrawCallback;
            this.additionalCallbackCode = additionalCallbackCode;
        }

        public override void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass)
        {
            // In the second pass the extra drawing runs before the item itself. It receives the
            // code, both transitions and SelectedColor.
            if (!isFirstPass)
                additionalDrawCallback(additionalCallbackCode, parentMenuTransition, this.Transition, this.SelectedColor);

            base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);
        }
    }

    public class Menu3DItemIndexedName : Menu3DItem
    {
        public delegate int CallbackIndex(int code);

        readonly CallbackIndex callbackIndex;
        readonly List<string> names;
        readonly Menu3DItem[] items;
        readonly int callbackCode;

        public Menu3DItemIndexedName(int callbackID, List<string> names, CallbackIndex callbackIndex, int callbackCode) : base(callbackID, " ")
        {
            this.callbackIndex = callbackIndex;
            this.names = names;
            this.callbackCode = callbackCode;
            items = new Menu3DItem[names.Count];
            
            for (int i = 0; i < names.Count; i++)
                items[i] = new Menu3DItem(callbackID, names[i]);            
        }

        /// <summary>
        /// Calls callbackIndex on every read. The result must lie in 0..names.Count−1, or the array
        /// access throws.
        /// </summary>
        public override Texture2D DrawnTexture
        {
            get { return items[callbackIndex(callbackCode)].DrawnTexture; }
        }
    }
}
