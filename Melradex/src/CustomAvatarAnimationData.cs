#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

#endregion

namespace Melradex
{
    /// <summary>
    /// Loaded through the content pipeline, which fills the ContentSerializer properties through
    /// the private constructor. Only the public constructor validates.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        #region Properties

        /// <summary>
        /// Gets the name of this animation.
        /// </summary>
        [ContentSerializer]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the total length of this animation.
        /// </summary>
        [ContentSerializer]
        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Gets the keyframes that describe the pose of the avatar over the
        /// course of this animation.
        /// </summary>
        [ContentSerializer]
        public List<AvatarKeyFrame> Keyframes { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Deserializer constructor.
        /// </summary>
        private CustomAvatarAnimationData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AvatarAnimation class.
        /// </summary>
        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            // An empty name raises ArgumentNullException as well.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Negative lengths are rejected as well as zero.
            if (length <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("length",
                    "The length of the animation cannot be zero.");
            }

            // An empty list also raises ArgumentNullException.
            if (keyframes == null || keyframes.Count <= 0)
            {
                throw new ArgumentNullException("keyframes");
            }

            Name = name;
            Length = length;
            // The caller's list is stored, not copied, so later changes to it show here.
            Keyframes = keyframes;
        }

        #endregion
    }
}
