using Microsoft.Xna.Framework;

namespace Melradex
{
	/// <summary>
	/// Transition moves from 0 (hidden) to 1 (shown) over transitionTimeSeconds after Shown is
	/// set, and back after it is cleared, one step per Update.
	/// </summary>
	public class ObjDrawUpdateWithTransition : ObjDrawUpdate
	{
		readonly float transitionTimeSeconds;
		bool shown;

		public float Transition { get; private set; }

		public ObjDrawUpdateWithTransition(float transitionTimeSeconds) : this(transitionTimeSeconds, false, true, false) { }

		public ObjDrawUpdateWithTransition(float transitionTimeSeconds, bool initialShownState, bool useAutoUpdate, bool useAutoDraw)
			: base(useAutoUpdate, useAutoDraw)
		{
			this.transitionTimeSeconds = transitionTimeSeconds;
			ForceResetWithoutTransition(initialShownState);
		}

		/// <summary>
		/// OnShown runs each time this goes from hidden to shown.
		/// </summary>
		public bool Shown
		{
			get { return shown; }
			set
			{
				bool showing = value && !shown;
				shown = value;
				if (showing)
					OnShown();
			}
		}

		/// <summary>
		/// Jumps to the end state, without OnShown.
		/// </summary>
		public void ForceResetWithoutTransition(bool shown)
		{
			this.shown = shown;
			Transition = shown ? 1f : 0f;
		}

		protected virtual void OnShown() { }

		public override void Update(GameTime gameTime)
		{
			float step = (float)gameTime.ElapsedGameTime.TotalSeconds / transitionTimeSeconds;
			Transition = MathHelper.Clamp(Transition + (shown ? step : -step), 0f, 1f);
		}
	}
}
