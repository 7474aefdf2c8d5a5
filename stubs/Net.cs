// Stand-in for the Xbox network service (Microsoft.Xna.Framework.Net): a session holds the signed-in gamers of
// this machine only, and data sent reaches them. As in XNA, a session needs a signed-in gamer; the sign-in
// stand-in has one, so creating a session makes this machine its host, and finding one finds none.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public enum NetworkSessionType
	{
	}

	public enum SendDataOptions
	{
		ReliableInOrder
	}

	public sealed class NetworkSessionProperties
	{
	}

	public class GamerJoinedEventArgs : EventArgs
	{
	}

	public class GamerLeftEventArgs : EventArgs
	{
	}

	public class NetworkSessionEndedEventArgs : EventArgs
	{
	}

	public class InviteAcceptedEventArgs : EventArgs
	{
		public bool IsCurrentSession { get; }
	}

	// Never created: no session of another machine can be found.
	public sealed class AvailableNetworkSession
	{
		AvailableNetworkSession() { }

		public int CurrentGamerCount { get; }
	}

	public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
	{
		internal AvailableNetworkSessionCollection() : base(new List<AvailableNetworkSession>()) { }

		public void Dispose() { }
	}

	public class PacketWriter : BinaryWriter
	{
		public PacketWriter() : base(new MemoryStream()) { }

		public void Write(Vector3 value)
		{
			Write(value.X);
			Write(value.Y);
			Write(value.Z);
		}
	}

	public class PacketReader : BinaryReader
	{
		public PacketReader() : base(new MemoryStream()) { }
	}

	public class NetworkGamer : Gamer
	{
		internal NetworkGamer(SignedInGamer gamer, byte id)
		{
			Gamertag = gamer.Gamertag;
			Id = id;
		}

		public byte Id { get; }
		public bool IsHost { get { return Id == 0; } }
		/// <summary>
		/// Fixed at true here, because a session holds only this machine's signed-in gamers; in
		/// XNA, a gamer on another machine in the session gives false.
		/// </summary>
		public bool IsLocal { get { return true; } }
		public bool IsReady { get; set; }
	}

	public sealed class LocalNetworkGamer : NetworkGamer
	{
		readonly NetworkSession session;
		readonly Queue<(byte[] Data, NetworkGamer Sender)> received = new Queue<(byte[], NetworkGamer)>();

		internal LocalNetworkGamer(SignedInGamer gamer, byte id, NetworkSession session) : base(gamer, id)
		{
			this.session = session;
		}

		public bool IsDataAvailable { get { return received.Count > 0; } }

		// Sending to everyone reaches the sender too, as in XNA; the writer is emptied.
		public void SendData(PacketWriter data, SendDataOptions options)
		{
			foreach (LocalNetworkGamer gamer in session.LocalGamers)
			{
				gamer.received.Enqueue((((MemoryStream)data.BaseStream).ToArray(), this));
			}
			((MemoryStream)data.BaseStream).SetLength(0);
		}

		public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
		{
			((LocalNetworkGamer)recipient).received.Enqueue((((MemoryStream)data.BaseStream).ToArray(), this));
			((MemoryStream)data.BaseStream).SetLength(0);
		}

		// The packet replaces what the reader held.
		public int ReceiveData(PacketReader data, out NetworkGamer sender)
		{
			(byte[] packet, NetworkGamer from) = received.Dequeue();
			MemoryStream stream = (MemoryStream)data.BaseStream;
			stream.SetLength(0);
			stream.Write(packet, 0, packet.Length);
			stream.Position = 0;
			sender = from;
			return packet.Length;
		}
	}

	public sealed class NetworkSession : IDisposable
	{
		NetworkSession()
		{
			if (Gamer.SignedInGamers.Count == 0)
			{
				throw new GamerPrivilegeException("A signed-in gamer is required for a network session.");
			}
			List<LocalNetworkGamer> gamers = Gamer.SignedInGamers.Select((g, i) => new LocalNetworkGamer(g, (byte)i, this)).ToList();
			LocalGamers = new GamerCollection<LocalNetworkGamer>(gamers);
			AllGamers = new GamerCollection<NetworkGamer>(gamers.ToList<NetworkGamer>());
		}

#pragma warning disable CS0067 // no invite arrives, no gamer joins or leaves, the session ends only when disposed
		public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
		public event EventHandler<GamerJoinedEventArgs> GamerJoined;
		public event EventHandler<GamerLeftEventArgs> GamerLeft;
		public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
#pragma warning restore CS0067

		public GamerCollection<NetworkGamer> AllGamers { get; }
		public GamerCollection<LocalNetworkGamer> LocalGamers { get; }
		public NetworkGamer Host { get { return AllGamers[0]; } }
		/// <summary>
		/// Fixed at true here, even for a session from EndJoin or JoinInvited; in XNA, a machine
		/// that joined another machine's session gives false.
		/// </summary>
		public bool IsHost { get { return true; } }
		public bool IsEveryoneReady { get { return AllGamers.All(g => g.IsReady); } }
		public bool IsDisposed { get; private set; }
		public bool AllowHostMigration { get; set; }
		public bool AllowJoinInProgress { get; set; }

		public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState)
		{
			return new CompletedAsyncResult(callback, asyncState);
		}

		public static NetworkSession EndCreate(IAsyncResult result) { return new NetworkSession(); }

		// Finds no session: there is no other machine.
		public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
		{
			return new CompletedAsyncResult(callback, asyncState);
		}

		public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
		{
			if (Gamer.SignedInGamers.Count == 0)
			{
				throw new GamerPrivilegeException("A signed-in gamer is required to find a network session.");
			}
			return new AvailableNetworkSessionCollection();
		}

		public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
		{
			return new CompletedAsyncResult(callback, asyncState);
		}

		public static NetworkSession EndJoin(IAsyncResult result) { return new NetworkSession(); }

		public static NetworkSession JoinInvited(int maxLocalGamers) { return new NetworkSession(); }

		// Data is delivered as it is sent, so there is nothing to pump.
		public void Update() { }

		public void Dispose() { IsDisposed = true; }
	}
}
