/*
 * Fixes the connection type to Websocket and stores the hostname the caller gives, unchanged.
 */
namespace Ralvevex.Netcore.Utils.ConnectionData
{
    public class WsConnectionData : ConnectionData
    {
        /// <param name="hostname">The peer's ws:// URI.</param>
        public WsConnectionData(string hostname) : base(ConnectionType.Websocket, hostname)
        {
        }
    }
}
