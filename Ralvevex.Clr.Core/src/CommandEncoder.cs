/*
 * Serializes a Command and every nested Command into the byte layout that CommandDecoder reads.
 * Encode first writes an 11-byte header: runtime name, runtime version, connection type, six
 * connection bytes (zeros for in-memory), a zero byte and the command type. It then walks the
 * payload depth-first with an explicit stack and appends each value through TypeEncoder. A nested
 * command's header is followed at once by its own payload, before the parent's remaining
 * arguments. The instance keeps buffer and stack as fields, and Encode resets both at the start of
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvevex.Clr.Utils;

namespace Ralvevex.Clr.Core {
    public class CommandEncoder {
        private byte[] buffer = new byte[0];
        private byte[] encodedTcp = new byte[0];
        /// <summary>
        /// Commands whose remaining arguments still have to be written; the top one is the command
        /// being written now.
        /// </summary>
        private Stack<Command> stack = new Stack<Command>();
        private Command command;

        public byte[] Encode(Command command, ConnectionType connectionType = ConnectionType.InMemory, TcpConnectionData tcpConnectionData = null, byte runtimeVersion = 0) {

            buffer = new byte[0];
            stack.Clear();

            if (connectionType == ConnectionType.InMemory) {
                buffer = new byte[] {
                    (byte) command.RuntimeName,
                    runtimeVersion,
                    (byte) connectionType,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    (byte) command.CommandType
                };
            }
            else {
                this.encodedTcp = new byte[0];

                // This branch reaches the same 11 bytes as the in-memory branch: 2 bytes here, 7
                // from EncodeTcpConnectionData, then the zero byte and the command type.
                buffer = new byte[] {(byte) command.RuntimeName, runtimeVersion};
                EncodeTcpConnectionData(connectionType, tcpConnectionData);

                InsertIntoBuffer(encodedTcp);
                InsertIntoBuffer(new byte[] {0, (byte) command.CommandType});
            }

            stack.Push(command);
            // The root command's payload count is not written; the decoder reads top-level values
            // until the buffer ends.
            EncodeRecursively();

            return buffer;
        }

        private void EncodeRecursively() {
            if (stack.Count == 0) {
                return;
            }

            command = stack.Pop();

            // The remainder is pushed before the first argument is handled, so a nested command
            // pushed next sits above it and its whole payload is written first. Example: A[1,
            // B["x"], true] writes 1, then B's header, then "x", then true.
            stack.Push(command.DropFirstPayloadArg());

            if (command.Payload.Length != 0) {
                var type = command.Payload[0].GetType();

                if (command.Payload[0] is Command) {
                    {
                        InsertIntoBuffer(TypeEncoder.EncodeCommand(command.Payload[0] as Command));
                        stack.Push(command.Payload[0] as Command);
                    }
                }
                else {
                    byte[] encodedArg = TypeEncoder.EncodePrimitive(command.Payload[0]);
                    InsertIntoBuffer(encodedArg);
                }
            }
            else {
                // Drops the finished empty command so that the parent's remainder below it comes
                // next.
                stack.Pop();
            }

            // Recurses once for each value written and once for each finished command, so the call
            // depth grows with the total number of values.
            EncodeRecursively();
        }

        private void InsertIntoBuffer(byte[] arg) {
            // Each insertion copies the whole buffer into a new array.
            buffer = buffer.Concat(arg).ToArray();
        }

        private void InsertIntoTcp(byte[] arg) {
            encodedTcp = encodedTcp.Concat(arg).ToArray();
        }

        private void EncodeTcpConnectionData(ConnectionType connectionType, TcpConnectionData tcpConnectionData) {
            encodedTcp = new byte[0];
            InsertIntoTcp(new byte[] {(byte) connectionType});
            if (ConnectionType.Tcp.Equals(connectionType) && tcpConnectionData != null) {
                string[] ipComponents = tcpConnectionData.Hostname.Split('.');
                byte[] ipComponentsBytes = new byte[4];

                int counter = 0;
                foreach(string ipComponent in ipComponents) {
                    ipComponentsBytes[counter] = (byte) int.Parse(ipComponent);
                    counter++;
                };

                InsertIntoTcp(ipComponentsBytes);
                // The port is stored low byte first: 8080 (0x1F90) gives 0x90, 0x1F.
                InsertIntoTcp(new byte[] {(byte) tcpConnectionData.Port, (byte) ((tcpConnectionData.Port >> 8) & 255)});
            }
            else {
                // Other connection types, or missing data, get six zero bytes so the header length
                // stays fixed.
                InsertIntoTcp(new byte[] {
                    0,
                    0,
                    0,
                    0,
                    0,
                    0
                });
            }
        }
    }
}
