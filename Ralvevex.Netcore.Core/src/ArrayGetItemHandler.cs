/*
 * Reads one element from an array, list or dictionary, given a payload of the container followed
 * by an index or key.
 */
using System;
using System.Collections;
using System.Linq;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class ArrayGetItemHandler : AbstractHandler {
        private int requiredParametersCount = 2;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                switch (command.Payload[0])
                {
                    case Array ary:
                    {
                        var indexes = new int[] { };
                        
                        // For arrays, the indexes come either from one array in slot 1 or from
                        // every payload item after the container. For example, [int[3,4], 2, 1]
                        // gives indexes {2, 1} and reads element [2,1]. Each index must be a boxed
                        // int, or Cast throws.
                        if (command.Payload[1] is Array a)
                        {
                            indexes = a.Cast<int>().ToArray();
                        }
                        else
                        {
                            indexes = command.Payload.Skip(1).Cast<int>().ToArray();
                        }
                        return ary.GetValue(indexes);
                    }
                    case IList l:
                    {
                        // Lists take a single int index, and any further payload items are
                        // ignored.
                        var index = (int)command.Payload[1];
                        return l[index];
                    }
                    case IDictionary d:
                    {
                        // The key is passed through without a cast, so a key of any type can be
                        // looked up.
                        var key = command.Payload[1];
                        return d[key];
                    }
                    default:
                        throw new ArgumentException(string.Format("Cannot get element from {0}",
                            command.Payload[0].ToString()));
                }
               
            } catch {
                throw;
            }
        }
    }
}
