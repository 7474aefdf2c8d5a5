/*
 * Provides repeating ratio timers driven by Update. RatioAutoUpdate adds the elapsed seconds
 * modulo the interval, and Ratio divides by the interval to give a sawtooth from 0 toward 1.
 * RatioAutoUpdateUpDown instead moves ratio back and forth between 0 and 1, reflecting any
 * overshoot and reversing direction at each end.
 */
using Microsoft.Xna.Framework;

namespace Melradex
{
    // 0.1f mean every 0.1 seconds, the ratio will go from 0.0 to 1.0 landing back on zero every 10th
    public class RatioAutoUpdate : ObjUpdate
    {
        protected float ratio;
        /// <summary>
        /// For example, with an interval of 0.5 seconds, a stored ratio of 0.2 reads as 0.4.
        /// </summary>
        public float Ratio { get { return ratio / intervalSeconds; } }
        protected readonly float intervalSeconds;

        public bool SkipInstance;

        public RatioAutoUpdate(float intervalSeconds)
        {
            this.intervalSeconds = intervalSeconds;
            this.ratio = 0;
            SkipInstance = false;
        }

        public override void Update(GameTime gameTime)
        {
            if (SkipInstance)
                return;

            ratio = (ratio + (float)gameTime.ElapsedGameTime.TotalSeconds) % intervalSeconds;
        }
    }

    public class RatioAutoUpdateUpDown : RatioAutoUpdate
    {
        bool sens = true;

        public RatioAutoUpdateUpDown(float intervalSeconds) : base(intervalSeconds) { }

        public override void Update(GameTime gameTime)
        {
            if (ObjUpdate.Skip)
                return;

            ratio += ((float)gameTime.ElapsedGameTime.TotalSeconds * (sens ? 1 : -1));
            if (ratio < 0)
            {
                ratio *= -1;
                sens = !sens;
            }
            else if (ratio > 1)
            {
                // The overshoot is reflected back below 1; for example, 1.3 becomes 1.3 - 0.6 =
                // 0.7 and the direction flips.
                ratio -= 2 * (ratio - 1);
                sens = !sens;
            }
        }
    }
}
