/*
 * Checks how Interpreter.Execute routes a command by its connection data and target runtime: in
 * memory to a local receiver, over WebSocket to a peer, and to other runtimes through Transmitter,
 * which refuses without activation. It also checks that OptimizedRoutingCommand only writes its
 * route as JSON.
 */
using System;
using System.IO;
using Ralvevex.Netcore.Core;
using Ralvevex.Netcore.Utils.ConnectionData;
using Ralvevex.Stubs;
using Xunit;
using static Ralvevex.Tests.Netcore.Bridge;

namespace Ralvevex.Tests.Netcore
{
    public class InterpreterTests
    {
        private static Command MathMax()
        {
            return Make(CommandType.InvokeStaticMethod, TypeOf("System.Math"), "Max", 3, 7);
        }

        [Fact]
        public void InMemoryExecutionRunsThroughALocalReceiver()
        {
            var reply = new Interpreter().Execute(MathMax(), new InMemoryConnectionData());

            Assert.Equal(CommandType.Value, reply.CommandType);
            Assert.Equal(7, reply.Payload[0]);
        }

        [Fact]
        public void WebSocketExecutionGoesToThePeerAndBack()
        {
            using var peer = new WebSocketPeer();
            var connection = new WsConnectionData(peer.Uri.ToString());

            Assert.Equal(7, new Interpreter().Execute(MathMax(), connection).Payload[0]);
            // Errors raised on the peer come back as Exception replies and are rebuilt like local
            // ones.
            Assert.Contains("Type No.Such.Type not found", Error(new Interpreter().Execute(TypeOf("No.Such.Type"), connection)));
        }

        [Fact]
        public void OtherRuntimesGoThroughTheTransmitterWhichRefusesWithoutALicence()
        {
            var activation = Assert.Throws<Exception>(() => Transmitter.Activate("any key"));
            Assert.Contains("activation refused", activation.Message);

            var jvmCommand = new Command(RuntimeName.Jvm, CommandType.Value, new object[] { 1 });
            // A Jvm command is not handled locally, so Execute hands it to Transmitter and fails
            // because activation was refused.
            var sent = Assert.Throws<Exception>(() => new Interpreter().Execute(jvmCommand, new InMemoryConnectionData()));
            Assert.Contains("not activated", sent.Message);

            var existing = Path.GetTempFileName();
            try
            {
                Assert.Equal(0, Transmitter.SetConfigSource(existing));
            }
            finally
            {
                File.Delete(existing);
            }
            // The file existed for the first call and is deleted before the second, so the same
            // path must now be reported as missing.
            var missing = Assert.Throws<Exception>(() => Transmitter.SetConfigSource(existing));
            Assert.Contains("config source not found: " + existing, missing.Message);
        }

        [Fact]
        public void OptimizedRouteIsWrittenAsJsonWithoutRunningItsCommands()
        {
            var reply = Send(CommandType.OptimizedRoutingCommand, Make(CommandType.InvokeStaticMethod, TypeOf("System.IO.File"), "Delete", "never-run"));

            Assert.Equal(CommandType.Value, reply.CommandType);
            // The reply holds the route's file name without its extension, resolved here against
            // the working directory.
            var path = Path.GetFullPath(reply.Payload[0] + ".json");
            try
            {
                var json = File.ReadAllText(path);
                Assert.Contains("never-run", json);
                Assert.Contains("System.IO.File", json);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
