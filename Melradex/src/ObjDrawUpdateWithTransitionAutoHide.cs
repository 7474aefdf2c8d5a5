/*
 * Hides a transition object on its own once its lifetime runs out. Each time it is shown, the
 * countdown restarts at Lifetime. Each Update subtracts the elapsed seconds and clears Shown when
 * nothing is left, before the base transition update runs.
 */
using Microsoft.Xna.Framework;

namespace Melradex
{
    public class ObjDrawUpdateWithTransitionAutoHide : ObjDrawUpdateWithTransition
    {
        double remainingTime;
        public double Lifetime;
        public float RemainingRatio { get { return (float)(remainingTime / Lifetime); } }

        public ObjDrawUpdateWithTransitionAutoHide(float transitionTimeSeconds, double lifetime, bool initialShownState, bool useAutoUpdate, bool useAutoDraw)
            : base(transitionTimeSeconds, initialShownState, useAutoUpdate, useAutoDraw) { Lifetime = lifetime; }

        protected override void OnShown()
        {
            remainingTime = Lifetime;
            base.OnShown();
        }

        public override void Update(GameTime gameTime)
        {
            remainingTime -= gameTime.ElapsedGameTime.TotalSeconds;
            // The &= can only turn Shown off, never back on, so reaching zero hides the object
            // until something shows it again.
            Shown &= remainingTime > 0d;

            base.Update(gameTime);
        }
    }
}
