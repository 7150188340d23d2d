/*
 * Runs a two-player network game over Lidgren as either a server or a client; StartMP or JoinMP
 * picks the mode. Every message is a NetBuffer that starts with an int type code from
 * BWNetMessage, followed by fields written in a fixed order by the matching Send method.
 * BroadcastMyState sends to all clients from the server, or to the server from a client. Each
 * Update drains the incoming queue and passes data and status changes to the registered
 * INetworkUpdate listeners. On the server, a message from one client is also relayed to the other
 * clients, so the server acts as the hub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using System.Net.Sockets;

namespace BrikWars
{
    /// <summary>
    /// Type codes put first in every message. Interpret decodes them into readable text for the
    /// debug log.
    /// </summary>
    public class BWNetMessage
    {
        public const int PlayerID = 1;
        public const int StartGameMsg = 2;
        public const int UnitMove = 3;
        public const int GamePhase = 4;
        public const int AttackResult = 5;
        public const int Rotation = 6;
        public const int EnterExit = 7;
                
        public NetBuffer package;

        public override string ToString()
        {
            return BWNetMessage.Interpret(package);
        }

        /// <summary>
        /// Reads from position 0 and puts the position back to 0 afterwards, so a buffer can be
        /// logged and still be sent or handed on in full. Reads must follow the write order of the
        /// Send method for that type. AttackResult only decodes the four unit numbers, and Rotation
        /// decodes nothing, giving empty text. EnterExit text has no "Type=" prefix. An unknown
        /// code is logged as a hex dump and gives empty text.
        /// </summary>
        public static string Interpret(NetBuffer msg)
        {
            String txt = "";
            msg.Position = 0;
            int type = msg.ReadInt32();
            switch (type)
            {
                case PlayerID:
                    txt += "Type=PID|";
                    txt += "PID=" + msg.ReadInt32();
                    break;
                case StartGameMsg:
                    txt += "Type=Start|";
                    break;
                case UnitMove:
                    txt += "Type=Move|";
                    int player = msg.ReadInt32();
                    int unitnum = msg.ReadInt32();
                    float x = msg.ReadSingle();
                    float y = msg.ReadSingle();
                    float z = msg.ReadSingle();
                    Vector3 pos = new Vector3(x, y, z);
                    txt += "Player=" + player + "|Unit=" + unitnum + "|Pos="+pos;
                    break;
                case GamePhase:
                    txt += "Type=Phase|";
                    int requestingplayer = msg.ReadInt32();
                    String newphase = msg.ReadString();
                    txt += "Player=" + requestingplayer + "|Phase=" + newphase;
                    break;
                case AttackResult:
                    txt += "Type=Attack|";
                    int attackerArmyNum = msg.ReadInt32();
                    int attackerUnitNum = msg.ReadInt32();
                    int defenderArmyNum = msg.ReadInt32();
                    int defenderUnitNum = msg.ReadInt32();
                    txt += attackerArmyNum + "." + attackerUnitNum + "->" + defenderArmyNum + "." + defenderUnitNum;
                    break;
                case EnterExit:
                    int soldierArmyNum = msg.ReadInt32();
                    int soldierUnitNum = msg.ReadInt32();
                    int constructArmyNum = msg.ReadInt32();
                    int constructUnitNum = msg.ReadInt32();
                    bool isEntering = msg.ReadBoolean();
                    txt += soldierArmyNum + "." + soldierUnitNum + "->" + constructArmyNum + "." + constructUnitNum + (isEntering ? " Enter" : " Exit");
                    break;
                case Rotation:
                    break;
                default:
                    DebugLog.Write("Unknown network message:" + BitConverter.ToString(msg.ToArray()));
                    break;
            }
            msg.Position = 0;
            return txt;
        }
    }

    /// <summary>
    /// Client/server networked game
    /// </summary>
    public class Network : BWDrawableGameComponent, INetworkUpdate
    {
        /// <summary>
        /// Maps each client connection to a player number. In this class it is only cleared, when a
        /// server starts.
        /// </summary>
        public Dictionary<NetConnection, int> Players = new Dictionary<NetConnection, int>();

        NetServer server;
        NetClient client;

        public NetworkMode Mode;
        List<INetworkUpdate> listeners = new List<INetworkUpdate>();
        /// <summary>
        /// All traffic uses one reliable, in-order channel, so each receiver gets messages in the
        /// order they were sent.
        /// </summary>
        public const NetChannel channel = NetChannel.ReliableInOrder1;

        /// <summary>
        /// The same configuration serves both modes: the server listens on port 1001 and accepts at
        /// most two connections.
        /// </summary>
        public Network(BrikWars game) : base(game)
        {
            config = new NetConfiguration("BrikWars");
            config.Port = 1001;
            config.MaxConnections = 2;
        }

        protected override void Dispose(bool disposing)
        {
            Shutdown();
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// True only while networking is on and the given player is the local battle's player.
        /// </summary>
        public bool NetworkEnabled(int player) { return this.Mode != NetworkMode.Off && player == BWGame.battle.Player; }
        public void AddListener(INetworkUpdate listener)
        {
            // A listener already registered is not added twice, so it gets each message once.
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public void RemoveListener(INetworkUpdate listener)
        {
            listeners.Remove(listener);
        }

        NetConfiguration config;
        public void StartMP()
        {
            DebugLog.Write("SERVER MODE");
            Mode = NetworkMode.Server;
            server = new NetServer(config);
            server.Start();
            Players.Clear();
        }

        public void JoinMP(string hostname, int port)
        {
            DebugLog.Write("CLIENT MODE");
            Mode = NetworkMode.Client;
            client = new NetClient(config);
            client.Connect(hostname, port);
        }

        /// <summary>
        /// Only shuts down the peers. The references stay set, so Update keeps polling them.
        /// </summary>
        public void Shutdown()
        {
            if (server != null)
                server.Shutdown("");

            if (client != null)
                client.Shutdown("");
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Before StartMP or JoinMP both peers are null, and Update does no network work.
            if (client != null || server != null)
                UpdateNetwork();

            base.Update(gameTime);
        }

        private void UpdateNetwork()
        {
            switch (Mode)
            {
                case NetworkMode.Client:
                    #region CLIENT
                    if (client != null)
                    {
                        // One buffer is reused for each read. Message types other than Data and
                        // StatusChanged are read and dropped.
                        NetBuffer msg = client.CreateBuffer();
                        NetMessageType type;

                        while (client.ReadMessage(msg, out type))
                        {
                            switch (type)
                            {
                                case NetMessageType.Data:
                                    OnMsgFromServer(msg);
                                    break;
                                case NetMessageType.StatusChanged:
                                    ServerStatusChanged(client.Status);
                                    break;
                            }
                        }
                    }
                    #endregion
                    break;

                case NetworkMode.Server:
                    #region SERVER
                    if (server != null)
                    {
                        NetBuffer msg = server.CreateBuffer();
                        NetMessageType type;
                        NetConnection sender;

                        // The loop drains every queued message in the same frame. The sender tells
                        // which client a message or status change came from.
                        while (server.ReadMessage(msg, out type, out sender))
                        {
                            switch (type)
                            {
                                case NetMessageType.Data:
                                    OnMsgFromClient(msg, sender);
                                    break;
                                case NetMessageType.StatusChanged:
                                    ClientStatusChanged(sender);
                                    break;
                            }
                        }
                    }
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Send a message to players
        /// </summary>
        public void BroadcastMyState(NetBuffer msg)
        {
            // With Mode Off nothing is sent and nothing is logged.
            if (Mode == NetworkMode.Server)
            {
                DebugLog.Write("[OUT] Broadcast to all clients:" + BWNetMessage.Interpret(msg));
                server.SendToAll(msg, channel);
            }
            else if (Mode == NetworkMode.Client)
            {
                DebugLog.Write("[OUT] Send to server:" + BWNetMessage.Interpret(msg));
                client.SendMessage(msg, channel);
            }
        }

        public void Send(NetConnection connection, NetBuffer msg)
        {
            // The log line is written in any mode, but the message only goes out in server mode.
            DebugLog.Write("[OUT] Send to client ["+connection.RemoteEndpoint.ToString()+"]:" + BWNetMessage.Interpret(msg));
            if (Mode == NetworkMode.Server)
                server.SendMessage(msg, connection, channel);
        }

        public void SendPID(NetConnection connection, int id)
        {
            // Layout: type code, then the player id as an int.
            NetBuffer msg = new NetBuffer();
            msg.Write(BWNetMessage.PlayerID);
            msg.Write(id);
            DebugLog.Write("   Send PID");
            Send(connection, msg);
        }

        public void SendNewGame(Battle Battle)
        {
            NetBuffer msg = new NetBuffer();
            msg.Write(BWNetMessage.StartGameMsg);
            // Layout: type code, scenario byte length and bytes, army count, then length and bytes
            // for each army. The length prefixes let a receiver split the packed blobs apart.
            byte[] b = Battle.scenario.Pack();
            msg.Write(b.Length);
            msg.Write(b);

            //Army info
            msg.Write(Battle.armies.Count);
            foreach (Army a in Battle.armies)
            {
                b = a.Pack();
                msg.Write(b.Length);
                msg.Write(b);
            }

            BroadcastMyState(msg);
        }

        public void SendMove(BrickGroup unit, Vector3 pos)
        {
            // Layout: type code, army number, unit number, then X, Y and Z of the destination.
            NetBuffer msg = new NetBuffer();
            msg.Write(BWNetMessage.UnitMove);
            msg.Write(unit.ArmyNum);
            msg.Write(unit.UnitNum);
            msg.Write(pos.X);
            msg.Write(pos.Y);
            msg.Write(pos.Z);

            DebugLog.Write("   Send Move - packs move");
            BroadcastMyState(msg);
        }

        public void SendGamePhase(GamePhase phase, int requestingplayer)
        {
            NetBuffer msg = new NetBuffer();
            msg.Write(BWNetMessage.GamePhase);
            msg.Write(requestingplayer);
            // The phase travels as the enum name string of CurrentPhase, after the requesting
            // player.
            msg.Write(phase.CurrentPhase.ToString());
            DebugLog.Write("   Send Game Phase");
            BroadcastMyState(msg);
        }

        public void SendAttackResult(GameRules.AttackResults result)
        {
            NetBuffer msg = new NetBuffer();
            msg.Write(BWNetMessage.AttackResult);          
            msg.Write(result.Attacker.ArmyNum);
            msg.Write(result.Attacker.UnitNum);
            
            msg.Write(result.Defender.ArmyNum);
            msg.Write(result.Defender.UnitNum);

            // -1 marks an attack with no specific mesh. Otherwise the defender is treated as a
            // Construct, and the mesh is sent as its index in that model's mesh list.
            if (result.DefenderMesh == null)
                msg.Write(-1);
            else
            {
                Construct c = (Construct)result.Defender;
                int meshNum = c.ConstructModel.Model.Meshes.IndexOf(result.DefenderMesh);                
                msg.Write(meshNum);
            }

            // The result is sent as its enum name, then the text and the damage. A receiver must
            // read in this order.
            msg.Write(result.Result.ToString());
            msg.Write(result.Text);
            msg.Write(result.Damage);

            DebugLog.Write("   Send attack result");
            BroadcastMyState(msg);
        }

        public void SendRotation(BrickGroup unit, float newRotation, bool isSet)
        {
            NetBuffer msg = new NetBuffer();
            // Layout: type code, army number, unit number, the rotation value, then the isSet
            // flag.
            msg.Write(BWNetMessage.Rotation);
            msg.Write(unit.ArmyNum);
            msg.Write(unit.UnitNum);
            msg.Write(newRotation);
            msg.Write(isSet);

            DebugLog.Write("   Send rotation");
            BroadcastMyState(msg);
        }

        public void SendEnterExit(Minifig unit, Construct construct, bool isEntering)
        {
            NetBuffer msg = new NetBuffer();
            // Layout: type code, soldier army and unit, construct army and unit, then true for
            // entering or false for leaving.
            msg.Write(BWNetMessage.EnterExit);
            msg.Write(unit.ArmyNum);
            msg.Write(unit.UnitNum);
            msg.Write(construct.ArmyNum);
            msg.Write(construct.UnitNum);
            msg.Write(isEntering);

            DebugLog.Write("   Send enter/exit");
            BroadcastMyState(msg);
        }

        /// <summary>
        /// What to do with messages received
        /// </summary>
        public void OnMsgFromServer(NetBuffer msg)
        {
            DebugLog.Write("[IN] From server:"+BWNetMessage.Interpret(msg));
            foreach (INetworkUpdate listener in listeners)
            {
                // The position is reset before each listener, so a listener that reads the buffer
                // does not shift what the next one sees.
                msg.Position = 0;
                listener.OnMsgFromServer(msg);
            }
        }

        public void OnMsgFromClient(NetBuffer msg, NetConnection originator)
        {
            // Listeners get the message first; afterwards it is relayed to every client except the
            // one that sent it. Example: a move from client A is applied on the server, then sent
            // to the other clients, and A does not get its own move back.
            DebugLog.Write("[IN] From client:"+BWNetMessage.Interpret(msg));
            foreach (INetworkUpdate listener in listeners)
            {
                msg.Position = 0;
                listener.OnMsgFromClient(msg, originator);
            }

            DebugLog.Write("[OUT] ReBroadcast to all clients except " + originator.RemoteEndpoint.Address + " :" + BWNetMessage.Interpret(msg));
            // The position goes back to 0 so the relayed copy holds the whole message, after
            // listeners may have read part of it.
            msg.Position = 0;
            server.SendToAll(msg, channel, originator);
        }
        public void ClientStatusChanged(NetConnection client)
        {
            DebugLog.Write("[IN] Client status:" + client.RemoteEndpoint+" "+client.Status);
            foreach (INetworkUpdate listener in listeners)
            {
                // Status changes are only passed on. Listeners decide what a connect or disconnect
                // means.
                listener.ClientStatusChanged(client);
            }
        }

        public void ServerStatusChanged(NetConnectionStatus status)
        {
            DebugLog.Write("[IN] Server status:" + status);
            foreach (INetworkUpdate listener in listeners)
            {
                // On a client the status is that of its one connection to the server.
                listener.ServerStatusChanged(status);
            }
        }
    }
}
