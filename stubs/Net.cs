using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public sealed class AvailableNetworkSession
	{
		public int CurrentGamerCount { get; set; }
	}
	public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
	{
		public AvailableNetworkSessionCollection() : base(new List<AvailableNetworkSession>()) { }
		public void Dispose() { throw new NotImplementedException(); }
	}
	public class GamerJoinedEventArgs : EventArgs
	{
	}
	public class GamerLeftEventArgs : EventArgs
	{
	}
	public class InviteAcceptedEventArgs : EventArgs
	{
		public bool IsCurrentSession { get; set; }
	}
	public sealed class LocalNetworkGamer : NetworkGamer
	{
		public bool IsDataAvailable { get; set; }
		public int ReceiveData(PacketReader data, out NetworkGamer sender) { throw new NotImplementedException(); }
		public void SendData(PacketWriter data, SendDataOptions options) { throw new NotImplementedException(); }
		public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient) { throw new NotImplementedException(); }
	}
	public class NetworkGamer : Gamer
	{
		public byte Id { get; set; }
		public bool IsHost { get; set; }
		public bool IsLocal { get; set; }
		public bool IsReady { get; set; }
	}
	public sealed class NetworkSession : IDisposable
	{
		public GamerCollection<NetworkGamer> AllGamers { get; set; }
		public bool AllowHostMigration { get; set; }
		public bool AllowJoinInProgress { get; set; }
		public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState) { throw new NotImplementedException(); }
		public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState) { throw new NotImplementedException(); }
		public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState) { throw new NotImplementedException(); }
		public void Dispose() { throw new NotImplementedException(); }
		public static NetworkSession EndCreate(IAsyncResult result) { throw new NotImplementedException(); }
		public static AvailableNetworkSessionCollection EndFind(IAsyncResult result) { throw new NotImplementedException(); }
		public static NetworkSession EndJoin(IAsyncResult result) { throw new NotImplementedException(); }
		public event EventHandler<GamerJoinedEventArgs> GamerJoined;
		public event EventHandler<GamerLeftEventArgs> GamerLeft;
		public NetworkGamer Host { get; set; }
		public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
		public bool IsDisposed { get; set; }
		public bool IsEveryoneReady { get; set; }
		public bool IsHost { get; set; }
		public static NetworkSession JoinInvited(int maxLocalGamers) { throw new NotImplementedException(); }
		public GamerCollection<LocalNetworkGamer> LocalGamers { get; set; }
		public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
		public void Update() { throw new NotImplementedException(); }
	}
	public class NetworkSessionEndedEventArgs : EventArgs
	{
	}
	public enum NetworkSessionType
	{
		
	}
	public class PacketReader : System.IO.BinaryReader
	{
		public PacketReader() : base(new MemoryStream()) { }
	}
	public class PacketWriter : System.IO.BinaryWriter
	{
		public PacketWriter() : base(new MemoryStream()) { }
		public void Write(Vector3 value) { throw new NotImplementedException(); }
	}
	public enum SendDataOptions
	{
		ReliableInOrder
	}
	public sealed class NetworkSessionProperties
	{
	}
}
