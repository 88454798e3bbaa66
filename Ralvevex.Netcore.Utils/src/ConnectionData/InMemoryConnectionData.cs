/*
 * Fixes the connection type to InMemory and leaves the hostname empty.
 */
namespace Ralvevex.Netcore.Utils.ConnectionData
{
    public class InMemoryConnectionData : ConnectionData
    {
        public InMemoryConnectionData() : base(ConnectionType.InMemory, "")
        {
        }
    }
}
