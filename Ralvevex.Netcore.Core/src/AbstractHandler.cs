/*
 * Base for all command handlers: HandleCommand first replaces every nested Command in the payload
 * with its result, depth first, and then passes the rewritten command to the subclass's Process.
 * Nested commands are dispatched through the table of one Handler that these static fields build
 * when the type first initializes.
 */
using System.Collections.Generic;
using Ralvevex.Netcore.Core.Manipulator;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public abstract class AbstractHandler {

        private static readonly Handler handler = new Handler();

        private static readonly Dictionary<CommandType, AbstractHandler> HandlerDict = handler.handlers;

        public static readonly List<IManipulator> manipulators = handler.manipulators;

        internal abstract object Process(Command command);

        /// <summary>
        /// Throws only when the payload has fewer than requiredCount items; extra items are
        /// allowed.
        /// </summary>
        protected static void Validate(Command command, int requiredCount, string name)
        {
            if (command.Payload.Length < requiredCount)
            {
                throw new System.ArgumentException(name + " parameters mismatch");
            }
        }

        public object HandleCommand(Command command) {
            // Optimized routing commands reach Process with their payload untouched, so any nested
            // commands inside them are not resolved here.
            if (command.CommandType == CommandType.OptimizedRoutingCommand) {
                return Process(command);
            }
            Iterate(command);
            return Process(command);
        }

        public void Iterate(Command command)
        {
            for (int i = 0; i < command.Payload.Length; i++)
            {
                if (command.Payload[i] is Command subCommand)
                {
                    // Overwrites the slot in the caller's own payload array. A command type with
                    // no entry yields null from GetValueOrDefault, and the call then throws.
                    command.Payload[i] = HandlerDict.GetValueOrDefault(subCommand.CommandType).HandleCommand(subCommand);
                }
            }
        }
    }
}
