using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Melradex
{
	namespace Networking
	{
		public class Utils 
		{
			public enum NetworkResult
			{
				StillWorking,
				JoinedOK,
				CreatedOK,
				NoSession,
				OtherError,
				SessionFindError,
				SessionJoinError,
				SessionCreateError,
				SessionUpdateError
			}

			//just a central class that passes these variables to whoever needs them rather than each class having to set them up.
			private static NetworkSessionType SessionType;
			public static int MaxNetworkPlayers;

			//the function to be called once a network session has been created and joined, succesfully or otherwise.
			public delegate void CallbackCreatedOrJoined(NetworkResult result);
			//the function that gets called when gamers are polled for who has received an invite. You must return if you intend to act on this invite or not
			public enum InviteReturn { WasActedUpon, CouldNotYetActUpon };
			public delegate InviteReturn InviteAcceptedUserCB();
			//the function that sends the gameplay synchronization data
			public delegate void P2PSendSynchroCB();
			//the function that processes the received packets
			public delegate void ProcessPacketsCB();

			static NetworkSession session = null;
			private static CallbackCreatedOrJoined callbackCreatedOrJoined;
			private static EventHandler<GamerJoinedEventArgs> GamerJoined;
			private static EventHandler<GamerLeftEventArgs> GamerLeft;
			private static EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
			private static bool AllowJoinInProgress;
			private static bool AllowHostMigration;
			private static InviteAcceptedUserCB InviteAcceptedUser = null;
			public static bool InviteReceived = false;

			class AutoUpdater : ObjDrawUpdate
			{
				public static NetworkSession session;

				public AutoUpdater(ProcessPacketsCB processPacketsCB, P2PSendSynchroCB p2pSendSynchroCB, int gameplayDataSynchroRate)
					: base(true, false)
				{
					this.processPacketsCB = processPacketsCB;
					this.p2pSendSynchroCB = p2pSendSynchroCB;
					this.gameplayDataSynchroRate = gameplayDataSynchroRate;
					this.PauseWithGameplay = false;
				}

				readonly ProcessPacketsCB processPacketsCB;
				readonly P2PSendSynchroCB p2pSendSynchroCB;
				readonly int gameplayDataSynchroRate;

				public override void Update(GameTime gameTime)
				{
					// The accepted-invite callback is polled every frame while an invite is
					// pending, and the flag stays set until the callback returns WasActedUpon.
					if ((InviteReceived) && (InviteAcceptedUser() == InviteReturn.WasActedUpon))
					{
						InviteReceived = false;
					}
					// AutoUpdater.session is set only by HookSessionEvents and cleared by
					// DisposeSession, so nothing is pumped between sessions.
					if (SessionOK && (session != null))
					{
						try
						{
							//synchronize gameplay data across network
							if ((p2pSendSynchroCB != null) && (MelradexGame.CurrentFrame % gameplayDataSynchroRate == 0))
							{
								p2pSendSynchroCB();
							}

							//update the session to receive/send packets (data)
							session.Update();

							//let some external function process the data
							processPacketsCB();

							//we end up here if the processing of packets decides to disconnect us e.g. death/failure/game ending.
							if (!SessionOK)
							{
								// Throwing sends this case through the same catch, so disposal and
								// the SessionUpdateError report happen in one place.
								throw new Exception();
							}
						}
						catch (Exception e)
						{
							Melradex.Utils.DebugOut(e);

							// Dispose first so the callback already sees SessionOK as false.
							DisposeSession();
							callbackCreatedOrJoined(NetworkResult.SessionUpdateError);
						}
					}
				}
			}

			public static void Initialize(NetworkSessionType type, int maxNetworkPlayers, 
							  int gameplayDataSynchroRate,	//this is the number of frames between each flush of synchronization data
							  bool allowJoinInProgress, 
							  bool allowHostMigration, 
							  EventHandler<GamerJoinedEventArgs> gamerJoined,
							  EventHandler<GamerLeftEventArgs> gamerLeft,
							  EventHandler<NetworkSessionEndedEventArgs> sessionEnded,
							  CallbackCreatedOrJoined cbCreatedOrJoined,
							  ProcessPacketsCB processPacketsCB,
							  P2PSendSynchroCB p2pSendSynchroCB)
			{
				SessionType = type;
				MaxNetworkPlayers = maxNetworkPlayers;
				GamerJoined = gamerJoined;
				GamerLeft = gamerLeft;
				SessionEnded = sessionEnded;
				callbackCreatedOrJoined = cbCreatedOrJoined;
				AllowJoinInProgress = allowJoinInProgress;
				AllowHostMigration = allowHostMigration;

				//create the 'component' that updates the session (receives/sends packets)
				new AutoUpdater(processPacketsCB, p2pSendSynchroCB, gameplayDataSynchroRate);
			}

			public static bool AllowOnlineSessions(PlayerIndex pIndex)
			{
				return AllowOnlineSessions(pIndex, false);
			}

			public static bool AllowOnlineSessions(PlayerIndex pIndex, bool allowGuest)
			{
				try
				{
					SignedInGamer	player = null;
					// Stops at the first signed-in gamer on the requested controller.
					for (int i = 0; ((player == null) && (i < Gamer.SignedInGamers.Count)); i++)
					{
						if (Gamer.SignedInGamers[i].PlayerIndex == pIndex)
						{
							player = Gamer.SignedInGamers[i];
						}
					}

					// Guests are refused unless allowGuest is true.
					return ((player != null)
						&& player.IsSignedInToLive
						&& (player.Privileges != null)
						&& player.Privileges.AllowOnlineSessions
						&& (allowGuest || !player.IsGuest));
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					return false;
				}
			}

			public static bool AllowOnlineCommunication(PlayerIndex pIndex)
			{
				try
				{
					SignedInGamer	player = null;
					for (int i = 0; ((player == null) && (i < Gamer.SignedInGamers.Count)); i++)
					{
						if (Gamer.SignedInGamers[i].PlayerIndex == pIndex)
						{
							player = Gamer.SignedInGamers[i];
						}
					}

					return ((player != null)
						&& player.IsSignedInToLive
						&& (player.Privileges != null)
						&& (player.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked));
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					return false;
				}
			}

			public static bool SessionOK
			{
				get  { return ((session != null) && !session.IsDisposed); }
			}

			public static bool IsHost		//whether this is the host in the server/client relationship
			{
				get
				{
					try
					{
						return (SessionOK && session.IsHost);
					}
					catch (Exception)
					{
						return false;
					}
				}
			}

			public static NetworkGamer Host		//NetworkGamer which represents the host. if we are in the host, we are returned rather than null
			{
				get
				{
					try
					{
						return (SessionOK) ? session.Host : null;
					}
					catch (Exception)
					{
						return null;
					}
				}
			}

			public static GamerCollection<NetworkGamer> AllGamers	//list of all gamers playing the game
			{
				// No SessionOK check here or in IsEveryoneReady, so only read these while a
				// session exists.
				get { return session.AllGamers; }
			}

			public static bool IsEveryoneReady			//every signed in user is in ready state (NetworkGamer.Ready)
			{
				get { return session.IsEveryoneReady; }
			}

			public static LocalNetworkGamer LocalNetworkGamer		//the local NetworkGamer. useful for setting the local player to ready state, etc
			{
				get
				{
					try
					{
						// Only the first local gamer is ever returned.
						return (SessionOK) ? session.LocalGamers[0] : null;	//need to change [0] if ever allowing more than 1 local network gamer
					}
					catch (Exception e)
					{
						Melradex.Utils.DebugOut(e);
						return null;
					}
				}
			}

			//can't hurt to call this as often as possible
			public static void DisposeSession()
			{
				// Dispose only a live session, but always clear both references so the updater
				// stops pumping.
				if (SessionOK)
				{
					session.Dispose();
				}
				session = null;
				AutoUpdater.session = null;
			}

			public static NetworkResult CreateSession()
			{
				try
				{
					// Any previous session is dropped before starting again. StillWorking means
					// the result arrives later through callbackCreatedOrJoined.
					DisposeSession();

					//create a session that will have a callback when completed
					NetworkSession.BeginCreate(SessionType, 1, MaxNetworkPlayers, CallbackCreatedLibrary, callbackCreatedOrJoined);

					return NetworkResult.StillWorking;
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					return NetworkResult.OtherError;
				}
			}

			public static NetworkResult JoinSession()
			{
				try
				{
					DisposeSession();

					//look for available network sessions
					NetworkSession.BeginFind(SessionType, 1, null, CallbackFoundSessionsLibrary, callbackCreatedOrJoined);

					return NetworkResult.StillWorking;
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					return NetworkResult.OtherError;
				}
			}

			private static void CallbackCreatedLibrary(IAsyncResult result)
			{
				// Runs when the async create completes. Any failure, including in
				// HookSessionEvents, is reported as SessionCreateError.
				try
				{
					//returns the newly created session
					session = NetworkSession.EndCreate(result);

					//hook up the events that this session needs
					HookSessionEvents();

					((CallbackCreatedOrJoined)result.AsyncState)(NetworkResult.CreatedOK);
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					((CallbackCreatedOrJoined)result.AsyncState)(NetworkResult.SessionCreateError);
				}
			}

			private static void CallbackFoundSessionsLibrary(IAsyncResult result)
			{
				try
				{
					//a collection of session found
					AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(result);

					//found any at all?
					if (availableSessions.Count == 0)
					{
						// An empty result is disposed here because no session will be joined from
						// it.
						availableSessions.Dispose();

						((CallbackCreatedOrJoined)result.AsyncState)(NetworkResult.NoSession);
					}
					else
					{
						//for poolBilliards, look for a session with exactly one gamer in it
						AvailableNetworkSession foundSession = null;
						// Pool billiards prefers a session with exactly one gamer. When none
						// matches, the first session found is used.
						if (MelradexGame.IsPoolBilliardGame)
						{
							for (int i = 0; (foundSession == null) && (i < availableSessions.Count); i++)
							{
								if (availableSessions[i].CurrentGamerCount == 1)
								{
									foundSession = availableSessions[i];
								}
							}
						}
						if (foundSession == null)
						{
							//just join the first existing session
							foundSession = availableSessions[0];
						}

						//join the session
						NetworkSession.BeginJoin(foundSession, CallbackJoinedLibrary, result.AsyncState);
					}
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					((CallbackCreatedOrJoined)result.AsyncState)(NetworkResult.SessionFindError);
				}
			}

			private static void CallbackJoinedLibrary(IAsyncResult result)
			{
				try
				{
					session = NetworkSession.EndJoin(result);
					HookSessionEvents();

					((CallbackCreatedOrJoined)result.AsyncState)(NetworkResult.JoinedOK);
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					((CallbackCreatedOrJoined)result.AsyncState)(NetworkResult.SessionJoinError);
				}
			}

			private static void SessionEndedLibrary(Object sender, NetworkSessionEndedEventArgs e)
			{
				// Disposed before the user handler runs, so the handler sees SessionOK as false.
				DisposeSession();

				if (SessionEnded != null)
				{
					SessionEnded(sender, e);
				}
			}

			public static InviteAcceptedUserCB InviteAccepted
			{
				set
				{
					InviteAcceptedUser = value;
					// Each assignment adds another subscription. The handler only sets a flag, so
					// a repeat just sets it again.
					NetworkSession.InviteAccepted += InviteAcceptedLibrary;
				}
			}

			public static void JoinInvited()
			{
				try
				{
					// Unlike create and join this call is synchronous, so the callback is invoked
					// directly.
					session = NetworkSession.JoinInvited(1);
					HookSessionEvents();

					callbackCreatedOrJoined(NetworkResult.JoinedOK);
				}
				catch (Exception e)
				{
					Melradex.Utils.DebugOut(e);
					callbackCreatedOrJoined(NetworkResult.SessionJoinError);
				}
			}

			public static bool InvitePending
			{
				get	{ return InviteReceived; }
			}

			static void InviteAcceptedLibrary(Object sender, InviteAcceptedEventArgs e)
			{
				// Invites to the session already joined are ignored.
				if (!e.IsCurrentSession)
				{
					InviteReceived = true;
				}
			}

			//whenever a new session is created, the various events need to be hooked up
			static void HookSessionEvents()
			{
				// These settings are reapplied to every new session, whether created, found or
				// invited.
				session.AllowJoinInProgress = AllowJoinInProgress;
				session.AllowHostMigration = AllowHostMigration;

				session.GamerJoined += GamerJoined;
				session.GamerLeft += GamerLeft;
				session.SessionEnded += SessionEndedLibrary;

				// From here the updater pumps this session each frame.
				AutoUpdater.session = session;
			}
		}
	}
}
