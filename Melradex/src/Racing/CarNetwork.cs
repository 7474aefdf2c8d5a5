/*
 * Runs a networked race lobby and race data over an XNA network session; every packet starts with
 * a PacketTypes byte and goes through one shared static writer and reader.
 * RaceSessionStartConfigure resets lobby state, after which clients broadcast their car
 * customisation and peers answer. The host sends race settings that clients apply once, and
 * ProcessPackets drains incoming data on each call. RaceSessionEndConfigure then freezes the ready
 * gamers into a RaceSession sorted by gamer Id, whose order decides which local car slot each
 * gamer drives through LocalCarIdOf.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using NetUtils = Melradex.Networking.Utils;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Melradex.Menus3D;

namespace Melradex.Racing
{
    public class CarNetwork
    {

        readonly static PacketWriter packetWriter = new PacketWriter();
        readonly static PacketReader packetReader = new PacketReader();
        /// <summary>
        /// Raised whenever a new RaceSession is built; nothing here clears it.
        /// </summary>
        public static bool NetGamerIconsMustBeRedrawn = false;

        public enum PacketTypes
        {
            RaceSettings = 0,
            CarCustomistations = 1,
            GameplayData = 2,
            RaceEndRanks = 3
        }

        public static RaceSession CurrentRaceSession = null;
        /// <summary>
        /// Snapshot of ready gamers taken at construction. Every ready gamer's Tag must already
        /// hold a PlayerInfo, because session indices and customisations are written through it.
        /// </summary>
        public class RaceSession
        {
            public readonly List<NetworkGamer> ActivePlayers;
            public readonly int ActivePlayersCount;
            public RaceSession()
            {
                int Index;
                ActivePlayers = new List<NetworkGamer>(NetUtils.MaxNetworkPlayers);
                foreach (NetworkGamer gamer in NetUtils.AllGamers)
                {
                    if (!gamer.IsReady) continue;
                    Index = 0;
                    // Insertion by Id keeps the list sorted, so the same set of ready gamers
                    // always yields the same order and session indices.
                    while (Index < ActivePlayers.Count && ActivePlayers[Index].Id < gamer.Id)
                        Index++;
                    ActivePlayers.Insert(Index, gamer);
                }
                ActivePlayersCount = ActivePlayers.Count;

                for (int i = 0; i < ActivePlayersCount; i++)
                {
                    NetworkGamer networkGamer = ActivePlayers[i];
                    ((PlayerInfo)networkGamer.Tag).IdInRaceSession = i;
                }
                foreach (NetworkGamer networkGamer in ActivePlayers)
                {
                    if (!networkGamer.IsLocal)
                    {
                        // Each remote gamer's customisation goes to the car slot LocalCarIdOf maps
                        // that gamer to; the local car is left alone.
                        Car.Items[LocalCarIdOf(networkGamer)].SetRemoteGamerCustomisation((PlayerInfo)networkGamer.Tag);
                    }
                }
                NetGamerIconsMustBeRedrawn = true;

            }
        }


        public class PlayerInfo
        {
            public readonly float Color;
            public readonly int Number;
            public readonly int Decal;
            /// <summary>
            /// Stays -1 until a RaceSession assigns the gamer's sorted position.
            /// </summary>
            public int IdInRaceSession;
            public PlayerInfo(float Color, int Number, int Decal)
            {
                this.Color = Color;
                this.Number = Number;
                this.Decal = Decal;
                this.IdInRaceSession = -1;
            }
        }

        /// <summary>
        /// Host side: track, difficulty and lap count are each sent as one byte, so values above
        /// 255 wrap. The host marks itself ready after sending, and the method returns false if
        /// anything throws.
        /// </summary>
        public static bool SendRaceSettings()
        {
            try
            {
                packetWriter.Write((byte)PacketTypes.RaceSettings);
                packetWriter.Write((byte)RaceLogic.Instance.SettingRaceTrack.Value);
                packetWriter.Write((byte)RaceLogic.Instance.SettingDifficulty.Value);
                packetWriter.Write((byte)RaceLogic.Instance.SettingLapCount.Value);
                NetUtils.LocalNetworkGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                NetUtils.LocalNetworkGamer.IsReady = true;
                return true;
            }
            catch (Exception e)
            {
                Utils.DebugOut(e);
                return false;
            }
        }
        /// <summary>
        /// The leading flag is true for a broadcast (null recipient) and asks each receiver to
        /// answer directly; direct answers carry false, so the exchange stops after one round.
        /// Colour goes as a float, number and roof decal as bytes, matching the read order in
        /// ProcessPackets.
        /// </summary>
        public static void SendMyCarCustomisations(NetworkGamer recipient)
        {
            try
            {
                packetWriter.Write((byte)PacketTypes.CarCustomistations);
                packetWriter.Write(recipient == null);
                packetWriter.Write(RaceLogic.Instance.SettingPlayerColor().Value);
                packetWriter.Write((byte)RaceLogic.Instance.SettingPlayerNumber().Value);
                packetWriter.Write((byte)RaceLogic.Instance.SettingDecalRoof().Value);
                if (recipient == null)
                    NetUtils.LocalNetworkGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                else
                    NetUtils.LocalNetworkGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, recipient);
            }
            catch (Exception e)
            {
                Utils.DebugOut(e);
            }
        }


        /// <summary>
        /// Sends the player car's state as a GameplayData packet.
        /// </summary>
        public static void P2PSendSynchroCB()
        {
            // Layout after the type byte: position, velocity, forward and up vectors, then steer,
            // throttle and brakes.
            try
            {
                packetWriter.Write((byte)PacketTypes.GameplayData);
                Vector3 carPosition, carVelocity, carForward, carUp;
                Car.PlayerCar0.GetNetworkInfo(out carPosition, out carVelocity, out carForward, out carUp);
                packetWriter.Write(carPosition);
                packetWriter.Write(carVelocity);
                packetWriter.Write(carForward);
                packetWriter.Write(carUp);
                packetWriter.Write(Car.PlayerCar0.WantedInput.Steer);
                packetWriter.Write(Car.PlayerCar0.WantedInput.Throttle);
                packetWriter.Write(Car.PlayerCar0.WantedInput.Brakes);
                NetUtils.LocalNetworkGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
            }
            catch (Exception e)
            {
                Utils.DebugOut(e);
            }
        }


        /// <summary>
        /// Does nothing without a usable session. Reads every waiting packet and skips those from
        /// local gamers. An exception is logged and ends this call, leaving the remaining packets
        /// for the next one.
        /// </summary>
        public static void ProcessPackets()
        {
            if (!NetUtils.SessionOK) return;
            try
            {
                while (NetUtils.LocalNetworkGamer.IsDataAvailable)
                {
                    NetworkGamer networkGamer;
                    NetUtils.LocalNetworkGamer.ReceiveData(packetReader, out networkGamer);
                    if (networkGamer.IsLocal) continue;
                    PacketTypes packetType = (PacketTypes)packetReader.ReadByte();
                    switch (packetType)
                    {
                        case PacketTypes.GameplayData:
                            break;
                        case PacketTypes.RaceSettings:
                            // Settings are applied once per lobby round: the first packet marks
                            // this gamer ready, and later ones are ignored until
                            // RaceSessionStartConfigure clears the flag.
                            if (NetUtils.LocalNetworkGamer.IsReady) break;
                            RaceLogic.Instance.SettingRaceTrack.Value = packetReader.ReadByte();
                            RaceLogic.Instance.SettingDifficulty.Value = packetReader.ReadByte();
                            RaceLogic.Instance.SettingLapCount.Value = packetReader.ReadByte();
                            NetUtils.LocalNetworkGamer.IsReady = true;
                            break;
                        case PacketTypes.CarCustomistations:
                            // A gamer's first customisation is kept and repeats are ignored until
                            // tags are reset; the reply goes only to the sender, and only when it
                            // asked for one.
                            if (networkGamer.Tag != null) break;
                            bool SendMyCarCustomisations_AfterIAmDone = packetReader.ReadBoolean();
                            networkGamer.Tag = new PlayerInfo(packetReader.ReadSingle(), packetReader.ReadByte(), packetReader.ReadByte());
                            if (SendMyCarCustomisations_AfterIAmDone)
                            {
                                SendMyCarCustomisations(networkGamer);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Utils.DebugOut(e);
            }
        }


        public static void RaceSessionStartConfigure(int menuIDHost, int menuIDClient)
        {
            // Resets lobby state, remote customisations included. The host only waits, while a
            // client broadcasts its customisation to start the exchange.
            NetUtils.LocalNetworkGamer.IsReady = false;
            CurrentRaceSession = null;
            foreach (NetworkGamer gamer in NetUtils.AllGamers)
                gamer.Tag = null;
            // Clears customisations on every car slot, including slots no gamer uses.
            for (int i = 0; i < NetUtils.MaxNetworkPlayers; i++)
            {
                Car.Items[i].SetRemoteGamerCustomisation(null);
            }
            if (NetUtils.LocalNetworkGamer.IsHost)
            {
                Menu3DManager.Instance.ChangeFocus(menuIDHost);
            }
            else
            {
                SendMyCarCustomisations(null);
                Menu3DManager.Instance.ChangeFocus(menuIDClient);
            }

            // The local tag is a placeholder so the casts in RaceSession and LocalCarIdOf work for
            // the local gamer; its colour, number and decal are not read here.
            NetUtils.LocalNetworkGamer.Tag = new PlayerInfo(-1f,-1,-1);
        }

        /// <summary>
        /// Must follow the lobby exchange, since every ready gamer needs a PlayerInfo tag by now.
        /// </summary>
        public static void RaceSessionEndConfigure()
        {
            CurrentRaceSession = new RaceSession();
        }


        /// <summary>
        /// Swaps two slots so the local gamer always drives car 0 and the gamer in session slot 0
        /// takes the local gamer's slot; all others keep their index. With the local gamer in slot
        /// 2, slot 0 maps to car 2, slot 2 to car 0, and slots 1 and 3 to themselves. Both tags
        /// must be set and indexed by a RaceSession.
        /// </summary>
        public static int LocalCarIdOf(NetworkGamer networkGamer)
        {
            int gamerIdInRaceSession = ((PlayerInfo)networkGamer.Tag).IdInRaceSession;
            int myIdInRaceSession = ((PlayerInfo)NetUtils.LocalNetworkGamer.Tag).IdInRaceSession;
            if (gamerIdInRaceSession == 0)
                return myIdInRaceSession;
            if (gamerIdInRaceSession == myIdInRaceSession)
                return 0;
            return gamerIdInRaceSession;
        }
    }
}
