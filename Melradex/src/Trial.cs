using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Melradex
{
	/// <summary>
	/// The licence as the marketplace reports it. Nothing here can change it.
	/// </summary>
	public static class Trial
	{
		public static bool IsTrial { get { return Guide.IsTrialMode; } }

		/// <summary>
		/// Buying needs a gamer signed in to Live on that controller, not as a guest.
		/// </summary>
		public static bool UserCanPurchase(PlayerIndex p)
		{
			foreach (SignedInGamer gamer in Gamer.SignedInGamers)
			{
				if (gamer.PlayerIndex == p)
					return gamer.IsSignedInToLive && !gamer.IsGuest;
			}
			return false;
		}

		public static bool IsTrialAndCanPurchase(PlayerIndex p)
		{
			return IsTrial && UserCanPurchase(p);
		}
	}
}
