/*
 * Base for 3D menu entries: each item is a mesh plate placed by its settings and a parent
 * transition, plus a text face textured from a SpriteBatch render. LoadContent must run first
 * because it fills the shared static meshes, textures and MeshSize. The constructor fills settings
 * through the virtual LoadSettings, then registers in AllInstances. DrawPass draws the plate on
 * the first pass and the textured face on the second, and PreRender paints the name into a new
 * render target. Items with an empty name act as separators and skip both drawing and
 * pre-rendering.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Menus3D
{
    public class Menu3DItem : ObjDrawUpdateWithTransition
    {
        protected const int lineSpacingFactorWidth = 10;

        public int Index;
        public float PositionY;
        public readonly int CallbackID;
        public readonly string Name;
        public readonly int? integer;
        public bool Visible;
        public readonly bool Empty;
        /// <summary>
        /// Every item built, including subclasses and separators, is added by the constructor.
        /// </summary>
        public static List<Menu3DItem> AllInstances = new List<Menu3DItem>();

        public struct Settings
        {
            public delegate void PreRenderCallback(Menu3DItem myself);
            public float HalfWidthScaled { get { return MeshSize.X * Scale.X; } }

            public float WidthUsed;
            public float PosLeftMax;
            public Vector3 Scale;
            public int Width, Height, GapPixelStartX;
            public bool RotateLeft, UseLargeHeightTexture;
            public float TranslationLateral;
            public float OffsetBackward;
            public float ScaleSelected;
            public float OffsetBackwardProjPlane;
            public float Alpha;
            public Matrix? CustomTransform;
            public Vector3? ColorOverridden;
            public PreRenderCallback CustomPreRenderCallback;
        }
        /// <summary>
        /// Expects meshes named TEXTFACE, OBJ and OBJSMALL, with a BoundingBoxes tag on OBJ;
        /// MeshSize is the extent of OBJ's original bounding box.
        /// </summary>
        public static void LoadContent(Model itemModel)
        {
            MeshTextFace = itemModel.Meshes["TEXTFACE"].MeshParts[0];
            Mesh = itemModel.Meshes["OBJ"].MeshParts[0];
            MeshSmall = itemModel.Meshes["OBJSMALL"].MeshParts[0];
            MeshTexture = Mesh.Effect.Parameters["Texture"].GetValueTexture2D();
            MeshSmallTexture = MeshSmall.Effect.Parameters["Texture"].GetValueTexture2D();
            MeshLargeHeightTexture = MelradexGame.ContentManager.Load<Texture2D>("Textures/menuAdditionalItemBG");

            BoundingBox BBox = ((MelradexDataTypes.BoundingBoxes) itemModel.Meshes["OBJ"].Tag).BBoxOriginal;
            MeshSize.X = BBox.Max.X - BBox.Min.X;
            MeshSize.Y = BBox.Max.Y - BBox.Min.Y;
            MeshSize.Z = BBox.Max.Z - BBox.Min.Z;
        }

        /// <summary>
        /// Each read creates a new empty-named item, which also lands in AllInstances.
        /// </summary>
        public static Menu3DItem Separator { get { return new Menu3DItem(-1, ""); } }
        protected static ModelMeshPart Mesh, MeshSmall, MeshTextFace;
        protected static Texture2D MeshTexture, MeshSmallTexture, MeshLargeHeightTexture;
        private static Vector3 MeshSize;
        /// <summary>
        /// Separators take half height: 0.06 instead of 0.12.
        /// </summary>
        public virtual float SizeY { get { return 0.12f * (Empty ? 0.5f : 1f); } }
        public virtual bool Selectable { get { return !Empty; } }
        public virtual Texture2D DrawnTexture { get { return texture; } }
        /// <summary>
        /// Blends from white to gold as Transition goes from 0 to 1, unless ColorOverridden is set.
        /// </summary>
        protected virtual Vector3 DiffuseColor { get
        {
            if (!settings.ColorOverridden.HasValue)
            {
                return Vector3.Lerp(Vector3.One, SelectedColor, Transition);
            }
            return settings.ColorOverridden.Value;
        } }
        protected RenderTarget2D texture;
        public Settings settings;
        protected readonly Vector3 SelectedColor = Color.Gold.ToVector3();

        protected virtual void LoadSettings()
        {
            // The texture is ten font lines wide and one line high, so a line spacing of 30 gives
            // 300×30 pixels.
            settings.Width = MelradexGame.Draw2D.Font.LineSpacing * lineSpacingFactorWidth;
            settings.Height = MelradexGame.Draw2D.Font.LineSpacing;
            settings.GapPixelStartX = 150;
            settings.Scale = Vector3.One;

            // Fraction of the plate in use: with Width 300 and text 90 px wide, 0.15 + (150 + 90)
            // / 300 = 0.95 before clampRatio.
            settings.WidthUsed = Utils.clampRatio(0.15f + (settings.GapPixelStartX + MelradexGame.Draw2D.Font.MeasureString(Name).X)/ settings.Width);
            settings.UseLargeHeightTexture = false;
            settings.RotateLeft = true;
            settings.PosLeftMax = 1.1f;
            settings.TranslationLateral = 0f;
            settings.OffsetBackward = 0;
            settings.CustomTransform = null;
            settings.ScaleSelected = 1;
            settings.OffsetBackwardProjPlane = 0;
            settings.Alpha = 1;
            settings.CustomPreRenderCallback = null;
            settings.ColorOverridden = null;
        }

        public Menu3DItem(int callbackID, string name) : this(0.1f, callbackID, name)
        {
            
        }

        public Menu3DItem(float transitionTime, int callbackID, string name) : base(transitionTime, false, true, false)
        {
            Index = -1;
            CallbackID = callbackID;
            Name = name;
            Visible = true;
            PositionY = 0f;
            PauseWithGameplay = false;
            // A null name throws here.
            Empty = Name.Length == 0;

            // A virtual call made before any subclass constructor body runs, so overrides see only
            // base fields and still-unassigned subclass fields.
            LoadSettings();

            AllInstances.Add(this);
        }

        public virtual void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass = true)
        {
            if (Empty) { return; }
            BasicEffect effect = Menu3DManager.Instance.Effect;
            // Turns the mesh upright before the other rotations.
            Matrix mat = Matrix.CreateRotationX(-MathHelper.PiOver2);
            if (settings.CustomTransform.HasValue) { mat *= settings.CustomTransform.Value; }

            Vector3 translation = Vector3.Up * PositionY;
            if (settings.RotateLeft)
            {
                translation += Vector3.Left * 0.3f * (1f - parentMenuTransition);
                // Turns about Y from 3π/4 when the parent is hidden to 3π/20 when fully shown,
                // while sliding in from 0.3 units to the left.
                mat *= Matrix.CreateRotationY(MathHelper.Lerp(2.3561945f, 0.47123894f, parentMenuTransition));
            }
            else
            {
                // Mirrored side: the angle runs from -3π/4 to -3π/40 and the item slides in from
                // the right by an amount scaled with Scale.X.
                mat *= MyMath.MatrixRotationAxisCenter(Vector3.Right * 1, Vector3.Up, MathHelper.Lerp(-2.3561945f,
                    -0.23561947f, parentMenuTransition));
                translation += Vector3.Right * (1f - parentMenuTransition) * 0.2f * settings.Scale.X / 1.344f;
            }
            // Positive PosLeftMax moves the item left, negative moves it right.
            translation += Vector3.Left * settings.PosLeftMax;

            // Scale, then rotation, then the position plus a movement toward the camera and
            // slightly left that grows with Transition × ScaleSelected, plus the lateral and
            // backward offsets.
            Matrix world = Matrix.CreateScale(0.75f * settings.Scale) * mat * Matrix.CreateTranslation(translation +
                Vector3.Normalize(Menu3DManager.Instance.CamPos - translation) * Transition * settings.ScaleSelected * 0.4f +
                Vector3.Left * settings.ScaleSelected * Transition * 0.05f + Vector3.Normalize(mat.Left) * settings.TranslationLateral +
                Vector3.Backward * settings.OffsetBackward + mat.Backward * settings.OffsetBackwardProjPlane);
            if (isFirstPass)
            {
                // Only the plate is stretched in X by scaleWidth, so it covers just the used
                // width; the method returns before the face is drawn.
                effect.World = Matrix.CreateScale(scaleWidth, 1, 1) * world;
                effect.DiffuseColor = Vector3.One;
                effect.Texture = settings.UseLargeHeightTexture ? MeshLargeHeightTexture : MeshTexture;
                effect.CurrentTechnique.Passes[0].Apply();
                Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Mesh);
                return;
            }

            // Second pass: the face with the selection colour, the current DrawnTexture and
            // settings.Alpha.
            effect.DiffuseColor = DiffuseColor;
            effect.Texture = DrawnTexture;
            effect.World = world;
            effect.Alpha = settings.Alpha;
            effect.CurrentTechnique.Passes[0].Apply();
            Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(MeshTextFace);
        }
        public virtual void PreRender()
        {
            if (Empty) { return; }
            PreRenderBegin();
            if (settings.CustomPreRenderCallback == null) { PreRenderText(); }
            else { settings.CustomPreRenderCallback(this); }
            MelradexGame.Draw2D.SpriteBatch.End();
        }

        protected void PreRenderBegin()
        {
            // A new render target every call; the previous texture field is simply replaced.
            texture = Drawing3D_V2.NewRenderTarget(settings.Width, settings.Height);
            MelradexGame.Draw2D.Device.SetRenderTarget(texture);
            MelradexGame.Draw2D.Device.Clear(Color.Transparent);
            MelradexGame.Draw2D.SpriteBatch.Begin();
        }
        protected void PreRenderText()
        {
            // Text starts GapPixelStartX pixels in and 7 pixels above the top edge.
            Vector2 pos = new Vector2(settings.GapPixelStartX, -7);
            // Black copies at every offset 0 to 4 in both axes form an outline; the white copy at
            // (+2, +2) sits in its middle.
            for (int x = 0; x <= 4; x++)
            {
                for (int y = 0; y <= 4; y++)
                {
                    MelradexGame.Draw2D.DrawString(Name, pos + Vector2.UnitX * x + Vector2.UnitY * y, Color.Black);
                }
            }
            MelradexGame.Draw2D.DrawString(Name, pos + 2 * Vector2.One, Color.White);
        }

        public virtual void Enable()
        {
            // Jumps the transition to hidden without animating.
            ForceResetWithoutTransition(false);
        }
        public virtual void HandleInput(Vector2 direction)
        {

        }
        public virtual void Update(bool selected)
        {
            // Selection drives Shown, and through Transition the gold tint and the movement toward
            // the camera.
            if (Shown != selected) { Shown = selected; }
        }
        public void copyBorderTexture(bool alsoDrawInsideColor)
        {
            CopyBorderTexture(alsoDrawInsideColor, DrawnTexture);
        }
        /// <summary>
        /// Must be called between SpriteBatch Begin and End; stretches strips of MeshTexture over
        /// an area the size of tex, with BorderSize.X as the top and bottom strip height and
        /// BorderSize.Y as the side width.
        /// </summary>
        public static void CopyBorderTexture(bool alsoDrawInsideColor, Texture2D tex)
        {
            int BorderSizeX = Menu3DManager.Instance.BorderSize.X;
            int BorderSizeY = Menu3DManager.Instance.BorderSize.Y;
            MelradexGame.Draw2D.SpriteBatch.Draw(MeshTexture, new Rectangle(0, 0, tex.Width, BorderSizeX),
                new Rectangle(0, 0, MeshTexture.Width, BorderSizeX), Color.White);
            MelradexGame.Draw2D.SpriteBatch.Draw(MeshTexture, new Rectangle(0, tex.Height - BorderSizeX, tex.Width, BorderSizeX),
                new Rectangle(0, MeshTexture.Height - BorderSizeX, MeshTexture.Width, BorderSizeX), Color.White);
            if (alsoDrawInsideColor)
            {
                // The left edge, the centre and the right edge follow, filling the inside between
                // the strips.
                MelradexGame.Draw2D.SpriteBatch.Draw(MeshTexture, new Rectangle(0, BorderSizeX, BorderSizeY, tex.Height - 2 * BorderSizeX),
                    new Rectangle(0, BorderSizeX, BorderSizeY, MeshTexture.Height - 2 * BorderSizeX), Color.White);
                MelradexGame.Draw2D.SpriteBatch.Draw(MeshTexture, new Rectangle(BorderSizeY, BorderSizeX, tex.Width - 2 * BorderSizeY, tex.Height - 2 * BorderSizeX),
                    new Rectangle(BorderSizeY, BorderSizeX, MeshTexture.Width - 2 * BorderSizeY, MeshTexture.Height - 2 * BorderSizeX), Color.White);
                MelradexGame.Draw2D.SpriteBatch.Draw(MeshTexture, new Rectangle(tex.Width - BorderSizeY, BorderSizeX, BorderSizeY, tex.Height - 2 * BorderSizeX),
                    new Rectangle(MeshTexture.Width - BorderSizeY, BorderSizeX, BorderSizeY, MeshTexture.Height - 2 * BorderSizeX), Color.White);
            }
        }
    }
}
