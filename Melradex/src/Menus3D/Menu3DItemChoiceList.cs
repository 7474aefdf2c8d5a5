/*
 * Implements a carousel row: three Choice items show the previous, current and next texture from a
 * Callback whose index wraps, over a stretched background item. Sideways input steps the index.
 * SelectionChanged then reassigns the three slots and starts them sliding in the direction of the
 * step, while Enable snaps them into place without animation. The background draws in the first
 * pass and the choices only in the second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Melradex.Menus3D
{
    public class Menu3DItemChoiceList : Menu3DItem
    {
        public delegate Callback DynamicCallback();        

        public class Callback
        {
            public readonly Texture2D[] Textures;
            int value;
            readonly int max;

            public int Value
            {
                get
                {
                    return value;
                }
                set
                {
                    // Wraps by one step either way: with 5 textures, −1 becomes 4 and 5 becomes 0.
                    // An empty texture array makes max 0, and the modulo then throws
                    // DivideByZeroException.
                    this.value = (value + max) % max;
                }
            }

            public int ValuePrev
            {
                get
                {
                    return (this.value - 1 + max) % max;
                }
            }

            public int ValueNext
            {
                get
                {
                    return (this.value + 1) % max;
                }
            }

            public Callback(Texture2D[] Textures)
            {
                this.Textures = Textures;
                max = Textures.Length;
            }
        }
        DynamicCallback callback;
        Choice[] choices;
        Menu3DItem background;

        public Menu3DItemChoiceList(int callbackID, string name, float? valuePositionY, bool colorSelected, float scaleX, DynamicCallback callback) 
            : base(callbackID, name)
        {
            this.callback = callback;

            choices = new Choice[3];
            for (int i = 0; i < choices.Length; i++)
            {
                // Textures are read from the callback once, here. The index is read again through
                // callback() on every use.
                choices[i] = new Choice(i, colorSelected, scaleX, callback().Textures);

                if (valuePositionY != null)
                    choices[i].PositionY = valuePositionY.Value;
            }

            background = new Menu3DItem(-1, "A");
            background.settings.RotateLeft = false;
            background.settings.PosLeftMax = 0.4f;
            background.settings.Scale *= new Vector3(3, 1, 2.1f);

            if (valuePositionY != null)
                background.PositionY = valuePositionY.Value;
        }

        public override void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass)
        {
            base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);

            foreach (Choice choice in choices)
                choice.DrawPass(parentMenuTransition * Transition, scaleWidth, isFirstPass);

            if (isFirstPass)
                background.DrawPass(parentMenuTransition * Transition, scaleWidth, isFirstPass);
        }

        public override void HandleInput(Vector2 direction)
        {
            // Steps only after the centre slot has nearly finished sliding (Transition above 0.99)
            // and the stick is past 0.5.
            if (choices[1].Transition > 0.99f)
                if (Math.Abs(direction.X) > 0.5f)
                {
                    callback().Value += Math.Sign(direction.X);
                    SelectionChanged(direction.X > 0);
                }
        }

        public override void Enable()
        {
            base.Enable();
            SelectionChanged(null);
        }

        void SelectionChanged(bool? changeDirection)
        {
            // Slot 2 takes the previous index, slot 1 the current one and slot 0 the next. A null
            // direction resets all three without a transition. A step records the direction,
            // resets the slots with a transition and shows them.
            choices[2].Value = callback().ValuePrev;
            choices[1].Value = callback().Value;
            choices[0].Value = callback().ValueNext;

            if (changeDirection == null)
            {
                choices[0].ForceResetWithoutTransition(true);
                choices[1].ForceResetWithoutTransition(true);
                choices[2].ForceResetWithoutTransition(true);
            }
            else
                foreach (Choice choice in choices)
                {
                    choice.TransitionSens = changeDirection.Value;
                    choice.ForceResetWithoutTransition(false);
                    choice.Shown = true;
                }
        }

        class Choice : Menu3DItem
        {
            int index;
            public int Value;
            float GapSize;
            float transLatOriginal;
            public bool TransitionSens;
            readonly bool colorSelected;
            readonly float scaleX;
            Texture2D[] Textures;

            public Choice(int index, bool colorSelected, float scaleX, Texture2D[] textures) : base(-1, "A")
            {
                this.index = index;

                this.colorSelected = colorSelected;
                this.scaleX = scaleX;

                this.Textures = textures;

                this.GapSize = 0.4f * scaleX;
                // Called after index, scaleX and GapSize are set, because it reads all three.
                this.LoadSettings();
            }

            public override Texture2D DrawnTexture
            {
                get { return this.Textures[Value]; }
            }

            protected override void LoadSettings()
            {
                base.LoadSettings();

                settings.Scale.Z /= ((float)settings.Height / (float)settings.Width);
                settings.Scale.Z /= ((float)Racing.CarNumber.Size.X / (float)Racing.CarNumber.Size.Y);
                settings.Scale.X *= this.scaleX;

                settings.Scale *= 0.4f;
                settings.PosLeftMax = 0;
                settings.OffsetBackward = 0.1f;
                // GapSize is 0.4 × scaleX, so this shift is −0.4 × (1 − scaleX). The next line
                // puts slot 0 at −GapSize, slot 1 at 0 and slot 2 at +GapSize. With scaleX 0.5,
                // GapSize is 0.2, this shift is −0.2, and slot 0 moves a further −0.2.
                settings.TranslationLateral -= (1 - scaleX) * GapSize / scaleX;
                settings.TranslationLateral -= (1 - index) * GapSize;
                this.transLatOriginal = settings.TranslationLateral;
                settings.ScaleSelected = 0;

                settings.RotateLeft = false;
                Value = 0;
            }

            public override void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass)
            {
                // As Transition goes from 0 to 1, the slot slides back to rest from one GapSize
                // away, on the side set by TransitionSens. With GapSize 0.2, Transition 0.25 and
                // TransitionSens true, the offset is −0.15.
                settings.TranslationLateral = transLatOriginal + (1 - this.Transition) * GapSize * (TransitionSens ? -1 : 1);

                // Only the slot entering at the edge fades in: slot 0 when TransitionSens is true,
                // slot 2 otherwise.
                if ((index == (TransitionSens == true ? 0 : 2)))
                    settings.Alpha = Transition;

                if (!isFirstPass)
                    base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);
            }

            /// <summary>
            /// Without colorSelected all slots are white. Otherwise the centre slot uses the base
            /// tint, and the side slots start at SelectedColor and blend to white as Transition
            /// reaches 1.
            /// </summary>
            protected override Vector3 DiffuseColor
            {
                get
                {
                    if (!this.colorSelected)
                        return Vector3.One;

                    if (index == 1)
                        return base.DiffuseColor;

                    return Vector3.Lerp(Vector3.One, SelectedColor, 1 - this.Transition);
                }
            }
        }
    }
}
