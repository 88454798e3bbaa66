/*
 * Moves commands between this process and a runtime in both directions. Execute wraps an outgoing
 * command with a plugin payload when plugins are registered for its runtime context, serializes
 * it, picks a transport from the connection data and returns the deserialized response. Process
 * deserializes received bytes, hands the command to Handler.HandleCommand and returns its answer.
 * With debug on, each command is printed and passed to MessageHelper for Application Insights.
 */
using System;
using System.Threading.Tasks;
using Ralvevex.Netcore.Core.Handlers;
using Ralvevex.Netcore.Core.PluginInjection;
using Ralvevex.Netcore.Core.Protocol;
using Ralvevex.Netcore.Core.WebSocketClient;
using Ralvevex.Netcore.Plugins.Registries;
using Ralvevex.Netcore.Utils;
using Ralvevex.Netcore.Utils.ConnectionData;
using Ralvevex.Netcore.Utils.Settings;

namespace Ralvevex.Netcore.Core.Interpreters;

/*
 * In InProcess mode interpreter calls runtime directly.
 */
public static class Interpreter
{
    /// <summary>
    /// Read once when the class initializes, so later changes to the setting have no effect in this
    /// process.
    /// </summary>
    private static readonly bool _debugMode = GlobalSettingsStore.IsDebug();

    public static Command Execute(Guid runtimeContextId, Command command, ConnectionData connectionData)
    {
        if (PluginRegistry.ArePluginsRegistredForRuntime(runtimeContextId))
        {
            var pluginsPayload = PluginPayloadBuilder.BuildPluginsPayload(runtimeContextId);
            // The original command becomes the second payload item, after the JSON plugin payload.
            // The runtime name is kept, so the routing below is unchanged.
            command = new Command(command.RuntimeName, CommandType.Plugin, new dynamic[] {pluginsPayload , command});
        }
        
        if(_debugMode) Debug("SentCommand", command.ToString());
        
        var serializedCommand = CommandSerializer.Serialize(command, connectionData);

        byte[] serializedResponse;
        // WebSocket is checked first, so a CLR command over a Ws connection is still sent by
        // WebSocket and not in-process.
        if (connectionData.ConnectionType == ConnectionType.Ws)
        {
            serializedResponse = WebSocketClient.WebSocketClient.SendMessage(new Uri(connectionData.Hostname), serializedCommand);
        } 
        else if (command.RuntimeName == RuntimeName.Clr && connectionData.ConnectionType == ConnectionType.SmInproc)
        {
            serializedResponse = Receiver.SendCommand(serializedCommand);
        }
        else
        {
            serializedResponse = Transmitter.SendCommand(serializedCommand);
        }

        var result = CommandDeserializer.Deserialize(serializedResponse);
        
        if(_debugMode) Debug("ResponseCommand", result.ToString());
        
        return result;
    }

    public static Command Process(byte[] byteArray)
    {
        var receivedCommand = CommandDeserializer.Deserialize(byteArray);
        
        if(_debugMode) Debug("ReceivedCommand", receivedCommand.ToString());
        
        var handledCommand = Handler.HandleCommand(receivedCommand);

        if(_debugMode) Debug("ResponseCommand",handledCommand.ToString());
        return handledCommand;
    }

    private static bool IsPluginRequiredForCommand(CommandType commandType)
    {
        // The five listed command types need no plugin; every other type returns true.
        if(commandType is CommandType.Length or CommandType.GetValueFromArray or CommandType.Value or CommandType.Set or CommandType.Reference)
        {
            return false;
        }
        return true;
    }

    private static void Debug(string message, string details)
    {
        Console.WriteLine($"{message}: {details}");
        // the 'async/await' keywords aren't used here as we don't want to block calling thread
        // if this command is executed before command is sent to the client
        MessageHelper.GetInstance()
            .SendMessageToAppInsights(message, details)
            .ContinueWith(t =>
            {
                // This continuation runs only when the telemetry send fails. It logs the error to
                // the console, so the failure never reaches the caller.
                if (t.Exception != null)
                {
                    Console.WriteLine($"Exception thrown {t.Exception.Message}. Inner exception: {t.Exception.InnerException}");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
    }
}
