using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Melradex
{
    public class AvatarUtils
    {
        /// <summary>
        /// Find the transform of a bone
        /// </summary>
        public static Matrix FindTransform(AvatarBone bone, AvatarRenderer render, AvatarAnimation anim)
        {
            // Get the parent transform
            int parentBone = render.ParentBones[(int)bone];
            // Calculate the transform, using recursion. This recursion will stop, since
            // the root transform's parent bone will be negative (there are no parent bones)
            return Matrix.Multiply(Matrix.Multiply(anim.BoneTransforms[(int)bone], render.BindPose[(int)bone]), parentBone < 0 ? Matrix.Identity : FindTransform((AvatarBone)parentBone, render, anim));
        }
    }
}
