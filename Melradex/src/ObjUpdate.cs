using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Melradex
{
	/// <summary>
	/// An object that the game updates once per frame (MelradexGame runs UpdateAll), when it is
	/// created with auto update.
	/// </summary>
	public abstract class ObjUpdate
	{
		/// <summary>
		/// Objects are added here but never removed, like ObjDrawUpdate's draw list. Other threads
		/// (the content load) add to it while the game thread updates, hence the lock.
		/// </summary>
		static readonly List<ObjUpdate> objToUpdate = new List<ObjUpdate>();

		/// <summary>
		/// While set, UpdateAll updates no object.
		/// </summary>
		public static bool Skip;

		/// <summary>
		/// A paused object is not updated while MelradexGame.UpdateGameplay is false.
		/// </summary>
		public bool PauseWithGameplay { get; set; } = true;

		public ObjUpdate() : this(true) { }

		public ObjUpdate(bool useAutoUpdate)
		{
			if (useAutoUpdate)
				lock (objToUpdate)
					objToUpdate.Add(this);
		}

		public virtual void Update(GameTime gameTime) { }

		/// <summary>
		/// Updates every registered object in creation order, including those an Update creates.
		/// </summary>
		public static void UpdateAll(GameTime gameTime)
		{
			if (Skip)
				return;

			for (int i = 0; ; i++)
			{
				ObjUpdate o;
				lock (objToUpdate)
				{
					if (i >= objToUpdate.Count)
						return;
					o = objToUpdate[i];
				}

				if (MelradexGame.UpdateGameplay || !o.PauseWithGameplay)
					o.Update(gameTime);
			}
		}
	}
}
