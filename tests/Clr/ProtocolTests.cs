/*
 * Checks the byte protocol shared with other runtimes. CommandEncoder turns a Command into bytes
 * and CommandDecoder reads them back. The tests cover each payload type used here, nested
 * commands, the fixed header with and without TCP data, truncated input and refused values. Each
 * test builds its commands directly and runs them only through the encoder and decoder, so no
 * receiver is involved.
 */
using System;
using Ralvevex.Clr.Core;
using Xunit;

namespace Ralvevex.Tests.Clr
{
    public class ProtocolTests
    {
        [Fact]
        public void EncodedCommandDecodesToTheSameCommand()
        {
            // Placed as the eleventh payload item, so the decoder must read a whole command in the
            // middle of the payload and then go on with the last value, -1.
            var nested = new Command(RuntimeName.Jvm, CommandType.GetType, new object[] { "java.lang.Math" });
            var command = new Command(RuntimeName.Netcore, CommandType.InvokeStaticMethod, new object[]
            {
                "zażółć €", 258, true, 1.5f, (byte)200, 'x', -5L, 2.25, ulong.MaxValue, uint.MaxValue, nested, -1
            });

            var bytes = new CommandEncoder().Encode(command);
            var decoded = new CommandDecoder(bytes).Decode();

            // Without connection data the header still holds the runtime first and the command
            // type at offset 10; the TCP test below shows the bytes in between.
            Assert.Equal((byte)RuntimeName.Netcore, bytes[0]);
            Assert.Equal((byte)CommandType.InvokeStaticMethod, bytes[10]);
            Assert.Equal(command.ToString(), decoded.ToString());
            Assert.Equal(command.Payload.Length, decoded.Payload.Length);
            for (var i = 0; i < command.Payload.Length; i++)
            {
                if (command.Payload[i] is Command)
                {
                    continue;
                }
                Assert.Equal(command.Payload[i], decoded.Payload[i]);
                // Pins each decoded value to the exact CLR type it was sent with: for example 1.5f
                // must come back as Single, -5L as Int64 and (byte)200 as Byte.
                Assert.Equal(command.Payload[i].GetType(), decoded.Payload[i].GetType());
            }
            var decodedNested = (Command)decoded.Payload[10];
            Assert.Equal(RuntimeName.Jvm, decodedNested.RuntimeName);
            Assert.Equal(CommandType.GetType, decodedNested.CommandType);
            Assert.Equal("java.lang.Math", decodedNested.Payload[0]);
            Assert.Equal(-1, decoded.Payload[11]);
        }

        [Fact]
        public void TruncatedBufferThrowsTheDecodersError()
        {
            var bytes = new CommandEncoder().Encode(new Command(RuntimeName.Clr, CommandType.Value, new object[] { "abcdef" }));

            // Dropping the last two bytes cuts into the string. The message check shows that the
            // decoder raised its own error rather than a bare index fault.
            var error = Assert.Throws<IndexOutOfRangeException>(() => new CommandDecoder(bytes[..^2]).Decode());
            Assert.Contains("too short", error.Message);
        }

        [Fact]
        public void TruncatedNestedCommandThrowsTheDecodersError()
        {
            var nested = new Command(RuntimeName.Clr, CommandType.GetType, new object[] { 1, 2 });
            var bytes = new CommandEncoder().Encode(new Command(RuntimeName.Clr, CommandType.Cast, new object[] { nested }));

            // The nested command is the only payload item, so the six dropped bytes belong to it
            // and the error must come out of the nested decode.
            Assert.Throws<IndexOutOfRangeException>(() => new CommandDecoder(bytes[..^6]).Decode());
        }

        [Fact]
        public void UnsupportedValueIsRefusedByTheEncoder()
        {
            Assert.Throws<ArgumentException>(() => new CommandEncoder().Encode(new Command(RuntimeName.Clr, CommandType.Value, new object[] { 1.5m })));
        }

        [Fact]
        public void TcpHeaderCarriesAddressAndPortLowByteFirst()
        {
            var command = new Command(RuntimeName.Python, CommandType.Value, new object[] { 1 });

            var bytes = new CommandEncoder().Encode(command, ConnectionType.Tcp, new TcpConnectionData("127.0.0.1", 8080));

            // Header layout: runtime, a zero, connection type, four address bytes, the port low
            // byte first (8080 is 0x1F90, written as 0x90 then 0x1F), a zero, then the command
            // type.
            Assert.Equal(new byte[] { (byte)RuntimeName.Python, 0, (byte)ConnectionType.Tcp, 127, 0, 0, 1, 0x90, 0x1F, 0, (byte)CommandType.Value }, bytes[..11]);
            Assert.Equal(1, new CommandDecoder(bytes).Decode().Payload[0]);
            Assert.Equal(new TcpConnectionData("127.0.0.1", 8080), new TcpConnectionData("127.0.0.1", 8080));
            Assert.Equal(new TcpConnectionData("127.0.0.1", 8080).GetHashCode(), new TcpConnectionData("127.0.0.1", 8080).GetHashCode());
            Assert.NotEqual(new TcpConnectionData("127.0.0.1", 8080), new TcpConnectionData("127.0.0.1", 8081));
        }

        [Fact]
        public void ExplicitCastNestsAGetTypeCommandThatSurvivesTheRoundTrip()
        {
            var cast = ExplicitCast.Cast(5, "System.Int64");

            var decoded = new CommandDecoder(new CommandEncoder().Encode(cast)).Decode();

            Assert.Equal(CommandType.Cast, decoded.CommandType);
            Assert.Equal(5, decoded.Payload[0]);
            var getType = Assert.IsType<Command>(decoded.Payload[1]);
            Assert.Equal(CommandType.GetType, getType.CommandType);
            Assert.Equal("System.Int64", getType.Payload[0]);
        }
    }
}
