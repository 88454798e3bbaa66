/*
 * Pairs a hostname with a port and compares instances by both values, so equal pairs hash alike
 * and work as dictionary keys or set members.
 */
using System.Collections.Generic;

namespace Ralvevex.Clr.Utils
{
    public class TcpConnectionData
    {
        public int Port { get; }
        public string Hostname { get; } = "";

        public TcpConnectionData(string hostname, int port)
        {
            this.Hostname = hostname;
            this.Port = port;
        }

        public override string ToString() => Hostname + ":" + Port;

        public override bool Equals(object obj) =>
            obj is TcpConnectionData other && Hostname == other.Hostname && Port == other.Port;

        /// <summary>
        /// Folds a fixed seed, the hostname's hash and the port's hash together; a null hostname
        /// hashes without throwing.
        /// </summary>
        public override int GetHashCode() =>
            (unchecked(593727026 * -1521134295) +
             EqualityComparer<string>.Default.GetHashCode(Hostname)) * -1521134295 + Port.GetHashCode();
    }
}
