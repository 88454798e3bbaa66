/*
 * Writes payload slot 2 into an array, list or dictionary at the index or key held in slot 1, then
 * returns 0.
 */
using System;
using System.Collections;
using System.Linq;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    public class ArraySetItemHandler : AbstractHandler {
        private int requiredParametersCount = 3;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                var value = command.Payload[2];

                switch (command.Payload[0])
                {
                    case Array ary:
                    {
                        var indexes = new int[] { };

                        // Slot 1 is either an array of indexes for a multi-dimensional element or
                        // a single int. Unlike the getter, trailing payload items are never read
                        // as indexes. For example, [int[3,4], new[]{2,1}, 7] sets element [2,1] to
                        // 7.
                        if (command.Payload[1] is Array a)
                        {
                            indexes = a.Cast<int>().ToArray();
                        }
                        else
                        {
                            indexes = new []{ (int) command.Payload[1] };
                        }

                        ary.SetValue(value, indexes);
                        break;
                    }
                    case IList l:
                    {
                        var ind = (int)command.Payload[1];
                        l[ind] = value;
                        break;
                    }
                    case IDictionary d:
                    {
                        var key = command.Payload[1];
                        // Assigning through the dictionary indexer adds the key when it is absent
                        // and replaces the value when it is present.
                        d[key] = value;
                        break;
                    }
                    default:
                        throw new ArgumentException(string.Format("Cannot set element of {0}",
                            command.Payload[0].ToString()));
                }

                // Setting has no result of its own, so 0 is returned as the reply.
                return 0;
            } catch {
                throw;
            }
        }
    }
}
