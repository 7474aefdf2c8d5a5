using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		public static bool IsTrialMode { get; set; }
		public static bool SimulateTrialMode { get; set; }
		public static void ShowMarketplace(PlayerIndex player) { throw new NotImplementedException(); }
	}
	public class AvatarAnimation : IAvatarAnimation
	{
		public AvatarAnimation(AvatarAnimationPreset preset) { }
		public ReadOnlyCollection<Matrix> BoneTransforms { get; set; }
		public TimeSpan CurrentPosition { get; set; }
		public AvatarExpression Expression { get; set; }
		public TimeSpan Length { get; set; }
		public void Update(TimeSpan elapsedAnimationTime, bool loop) { throw new NotImplementedException(); }
	}
	public enum AvatarAnimationPreset
	{
		Celebrate, Clap
	}
	public enum AvatarBone
	{
		Neck
	}
	public class AvatarDescription
	{
		public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state) { throw new NotImplementedException(); }
		public static AvatarDescription CreateRandom() { throw new NotImplementedException(); }
		public static AvatarDescription EndGetFromGamer(IAsyncResult result) { throw new NotImplementedException(); }
	}
	public class AvatarRenderer : IDisposable
	{
		public void Dispose() { }
		public AvatarRenderer(AvatarDescription avatarDescription) { }
		public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect) { }
		public Vector3 AmbientLightColor { get; set; }
		public ReadOnlyCollection<Matrix> BindPose { get; set; }
		public void Draw(IAvatarAnimation animation) { throw new NotImplementedException(); }
		public void Draw(IList<Matrix> bones, AvatarExpression expression) { throw new NotImplementedException(); }
		public Vector3 LightColor { get; set; }
		public Vector3 LightDirection { get; set; }
		public ReadOnlyCollection<int> ParentBones { get; set; }
		public Matrix Projection { get; set; }
		public AvatarRendererState State { get; set; }
		public Matrix View { get; set; }
		public Matrix World { get; set; }
	}
	public enum AvatarRendererState
	{
		Ready, Unavailable
	}
	public abstract class Gamer
	{
		public string Gamertag { get; set; }
		public static SignedInGamerCollection SignedInGamers { get; set; }
		public object Tag { get; set; }
	}
	public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
	{
		public GamerCollection(IList<T> list) : base(list) { }
	}
	public enum GamerPrivilegeSetting
	{
		Blocked
	}
	public sealed class GamerPrivileges
	{
		public GamerPrivilegeSetting AllowCommunication { get; set; }
		public bool AllowOnlineSessions { get; set; }
	}
	public sealed class GamerProfile : IDisposable
	{
		public void Dispose() { }
		public Stream GetGamerPicture() { throw new NotImplementedException(); }
	}
	public sealed class SignedInGamer : Gamer
	{
		public GamerProfile GetProfile() { throw new NotImplementedException(); }
		public bool IsGuest { get; set; }
		public bool IsSignedInToLive { get; set; }
		public PlayerIndex PlayerIndex { get; set; }
		public GamerPrivileges Privileges { get; set; }
	}
	public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
	{
		public SignedInGamerCollection() : base(new List<SignedInGamer>()) { }
	}
	public interface IAvatarAnimation
	{
	}
	public struct AvatarExpression
	{
	}
}
