using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
    /// <summary>
    /// One bone's transform at one time in an avatar animation, fixed after construction.
    /// </summary>
    public class AvatarKeyFrame
    {
        /// <summary>
        /// The attribute lets the content serializer read and write these private setters.
        /// </summary>
        [ContentSerializer]
        public int Bone { get; private set; }

        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        [ContentSerializer]
        public Matrix Transform { get; private set; }

        // Private constructor for use by the XNB deserializer.
        private AvatarKeyFrame() { }


        /// <summary>
        /// Constructs a new animation keyframe.
        /// </summary>
        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }
}
