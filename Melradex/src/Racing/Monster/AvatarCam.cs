/*
 * Renders a picture-in-picture of the player's avatar into an offscreen target and slides it in
 * from the left or right screen edge. Draw chooses the side and drives two transitions. It draws
 * the rendered texture at the interpolated position and, while gameplay updates, integrates the
 * GForces values. The Render override draws a background, then the clapping avatar tilted by
 * GForces, then a foreground overlay. GForceImpulseLateral starts a lateral sway that Draw then
 * fades.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melradex.Racing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Melradex.Racing.Monster
{
    public class AvatarCam : PreRenderTarget
    {
        public static AvatarCam Instance;
        ObjDrawUpdateWithTransition transitionLeft;
        ObjDrawUpdateWithTransition transitionRight;
        public Vector2 GForces;
        Texture2D background;
        Texture2D foreground;
        AvatarAnimation anim;

        /// <summary>
        /// True only while either panel is at least partly shown.
        /// </summary>
        public override bool RenderThisFrame
        {
            get
            {
                return transitionLeft.Transition > 0 || transitionRight.Transition > 0;
            }
        }

        private readonly Matrix view;
        private readonly Matrix proj;

        List<Matrix> finalBoneTransforms;

        public AvatarCam(int width, int height)
            : base(width, height)
        {
            Instance = this;
            transitionLeft = new ObjDrawUpdateWithTransition(0.1f, false, true, false);
            transitionRight = new ObjDrawUpdateWithTransition(0.1f, false, true, false);

            transitionLeft.PauseWithGameplay = false;
            transitionRight.PauseWithGameplay = false;

            background = MelradexGame.ContentManager.Load<Texture2D>("Textures/avatarCamBG");
            foreground = MelradexGame.ContentManager.Load<Texture2D>("Textures/avatarCamFG");

            anim = new AvatarAnimation(AvatarAnimationPreset.Clap);

            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(70), 1, 0.001f, 3);
            // The camera sits at (0, 0, -0.5) looking at the origin, with a square 70-degree view.
            view = Matrix.CreateLookAt(Vector3.Forward * 0.5f, Vector3.Zero, Vector3.Up);

            GForces = Vector2.Zero;

            // All 71 slots start as identity. Render copies at most the first 28 animated bones,
            // so the rest always stay identity.
            finalBoneTransforms = new List<Matrix>(71);
            for (int i = 0; i < 71; i++)
            {
                finalBoneTransforms.Add(Matrix.Identity);
            }
        }

        protected override void Render()
        {
            MelradexGame.Draw2D.Device.Clear(new Color(20, 98, 234));

            MelradexGame.Draw2D.SpriteBatch.Begin();
            MelradexGame.Draw2D.SpriteBatch.Draw(background, MelradexGame.Draw2D.Device.Viewport.Bounds, Color.White);
            MelradexGame.Draw2D.SpriteBatch.End();


            // Advances the animation by the fixed target frame time, not by measured time, once
            // per Render call.
            anim.Update(MelradexGame.Instance.TargetElapsedTime, true);

            //only copy up to a certain bone...
            for (int b = 0; b < anim.BoneTransforms.Count; b++)
            {
                if (b >= 28)
                    break;

                finalBoneTransforms[b] = anim.BoneTransforms[b];
            }

            if (AvatarCrowd.PlayerRenderSafe.State == AvatarRendererState.Ready)
            {
                //rotating avatar around the neck

                //find neck bone translation
                Vector3 neckBoneTransform = AvatarUtils.FindTransform(AvatarBone.Neck, AvatarCrowd.PlayerRenderSafe, anim).Translation;

                //lift anim center to head
                Matrix translateCenter = Matrix.CreateTranslation(neckBoneTransform.Y * Vector3.Down + 0.15f * Vector3.Down);

                // Both rotations pivot about (0, -0.5, 0). Pitch is GForces.X offset by -9
                // degrees, and roll is RotationLateral.
                Matrix rotatePitch = MyMath.MatrixRotationAxisCenter(0.5f * Vector3.Down, Vector3.Right, GForces.X - MathHelper.ToRadians(9));
                Matrix rotateRoll = MyMath.MatrixRotationAxisCenter(0.5f * Vector3.Down, Vector3.Forward, RotationLateral);

                // In row-vector order, the avatar is first lowered by the neck height plus 0.15,
                // then pitched, then rolled.
                AvatarCrowd.PlayerRenderSafe.World = translateCenter * rotatePitch * rotateRoll;
                
                AvatarCrowd.PlayerRenderSafe.View = view;
                AvatarCrowd.PlayerRenderSafe.Projection = proj;

                
                AvatarCrowd.PlayerRenderSafe.AmbientLightColor = Vector3.One;
                AvatarCrowd.PlayerRenderSafe.Draw(finalBoneTransforms, anim.Expression);
            }
            
            MelradexGame.Draw2D.SpriteBatch.Begin();
            MelradexGame.Draw2D.SpriteBatch.Draw(foreground, MelradexGame.Draw2D.Device.Viewport.Bounds, Color.White);
            MelradexGame.Draw2D.SpriteBatch.End();
        }

        public void Draw()
        {
            // The panel is hidden while the 3D menu is active, during the fade to black, when the
            // avatar renderer is unavailable, or once the level end is reached.
            bool show = !Melradex.Menus3D.Menu3DManager.Instance.Active && !RaceLogic.Instance.PlayingFadeToBlack && AvatarCrowd.PlayerRenderSafe.State != AvatarRendererState.Unavailable && !Logic.ReachedEndLevel;
            bool onTheLeft = Car.Instance.sens.Shown;

            if (show == false)
            {
                transitionLeft.Shown = false;
                transitionRight.Shown = false;
            }
            else
            {
                // The opposite panel is hidden first, and the requested side is shown only after
                // the other has reached Transition 0. A side switch therefore slides one panel out
                // completely before the other slides in.
                if (onTheLeft)
                {
                    transitionRight.Shown = false;
                    if (transitionRight.Transition == 0)
                        transitionLeft.Shown = true;
                }
                else
                {
                    transitionLeft.Shown = false;
                    if (transitionLeft.Transition == 0)
                        transitionRight.Shown = true;
                }

            }

            // A 300x300 panel whose resting position is 80 pixels in from its edge, with its top
            // at y 700.
            Rectangle destinationRectangle = new Rectangle(80, 700, 300, 300);

            if (transitionLeft.Transition > 0)
            {
                // SmoothStep moves X from -300 to 80 as Transition goes from 0 to 1.
                destinationRectangle.X = (int)MathHelper.SmoothStep(-destinationRectangle.Width, destinationRectangle.X, transitionLeft.Transition);
                MelradexGame.Draw2D.SpriteBatch.Draw(Instance.Texture, destinationRectangle, Color.White);
            }
            else if (transitionRight.Transition > 0)
            {
                Viewport viewport = MelradexGame.Draw2D.Device.Viewport;
                // Moves from the viewport width to width minus 380; at width 1280 that is from
                // 1280 to 900. Left is tested first, so at most one panel is drawn.
                destinationRectangle.X = (int)MathHelper.SmoothStep(viewport.Width, MelradexGame.Draw2D.Device.Viewport.Width - destinationRectangle.Width - destinationRectangle.X, transitionRight.Transition);
                MelradexGame.Draw2D.SpriteBatch.Draw(Instance.Texture, destinationRectangle, Color.White);
            }

            // GForces advance once per Draw call, and only while gameplay updates.
            if (MelradexGame.UpdateGameplay)
            {
                // Thrust or braking accumulates into GForces.X. Otherwise the value decays by 5
                // percent per call.
                if (Car.Instance.accelerationFromThrustAndBrakes != 0)
                {
                    // When accelerationFromThrustAndBrakes equals Car.MaxThrust, this adds 0.06
                    // rad per call. The clamp limits are about -0.259 and 0.589 rad, so starting
                    // from zero the upper limit is reached in 10 calls.
                    GForces.X += Car.Instance.accelerationFromThrustAndBrakes / Car.MaxThrust * 0.06f;
                    GForces.X = MathHelper.Clamp(GForces.X, -MathHelper.ToRadians(14.85f), MathHelper.ToRadians(33.75f));
                }
                else
                    GForces.X *= 0.95f;

                if (GForces.Y != 0)
                {
                    // The magnitude is reduced with a 4/60 step and the sign is restored, so the
                    // sway keeps its direction as it fades.
                    GForces.Y = Utils.ScalarDecreaseRangeLinear(Math.Abs(GForces.Y), 4 / 60f) * Math.Sign(GForces.Y);
                }
            }
        }


        public void GForceImpulseLateral()
        {
            // Ignored while a sway is still running. A new sway starts at magnitude 1 with a
            // random sign.
            if (GForces.Y == 0)
                GForces.Y = Utils.RandomBool ? 1f : -1f;
        }

        //from y lateral g force
        private float RotationLateral
        {
            get
            {
                // Roll is 31.5 degrees times sin(2π·y²·sign(y)). As |y| falls from 1 to 0, the
                // roll runs one full cycle: 0 at y=1, -31.5 at 0.866, 0 at 0.707, +31.5 at 0.5,
                // and 0 at 0. A negative y mirrors this.
                return MathHelper.ToRadians(31.5f) * (float)Math.Sin(Math.Pow(Math.Abs(GForces.Y), 2) * Math.Sign(GForces.Y) * (Math.PI * 2));
            }
        }
    }
}
