/*
 * A base for connection data: it stores the connection type and hostname given by the subclass
 * constructor, and both are fixed after construction.
 */
namespace Ralvevex.Netcore.Utils.ConnectionData
{
    public abstract class ConnectionData : IConnectionData
    {
        public ConnectionType connectionType { get; }
        public string Hostname { get; }

        protected ConnectionData(ConnectionType connectionType, string hostname)
        {
            this.connectionType = connectionType;
            Hostname = hostname;
        }
    }
}
