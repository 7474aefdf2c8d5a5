/*
 * Shows a numeric readout during gameplay as a 3D menu item whose face texture is repainted only
 * when its text changes. A Callback holds the number, picks the static or changing label, caps the
 * number at a maximum and clears its upToDate flag whenever the label mode or number differs. The
 * nested DynamicRender asks to be rendered only while that flag is false and the fade is above
 * zero, then sets the flag back after painting. Each indicator registers in a static list, and
 * DrawAllPass draws every background plate first and then every text face.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Menus3D
{
    public class GameplayIndicator : Menu3DItem
    {
        /// <summary>
        /// Every indicator built is added here by the constructor and nothing here removes it, so
        /// DrawAllPass visits each one.
        /// </summary>
        private static List<GameplayIndicator> Instances = new List<GameplayIndicator>();
        public class Callback
        {
            /// <summary>
            /// Reused for every Update, so the text is rebuilt without allocating a new string each
            /// frame.
            /// </summary>
            private readonly StringBuilder stringBuilder;
            public StringBuilder StringValue { get { return stringBuilder; } }
            private int value;
            private readonly int maxValue;
            public bool Changing;
            /// <summary>
            /// False while StringValue differs from what DynamicRender last painted; only
            /// DynamicRender.Render sets it back to true.
            /// </summary>
            public bool upToDate;
            private ObjDrawUpdateWithTransition shownTransition;
            public float ShownTransition { get { return shownTransition.Transition; } }
            private readonly string StringStatic, StringChanging;
            /// <summary>
            /// Nine spaces are put before both labels, so the painted text starts after that blank
            /// run.
            /// </summary>
            private readonly string StringPrePad = "         ";
            /// <summary>
            /// Longest text the indicator can show: the longer label plus maxValue padded to at
            /// least three digits (maxValue 5 gives "005", 1234 stays "1234"); the indicator passes
            /// it to the base constructor so the plate width is measured from it.
            /// </summary>
            public string MaxLengthString { get { return (StringStatic.Length > StringChanging.Length ? StringStatic : StringChanging) + maxValue.ToString("000"); } }

            /// <summary>
            /// Picks valueChanging or valueStatic by the changing flag, caps it and rebuilds the
            /// text; upToDate only drops from true to false when the mode or number differs, so
            /// repeated identical calls keep the cached texture.
            /// </summary>
            public void Update(bool shown, bool changing, int valueChanging, int valueStatic)
            {
                // Only an upper cap: a negative value passes through unchanged.
                int newVal = System.Math.Min(maxValue, changing ? valueChanging : valueStatic);
                if (upToDate) { if (changing != Changing || newVal != value) { upToDate = false; } }
                shownTransition.Shown = shown;
                // Keeps fading while gameplay is paused.
                shownTransition.PauseWithGameplay = false;
                Changing = changing;
                value = newVal;
                // Setting Length to 0 empties the builder but keeps its capacity.
                stringBuilder.Length = 0;
                stringBuilder.Append(changing ? StringChanging : StringStatic);
                // Appends plain digits with no padding, so value 7 adds "7" even though
                // MaxLengthString assumes three digits.
                stringBuilder.Append(value);
            }

            public Callback(string stringStatic, string stringChanging, int maxValue)
            {
                StringStatic = StringPrePad + stringStatic;
                StringChanging = StringPrePad + stringChanging;
                shownTransition = new ObjDrawUpdateWithTransition(0.2f, false, true, false);
                Changing = false;
                stringBuilder = new StringBuilder(10);
                // Starting at -1 with upToDate false means the first Update always leads to a
                // repaint.
                value = -1;
                this.maxValue = maxValue;
                upToDate = false;
            }
        }
        DynamicRender render;
        Callback callback;
        private class DynamicRender : PreRenderTarget
        {
            GameplayIndicator indicator;
            public DynamicRender(int width, int height, GameplayIndicator indicator) : base(width, height)
            {
                this.indicator = indicator;
                // Sets the base flag; the overriding getter below still ANDs it with visibility
                // and staleness.
                RenderThisFrame = true;
            }

            /// <summary>
            /// True only while the base flag is set, the indicator is at least partly faded in and
            /// its text has not yet been painted.
            /// </summary>
            public override bool RenderThisFrame { get { return base.RenderThisFrame && indicator.callback.ShownTransition > 0f && !indicator.callback.upToDate; } }

            protected override void Render()
            {
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                // The text is placed at half its measured size, raised by 3 pixels.
                MelradexGame.Draw2D.DrawStringOutlined(indicator.callback.StringValue, MelradexGame.Draw2D.Font, Vector2.UnitY * -3f +
                    MelradexGame.Draw2D.Font.MeasureString(indicator.callback.StringValue) / 2f, Color.White, 1f, 3);
                MelradexGame.Draw2D.SpriteBatch.End();
                // Marks the text as painted, so RenderThisFrame stays false until Update changes
                // mode or number.
                indicator.callback.upToDate = true;
            }
        }

        /// <summary>
        /// The base gets callback id -1 and the widest possible text, so its LoadSettings sizes
        /// WidthUsed for it; the render target is made afterwards because it needs settings.Width
        /// and Height.
        /// </summary>
        public GameplayIndicator(float positionY, Callback callback) : base (-1, callback.MaxLengthString)
        {
            this.callback = callback;
            PositionY = positionY;
            render = new DynamicRender(settings.Width, settings.Height, this);

            Instances.Add(this);
        }
        /// <summary>
        /// The face comes from the dynamic render target rather than the base class texture.
        /// </summary>
        public override Texture2D DrawnTexture { get { return render.Texture; } }

        /// <summary>
        /// Passing Changing to Update makes the item count as selected while the value changes, so
        /// its Transition rises and the face tints toward gold and moves toward the camera; the
        /// first loop also draws the plates, the second all faces over them.
        /// </summary>
        public static void DrawAllPass()
        {
            foreach (GameplayIndicator instance in Instances)
            {
                instance.Update(instance.callback.Changing);
                instance.DrawPass(instance.callback.ShownTransition, instance.settings.WidthUsed, true);
            }
            foreach (GameplayIndicator instance in Instances)
            {
                instance.DrawPass(instance.callback.ShownTransition, instance.settings.WidthUsed, false);
            }
        }

        protected override void LoadSettings()
        {
            base.LoadSettings();
            // Replaces the Vector3.One scale set by the base LoadSettings.
            settings.Scale = Vector3.One * 0.75f;
        }
    }
}
