/*
 * Pre-renders an animated crowd of avatars into a looping strip of render targets, then shows
 * those frames as a texture on crowd geometry placed around the track. LoadContent sizes the
 * frames and creates a few random avatar renderers. Initialize is called until all renderers are
 * ready and then bakes every animation frame. SetPositions builds the static crowd vertex buffer,
 * and Draw advances the frame counter and textures that buffer with the current frame. A separate
 * path loads signed-in players' own avatars asynchronously and counts outstanding requests down to
 * zero.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;


namespace Melradex.Racing
{
    public class AvatarCrowd
    {
        public static float ReadyRatio;

        public static bool DeferredRender = false;
        static int frameNumber = 0;
        public static readonly int AvatarGroupsPerRowCount = 8;
        public static readonly int FrameSkipFactor = 3;
        static readonly Color BGcolor = Color.Transparent;

        static RenderTarget2D[] frame;
        static Point RowSize;
        static int AvatarPerRowCount;
        static Matrix View;
        static Matrix Proj;
        static public AvatarRenderer[] aRenders;
        static public AvatarAnimation aAnim;
        static public AvatarAnimation AnimClap;
        static VertexBuffer vertexBuffer;
        /// <summary>
        /// Picks the baked frame to show: frameNumber is divided by FrameSkipFactor, doubled while
        /// a race is running, and wrapped by the frame count. With frameNumber 30 during a race
        /// that is 30 / 3 * 2 = 20, modulo frame.Length.
        /// </summary>
        public static RenderTarget2D CurrentFrame { get { return frame[frameNumber / FrameSkipFactor * (RacingGame.IsThereActuallyRacing ? 2 : 1) % frame.Length]; } }

        static BasicEffect effect;
        static bool ready = false;

        static double readyTime;

        /// <summary>
        /// Latches true once Initialize has stamped readyTime and game time has moved past that
        /// moment; readyTime stays -1 until then.
        /// </summary>
        public static bool Ready { get {
            if (!ready)
            {
                ready = readyTime > 0
                    && (MelradexGame.gameTime.TotalGameTime.TotalSeconds - readyTime > 0);
            }
            return ready;
        } }

        public static float RowRatio { get { return (float)RowSize.X / RowSize.Y; } }
        static AvatarRenderer RandomRender;

        public static void DebugSetRandom()
        {
            playerRenders[(int)MelradexGame.Input.PlayerIndex] = new AvatarRenderer(AvatarDescription.CreateRandom());
        }


        public static AvatarRenderer PlayerRender
        {
            get { return playerRenders[(int)MelradexGame.Input.PlayerIndex]; }
        }
        /// <summary>
        /// Falls back to the random avatar built in LoadPlayerAvatars when the local player's
        /// avatar failed to load or has not arrived yet.
        /// </summary>
        public static AvatarRenderer PlayerRenderSafe
        {
            get
            {
                if (PlayerRender != null) return PlayerRender;
                return RandomRender;
            }
        }

        /// <summary>
        /// Sets the waiting count before any request starts, so zero signed-in gamers make
        /// PlayerAvatarsReady true at once. Each request passes its player index as state so the
        /// callback knows which slot to fill.
        /// </summary>
        public static void LoadPlayerAvatars()
        {
            playerRendersWaiting = Gamer.SignedInGamers.Count;
            int index;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                index = (int)gamer.PlayerIndex;
                asyncResults[index] = AvatarDescription.BeginGetFromGamer(gamer,
                    new AsyncCallback(BuildPlayerAvatar), index
                    );
            }
            RandomRender = new AvatarRenderer(AvatarDescription.CreateRandom(), false);
        }

        /// <summary>
        /// Completion callback for one avatar request. The counter is decremented atomically even
        /// after a failure, so PlayerAvatarsReady can become true while that player's slot is still
        /// null.
        /// </summary>
        static void BuildPlayerAvatar(object asyncResult)
        {
            int index = (int)((IAsyncResult)asyncResult).AsyncState;
            try
            {
                playerRenders[index] = new AvatarRenderer(AvatarDescription.EndGetFromGamer((IAsyncResult)asyncResult), false);
            }
            catch (Exception e)
            {
                Utils.DebugOut(e);
            }
            Interlocked.Decrement(ref playerRendersWaiting);
        }
        static AvatarRenderer[] playerRenders = new AvatarRenderer[4];
        static IAsyncResult[] asyncResults = new IAsyncResult[4];
        static int playerRendersWaiting = 0;
        public static bool PlayerAvatarsReady { get { return playerRendersWaiting == 0; } }

        /// <summary>
        /// For the monster truck build this only marks the crowd ready and creates nothing, so the
        /// other members must not be used there. Otherwise the row height is width * 100 / 2560;
        /// for example, 1280 wide gives 50 tall.
        /// </summary>
        public static void LoadContent(int width,int avatarPerRowCount)
        {
            if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
            {
                ready = true;
                return;
            }
            RowSize = new Point(width, width * 100 / 2560);
            AvatarPerRowCount = avatarPerRowCount;

            effect = Drawing3D_V2.NewDefaultEffect;
            effect.AmbientLightColor = Vector3.Zero;
            effect.DiffuseColor = Vector3.One;
            effect.LightingEnabled = false;
            effect.World = Matrix.Identity;
            effect.TextureEnabled = true;

            
            

            aAnim = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
            AnimClap = new AvatarAnimation(AvatarAnimationPreset.Clap);

                

            PresentationParameters pp = MelradexGame.Draw2D.Device.PresentationParameters;
            // One frame per FrameSkipFactor display frames at 60 per second: a 4-second animation
            // gives 4 * 60 / 3 = 80 render targets.
            int frameCount = (int)(aAnim.Length.TotalSeconds * 60d / (FrameSkipFactor));
            frame = new RenderTarget2D[frameCount];
            for (int i = 0; i < frameCount; i++)
            {
                frame[i] = new RenderTarget2D(
                MelradexGame.Draw2D.Device,
                (int)(RowSize.X * GameSpecifics.Data.GradinLengthFactor),
                RowSize.Y,
                false, pp.BackBufferFormat, pp.DepthStencilFormat,
                pp.MultiSampleCount, pp.RenderTargetUsage);
            }

            View = Matrix.CreateLookAt(Vector3.Forward * 1.03f, Vector3.Zero, Vector3.Up);
            Proj = Matrix.CreateOrthographic((int)(52 * GameSpecifics.Data.GradinLengthFactor), 52f * RowSize.Y / RowSize.X , .1f, 2);
 

            // One renderer per avatar group plus one, which avatars reuse by index modulo the
            // length. For example, 64 avatars per row and 8 groups give 9 renderers.
            aRenders = new AvatarRenderer[AvatarPerRowCount / AvatarGroupsPerRowCount +1];
            for (int iR = 0; iR < aRenders.Length; iR++)
            {
                aRenders[iR] = new AvatarRenderer(AvatarDescription.CreateRandom());
            }


            // Marks baking as pending and resets progress for a new round of Initialize calls.
            DeferredRender = true;
            ReadyRatio = 0f;
            ready = false;
            readyTime = -1;

        }

        /// <summary>
        /// Reports loading progress and bakes the frames only when every renderer is ready; until
        /// then it returns early and can be called again. Progress starts at one share and adds a
        /// share per ready renderer, so 9 renderers with 3 ready give 4/9 before clamping.
        /// </summary>
        public static void Initialize()
        {
            float avatarGenerationRatio = 0f;
            avatarGenerationRatio += 1f / aRenders.Length; 
            bool allAvatarGenerationReady = true;
            for (int iR = 0; iR < aRenders.Length; iR++)
            {
                if (aRenders[iR].State != AvatarRendererState.Ready)
                {
                    allAvatarGenerationReady = false;
                }
                else
                {
                    avatarGenerationRatio += 1 / (float)aRenders.Length;
                }
            }
            ReadyRatio = Utils.clampRatio(avatarGenerationRatio);
            if (!allAvatarGenerationReady) return;

            // Each avatar gets a fixed random start time within the animation, so the baked crowd
            // does not move in step.
            double[] randomMillisecondOffset = new double[AvatarPerRowCount];
            for (int i = 0; i < AvatarPerRowCount; i++)
                randomMillisecondOffset[i] = Utils.RandomRatio * aAnim.Length.TotalMilliseconds;
            
            AvatarRenderer aRendering;
            int aIndex;
            for (int iFrame = 0; iFrame < frame.Length; iFrame++)
            {
                MelradexGame.Draw2D.Device.SetRenderTarget(frame[iFrame]);
                MelradexGame.Draw2D.Device.Clear(BGcolor);
                for (aIndex = 0; aIndex < AvatarPerRowCount; aIndex++)
                {
                    
                    // The animation is rewound, then advanced with looping on to the avatar's
                    // offset plus this frame's time: 16.66 ms per display frame times
                    // FrameSkipFactor times the frame index.
                    aAnim.CurrentPosition = TimeSpan.FromSeconds(0);
                    aAnim.Update(TimeSpan.FromMilliseconds(randomMillisecondOffset[aIndex] + (16.66) * FrameSkipFactor * iFrame),
                           true);

                    // skipping non onscreen avatars :
                    if (DontSkipAvatar(aIndex))
                    {
                        aRendering = aRenders[aIndex % aRenders.Length];
                        aRendering.LightColor = Vector3.One;
                        aRendering.View = View;
                        aRendering.Projection = Proj;
                        aRendering.World = Matrix.CreateTranslation(Vector3.Down * 1000);// hide first instance of avatar at first frame             
                        aRendering.Draw(aAnim);


                        // Places avatars side by side 0.4 units apart, with x equal to (aIndex -
                        // 63.5) * 0.4. For example, aIndex 10 sits at x = -21.4, slightly below
                        // the origin.
                        aRendering.World = Matrix.CreateTranslation(Vector3.Down * 0.97f + Vector3.Left * 63.5f * 0.4f + Vector3.Right * (float)(aIndex)*0.4f);
                        aRendering.Draw(aAnim);
                    }
                }
            }
            // Restores the back buffer and stamps readyTime, which enables Draw and, once game
            // time moves on, Ready.
            DeferredRender = false;
            MelradexGame.Draw2D.Device.SetRenderTarget(null);
            readyTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds;
        }

        /// <summary>
        /// Skips positions 0, 1 and the last within each group; with groups of 8, only positions 2
        /// to 6 are drawn. Requires AvatarPerRowCount to be at least AvatarGroupsPerRowCount, or
        /// the modulo divides by zero.
        /// </summary>
        static bool DontSkipAvatar(int aIndex)
        {
            int AvatarIndexInThisGroup = aIndex % (AvatarPerRowCount / AvatarGroupsPerRowCount);
            return
                 AvatarIndexInThisGroup != 0 &&
                 AvatarIndexInThisGroup != 1 &&
                (AvatarIndexInThisGroup != AvatarPerRowCount / AvatarGroupsPerRowCount - 1);
        }
        /// <summary>
        /// Bakes the crowd into one static buffer by copying the given vertices once per placement.
        /// Each copy is rotated about Y by W (radians), then moved to X, Y, Z; six vertices and ten
        /// placements give 60 vertices. Each call replaces any previous buffer.
        /// </summary>
        public static void SetPositions(List<VertexPositionNormalTexture> crowdVerticesForOneGradin, List<Vector4> transformsPositionRotation)
        {
            vertexBuffer = new VertexBuffer(MelradexGame.Draw2D.Device, typeof(VertexPositionNormalTexture),
                crowdVerticesForOneGradin.Count * transformsPositionRotation.Count, BufferUsage.WriteOnly);
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[vertexBuffer.VertexCount];
            int i = 0;
            foreach (Vector4 transformPositionRotation in transformsPositionRotation)
            {
                foreach (VertexPositionNormalTexture p in crowdVerticesForOneGradin)
                    vertices[i++] = new VertexPositionNormalTexture(
                        Vector3.Transform(
                        p.Position,
                        Matrix.CreateRotationY(transformPositionRotation.W) *
                        Matrix.CreateTranslation(transformPositionRotation.X, transformPositionRotation.Y, transformPositionRotation.Z)
                        ), p.Normal, p.TextureCoordinate);
            }
            vertexBuffer.SetData(vertices);
        }


        public static void Draw()
        {
            // The frame counter advances only while gameplay updates or a special screen shows, so
            // the crowd animation freezes otherwise. Nothing is drawn until Initialize has baked
            // the frames and SetPositions has run.
            if (MelradexGame.UpdateGameplay || RaceLogic.Instance.ShowingAnySpecialScreen) frameNumber++;
            if (readyTime > 0 && vertexBuffer != null)
            {
                effect.View = MelradexGame.Instance.Camera.View;
                effect.Projection = MelradexGame.Instance.Camera.Proj;
                effect.Texture = CurrentFrame;
                effect.CurrentTechnique.Passes[0].Apply();
                // Culling is off so the crowd quads show from both sides, and alpha blending lets
                // the transparent background around each avatar show through.
                MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullNone;
                MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;
                MelradexGame.Draw2D.Device.SetVertexBuffer(vertexBuffer);
                // The buffer is a plain triangle list, so every three vertices make one triangle.
                MelradexGame.Draw2D.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, vertexBuffer.VertexCount / 3);
            }
        }



        public static void LoadContentMonster()
        {
        }

        public static void DrawThisTransform(Matrix transform)
        {
        }
    }
}
