/*
 * A SplineTraj over the given points whose PartialLen reports 1 for every segment index.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MonsterDataTypes;

namespace Melradex
{
    public class SplineTrajNoDistance : SplineTraj
    {
        public SplineTrajNoDistance(List<Vector3> points)
            : base(points) { }

        protected override float PartialLen(int index)
        {
            return 1;
        }
    }
}
