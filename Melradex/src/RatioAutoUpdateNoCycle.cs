/*
 * Provides a one-shot ratio that climbs from 0 to 1 over intervalSeconds and then stops. With
 * alsoGoesDown, it turns at 1, falls back to 0 and stops there. Reset restarts the run,
 * SetFinished jumps straight to the end state, and Finished reports whether that end state has
 * been reached.
 */
using Microsoft.Xna.Framework;

namespace Melradex
{
    public class RatioAutoUpdateNoCycle : ObjUpdate
    {
        protected float ratio;
        public float Ratio { get { return ratio; } }

        readonly float intervalSeconds;
        readonly bool alsoGoesDown;
        bool sens;

        public RatioAutoUpdateNoCycle(float intervalSeconds) : this(intervalSeconds, false) { }
        public RatioAutoUpdateNoCycle(float intervalSeconds, bool alsoGoesDown)
        {
            this.intervalSeconds = intervalSeconds;
            this.alsoGoesDown = alsoGoesDown;
            this.Reset();
        }

        public void Reset()
        {
            ratio = 0f;
            sens = true;
        }

        public void SetFinished()
        {
            if (alsoGoesDown)
            {
                sens = false;
                ratio = 0f;
            }
            else
            {
                sens = true;
                ratio = 1f;
            }
        }

        public bool Finished
        {
            get
            {
                // Exact equality works here because Update and SetFinished clamp the ratio to
                // exactly 1 or exactly 0.
                return alsoGoesDown ? (!sens && ratio == 0f) : (sens && ratio == 1f);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Once the end state is reached, updates stop changing the ratio until Reset is
            // called.
            if (alsoGoesDown ? (!sens && ratio <= 0f) : (ratio >= 1f))
                return;

            // The step is the elapsed time over the interval; for example, 0.5 seconds with a
            // 2-second interval adds 0.25.
            ratio += ((float)(gameTime.ElapsedGameTime.TotalSeconds / intervalSeconds) * (sens ? 1 : -1));
            if (sens && ratio >= 1f)
            {
                ratio = 1;
                if (alsoGoesDown)
                    sens = false;
            }
            if (!sens && ratio <= 0f)
                ratio = 0f;
        }
    }
}
