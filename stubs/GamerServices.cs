// Stand-in for the Xbox sign-in, avatar and marketplace service (Microsoft.Xna.Framework.GamerServices):
// one profile, named after the machine's user, is signed in to Live on controller one from the start; its
// picture is a blank placeholder, avatars are never drawn, and the store buys nothing, so the game stays
// unpaid (trial).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		// No licence can be bought here; only a test may set this to false.
		public static bool SimulateTrialMode { get; set; } = true;
		public static bool IsTrialMode { get { return SimulateTrialMode; } }

		// As in XNA, the player must be signed in; the store opened for them buys nothing.
		public static void ShowMarketplace(PlayerIndex player)
		{
			foreach (SignedInGamer gamer in Gamer.SignedInGamers)
			{
				if (gamer.PlayerIndex == player)
				{
					return;
				}
			}
			throw new GamerPrivilegeException("No gamer is signed in on controller " + player + ".");
		}
	}

	public class GamerPrivilegeException : Exception
	{
		public GamerPrivilegeException(string message) : base(message) { }
	}

	// An asynchronous call that is already done: the callback runs on the thread pool once Begin... has returned.
	internal sealed class CompletedAsyncResult : IAsyncResult
	{
		public CompletedAsyncResult(AsyncCallback callback, object asyncState)
		{
			AsyncState = asyncState;
			if (callback != null)
			{
				ThreadPool.QueueUserWorkItem(_ => callback(this));
			}
		}

		public object AsyncState { get; }
		public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
		public bool CompletedSynchronously { get { return false; } }
		public bool IsCompleted { get { return true; } }
	}

	public abstract class Gamer
	{
		static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new SignedInGamer(Environment.UserName, PlayerIndex.One));

		public string Gamertag { get; protected set; }
		public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
		public object Tag { get; set; }
	}

	public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
	{
		internal GamerCollection(IList<T> list) : base(list) { }
	}

	public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
	{
		internal SignedInGamerCollection(params SignedInGamer[] gamers) : base(new List<SignedInGamer>(gamers)) { }
	}

	// A profile signed in to Live, not a guest, allowed online sessions and communication.
	public sealed class SignedInGamer : Gamer
	{
		internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
		{
			Gamertag = gamertag;
			PlayerIndex = playerIndex;
		}

		public bool IsGuest { get { return false; } }
		public bool IsSignedInToLive { get { return true; } }
		public PlayerIndex PlayerIndex { get; }
		public GamerPrivileges Privileges { get; } = new GamerPrivileges();
		public GamerProfile GetProfile() { return new GamerProfile(); }
	}

	public enum GamerPrivilegeSetting
	{
		Blocked, Everyone
	}

	public sealed class GamerPrivileges
	{
		public GamerPrivilegeSetting AllowCommunication { get { return GamerPrivilegeSetting.Everyone; } }
		public bool AllowOnlineSessions { get { return true; } }
	}

	public sealed class GamerProfile
	{
		internal GamerProfile() { }

		// A blank 64x64 grey PNG.
		static readonly byte[] blankPicture =
		{
			0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
			0x00, 0x00, 0x00, 0x40, 0x00, 0x00, 0x00, 0x40, 0x08, 0x00, 0x00, 0x00, 0x00, 0x8F, 0x02, 0x2E,
			0x02, 0x00, 0x00, 0x00, 0x29, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0xED, 0xCC, 0x41, 0x11, 0x00,
			0x00, 0x0C, 0x02, 0x20, 0xA3, 0x1B, 0xDD, 0x10, 0xFB, 0xED, 0x20, 0x00, 0xE9, 0x51, 0x04, 0x02,
			0x81, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x81, 0x40, 0x20, 0x10, 0x7C, 0x0F, 0x06, 0xDF, 0x6D,
			0x00, 0x79, 0x70, 0xBA, 0x79, 0xFA, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42,
			0x60, 0x82
		};

		public Stream GetGamerPicture() { return new MemoryStream(blankPicture, false); }
	}

	public class AvatarDescription
	{
		AvatarDescription() { }

		public static AvatarDescription CreateRandom() { return new AvatarDescription(); }

		public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
		{
			return new CompletedAsyncResult(callback, state);
		}

		public static AvatarDescription EndGetFromGamer(IAsyncResult result) { return new AvatarDescription(); }
	}

	// XNA's avatar skeleton has 71 bones; here every bone hangs from the root with an identity pose.
	static class AvatarSkeleton
	{
		public const int BoneCount = 71;
		public static readonly ReadOnlyCollection<Matrix> IdentityPose = new ReadOnlyCollection<Matrix>(Fill(Matrix.Identity));
		public static readonly ReadOnlyCollection<int> ParentBones = new ReadOnlyCollection<int>(Parents());

		static T[] Fill<T>(T value)
		{
			T[] array = new T[BoneCount];
			Array.Fill(array, value);
			return array;
		}

		static int[] Parents()
		{
			int[] parents = Fill(0);
			parents[0] = -1;
			return parents;
		}
	}

	// Ready at once; draws nothing.
	public class AvatarRenderer
	{
		public AvatarRenderer(AvatarDescription avatarDescription) { }
		public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect) { }

		public AvatarRendererState State { get { return AvatarRendererState.Ready; } }
		public ReadOnlyCollection<Matrix> BindPose { get { return AvatarSkeleton.IdentityPose; } }
		public ReadOnlyCollection<int> ParentBones { get { return AvatarSkeleton.ParentBones; } }
		public Vector3 AmbientLightColor { get; set; }
		public Vector3 LightColor { get; set; }
		public Vector3 LightDirection { get; set; }
		public Matrix World { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }

		public void Draw(IAvatarAnimation animation) { }
		public void Draw(IList<Matrix> bones, AvatarExpression expression) { }
	}

	public enum AvatarRendererState
	{
		Ready, Unavailable
	}

	public interface IAvatarAnimation
	{
	}

	public struct AvatarExpression
	{
	}

	public enum AvatarBone
	{
		Neck = 14
	}

	public enum AvatarAnimationPreset
	{
		Stand0, Stand1, Stand2, Stand3, Stand4, Stand5, Stand6, Stand7, Clap, Wave, Celebrate,
		FemaleIdleCheckNails, FemaleIdleLookAround, FemaleIdleShiftWeight, FemaleIdleFixShoe, FemaleAngry,
		FemaleConfused, FemaleLaugh, FemaleCry, FemaleShocked, FemaleYawn,
		MaleIdleLookAround, MaleIdleStretch, MaleIdleShiftWeight, MaleIdleCheckHand, MaleAngry,
		MaleConfused, MaleLaugh, MaleCry, MaleSurprised, MaleYawn
	}

	// Every preset lasts two seconds and holds the identity pose.
	public class AvatarAnimation : IAvatarAnimation
	{
		public AvatarAnimation(AvatarAnimationPreset preset) { }

		public TimeSpan Length { get { return TimeSpan.FromSeconds(2); } }
		public TimeSpan CurrentPosition { get; set; }
		public ReadOnlyCollection<Matrix> BoneTransforms { get { return AvatarSkeleton.IdentityPose; } }
		public AvatarExpression Expression { get { return new AvatarExpression(); } }

		public void Update(TimeSpan elapsedAnimationTime, bool loop)
		{
			long ticks = (CurrentPosition + elapsedAnimationTime).Ticks;
			long length = Length.Ticks;
			if (loop)
			{
				ticks = ((ticks % length) + length) % length;
			}
			else
			{
				ticks = Math.Clamp(ticks, 0, length);
			}
			CurrentPosition = TimeSpan.FromTicks(ticks);
		}
	}
}
