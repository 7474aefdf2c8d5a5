/*
 * Provides a single free-flying camera steered by a gamepad, holding a position, view direction
 * and up vector and turning them into view and projection matrices. The constructor registers the
 * one allowed instance in Instance. Enable places the camera and switches it on, after which the
 * two HandleInput overloads steer it. Every change ends in Update, which rebuilds both matrices,
 * while Disable only clears the flag, so the last matrices stay readable.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Melradex
{
    public class QuakeCam
    {
        public static QuakeCam Instance;

        Matrix view;
        Matrix proj;
        float fov;
        float speed;
        Vector3 pos;
        Vector3 lookDir;
        Vector3 up;
        public Matrix View { get { return view; } }
        public Matrix Proj { get { return proj; } }
        public Vector3 Pos { get { return pos; } }
        /// <summary>
        /// A new frustum is built from view * proj on every read.
        /// </summary>
        public BoundingFrustum Frustum { get { return new BoundingFrustum(view * proj); } }

        bool enabled;
        /// <summary>
        /// False when no camera has been constructed, so callers need not check Instance for null.
        /// </summary>
        public static bool Enabled { get { return Instance != null && Instance.enabled; } }

        public void Enable(Vector3 pos, Vector3 lookDir)
        {
            enabled = true;
            this.pos = pos;
            this.lookDir = Vector3.Normalize(lookDir);
            // Up is reset to world up, dropping any earlier roll.
            this.up = Vector3.Up;
            Update();
        }

        public void Disable()
        {
            enabled = false;
        }

        public QuakeCam(float fov, float speed)
        {
            this.fov = fov;
            this.speed = speed;
            enabled = false;

            // A second construction throws here, after its own fields are set but before Instance
            // is replaced.
            if (Instance != null) { throw new NotSupportedException(); }
            Instance = this;
        }
        /// <summary>
        /// Defaults are a 45 degree field of view and speed 1.
        /// </summary>
        public QuakeCam() : this(MathHelper.ToRadians(45), 1) { }

        public void HandleInput(Buttons b, Utils.Input.PressOrRelease pressOrRelease)
        {
            if (pressOrRelease == Utils.Input.PressOrRelease.Pressed)
            {
                // A RightShoulder press gives +1 and a LeftShoulder press gives -1, rolling up
                // about lookDir by 0.05 per press; any other press does nothing.
                var rollStep = b == Buttons.RightShoulder ? 1 :
                        (b == Buttons.LeftShoulder ? -1 : (int?)null);
                if (rollStep != null)
                {
                    up = Vector3.Transform(up, MyMath.MatrixRotationAxisCenter(Vector3.Zero, lookDir, 0.05f * rollStep.Value));
                    Update();
                    return;
                }
            }
            else if (pressOrRelease == Utils.Input.PressOrRelease.Release)
            {
                // On release, X widens and B narrows the field of view by 0.05 rad, then it is
                // clamped to between 10 and 179.99 degrees.
                var fovStep = b == Buttons.X ? 1 :
                        (b == Buttons.B ? -1 : (int?)null);
                if (fovStep != null)
                {
                    fov += fovStep.Value * 0.05f;
                    fov = MathHelper.Clamp(fov, MathHelper.ToRadians(10f), MathHelper.ToRadians(179.99f));
                    Update();
                }
            }
        }

        public void HandleInput(Vector2 stickLeft, Vector2 stickRight, Vector2 triggers)
        {
            // Right is computed once from the starting vectors, so the pitch and strafe in this
            // call use it even after the yaw has turned lookDir.
            var right = Vector3.Normalize(Vector3.Cross(-up,lookDir));
            lookDir = Vector3.Transform(lookDir, MyMath.MatrixRotationAxisCenter(Vector3.Zero, -up, stickLeft.X * speed));
            lookDir = Vector3.Transform(lookDir, MyMath.MatrixRotationAxisCenter(Vector3.Zero, right, stickLeft.Y * speed));

            // triggers.Y pushes forward and triggers.X backward along the already turned lookDir,
            // all scaled by speed.
            pos += lookDir * (triggers.Y - triggers.X) * speed;
            pos += up * stickRight.Y * speed;
            pos += right * stickRight.X * speed;

            Update();
        }

        void Update()
        {
            // The aspect ratio is read from the current viewport on each update; the near plane is
            // 0.001 and the far plane 1000.
            proj = Matrix.CreatePerspectiveFieldOfView(fov, MelradexGame.Draw2D.Device.Viewport.AspectRatio, 0.001f, 1000.0f);
            view = Matrix.CreateLookAt(pos, pos + lookDir, up);
        }

    }
}
