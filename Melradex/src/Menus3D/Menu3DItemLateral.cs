/*
 * A sideways menu entry that sizes itself from its label's measured width and draws in two passes:
 * first a background slab, then the text face, both placed by the same world matrix. Its
 * horizontal position eases toward the target passed to each DrawPass call. The whole entry swings
 * about an axis as the parent menu's transition goes from 0 to 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Menus3D
{
    class Menu3DItemLateral : Menu3DItem
    {
        private readonly float ScaleWidth;
        public readonly float Width;
        public float? posRight;

        public Menu3DItemLateral(int index, string name) : base(-1, name)
        {
            Index = index;
            // The ratio comes from the label's pixel width divided by the font's line spacing
            // times lineSpacingFactorWidth, plus 0.05, and is then passed through
            // Utils.clampRatio.
            ScaleWidth = Utils.clampRatio(0.05f + MelradexGame.Draw2D.Font.MeasureString(Name).X / (MelradexGame.Draw2D.Font.LineSpacing * lineSpacingFactorWidth));
            // 1.28 * 0.8 = 1.024, so Width is ScaleWidth times 1.024; for example, ScaleWidth 0.5
            // gives 0.512.
            Width = 1.28f * ScaleWidth * 0.8f;
            posRight = null;
        }

        protected override void LoadSettings()
        {
            base.LoadSettings();
            settings.GapPixelStartX = 10;
        }

        public void DrawPass(float parentMenuTransition, float offsetRight, float positionUpParam, bool isFirstPass)
        {
            // The first call snaps to offsetRight, and later calls move 8% of the remaining gap;
            // easing from 0 toward 1 gives 0.08, then 0.1536. This runs before the Empty check and
            // on both passes, so every call advances the easing.
            posRight = posRight.HasValue ? MathHelper.Lerp((float)posRight, offsetRight, 0.08f) : offsetRight;

            if (Empty) return;

            BasicEffect effect = Menu3DManager.Instance.Effect;
            Matrix posRot = Matrix.CreateRotationX(-MathHelper.PiOver2);
            Vector3 posVec = -Vector3.UnitX * 0.05f + Vector3.UnitX * (float)posRight + Vector3.Up * positionUpParam;
            // The swing angle runs from -3π/4 at parentMenuTransition 0 to -0.075π at 1.
            Matrix world = Matrix.CreateScale(0.75f) * posRot * Matrix.CreateTranslation(posVec) * MyMath.MatrixRotationAxisCenter(new Vector3(1,0,0),Vector3.Up, MathHelper.Lerp(-MathHelper.Pi * 0.75f, -MathHelper.PiOver4 * 0.3f, parentMenuTransition));

            if (isFirstPass)
            {
                //background
                effect.World = Matrix.CreateScale(ScaleWidth * 10, 1, 1 + Transition * 0.2f) * world;

                effect.DiffuseColor = Color.White.ToVector3();
                effect.Texture = MeshSmallTexture;
                effect.CurrentTechnique.Passes[0].Apply();

                Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(MeshSmall);
            }
            else
            {
                //draw the text.
                effect.DiffuseColor = DiffuseColor;
                effect.Texture = texture;
                effect.World = world;
                effect.CurrentTechnique.Passes[0].Apply();
                Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(MeshTextFace);
            }
        }
    }
}
