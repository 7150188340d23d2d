using Lidgren.Network;

namespace BrikWars
{
    /// <summary>
    /// Provides some structure for classes which need to handle network stuff
    /// </summary>
    public interface INetworkUpdate
    {
        /// <summary>
        /// has to handle the incoming server message
        /// </summary>
        /// <param name="msg">incoming message</param>
        void OnMsgFromServer(NetBuffer msg);
        /// <summary>
        /// handles the incoming client message, while being provided informaton on which client sent this
        /// </summary>
        /// <param name="msg">incoming message</param>
        /// <param name="originator">originating client</param>
        void OnMsgFromClient(NetBuffer msg, NetConnection originator);
        /// <summary>
        /// called by <see cref="NetBase.Update()"/> whenever there are connection changes on the server side
        /// </summary>
        /// <param name="status">new status code of server</param>
        void ServerStatusChanged(NetConnectionStatus status);
        /// <summary>
        /// called by <see cref="NetBase.Update()"/> whenever a client changes connection status on the server side
        /// </summary>
        /// <param name="client">connection descriptor of the client</param>
        void ClientStatusChanged(NetConnection client);
    }
}
