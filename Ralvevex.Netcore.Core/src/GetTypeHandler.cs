/*
 * Resolves payload slot 0 to a Type, optionally closes it over generic arguments, and then checks
 * it against the namespace and type allow-lists. Slot 0 may be a full type name searched in every
 * loaded assembly, a Type itself, or any other object whose runtime type is used. Payload items
 * after slot 0 serve only as generic arguments. When either allow-list has entries, the type must
 * pass at least one of them, or the error names both lists.
 */
using System;
using Ralvevex.Netcore.Core.NamespaceCaches;
using Ralvevex.Netcore.Core.TypeCaches;
using Ralvevex.Netcore.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Ralvevex.Netcore.Core {
    internal class GetTypeHandler : AbstractHandler {

        private int requiredParametersCount = 1;

        /// <summary>
        /// Both fields come from the same Instance properties that EnableNamespaceHandler and
        /// EnableTypeHandler add names to.
        /// </summary>
        private NamespacesCache namespaceCache = NamespacesCacheStore.Instance;
        private TypesCache typeCache = TypesCacheStore.Instance;
        
        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                Type type = null;

                // A null slot 0 matches none of the typed cases and falls to the default error.
                switch (command.Payload[0]) {
                    case string typeName:
                        type = getTypeFromName(typeName);
                        break;
                    case Type tp:
                        type = tp;
                        break;
                    case object obj when obj != null:
                        type = obj.GetType();
                        break;
                    default:
                        throw new ArgumentException(string.Format("Cannot get type {0}",
                            command.Payload[0]));
                }

                // Generic arguments are applied only when the resolved type is generic, so
                // "System.Collections.Generic.List`1" plus the Type for int yields List<int>. For
                // a non-generic type the extra items are ignored. A type that is already closed
                // also reports IsGenericType, and MakeGenericType then throws.
                if (type != null && type.IsGenericType && command.Payload.Length > 1) {
                    type = makeGenericType(type, command.Payload.Skip(1).ToArray());
                }

                // A name that no loaded assembly knows leaves type null and ends here.
                if (type == null) {
                    throw new ArgumentException(string.Format("Type {0} not found", command.Payload[0].ToString()));
                }
                // When both allow-lists are empty, every type passes. Once either list has an
                // entry, a type must be allowed by the namespace list or by the type list.
                if (namespaceCache.IsNamespaceCacheEmpty() == false || typeCache.IsTypeCacheEmpty() == false)
                {
                    if (namespaceCache.IsTypeAllowed(type) == false && typeCache.IsTypeAllowed(type) == false)
                    {
                        var allowedNamespaces = String.Join(", ", namespaceCache.GetCachedNamespaces());
                        var allowedTypes = String.Join(", ", typeCache.GetCachedTypes());
                        throw new ArgumentException(string.Format("Type {0} not allowed. \nAllowed namespaces: {1}.\nAllowed types: {2}",
                            type.FullName, allowedNamespaces, allowedTypes));
                    }
                }

                return type;
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Returns the first match in the order the assemblies are listed, or null. The name must
        /// be the full name that Assembly.GetType expects, such as "System.Text.StringBuilder".
        /// </summary>
        private Type getTypeFromName(string typeName) {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                var type = assembly.GetType(typeName);
                if (type != null) {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Every extra payload item must be a Type or the cast throws, and their count must equal
        /// the number of generic parameters or MakeGenericType throws.
        /// </summary>
        private Type makeGenericType(Type type, object[] parameters) {
            var types = new List<Type>();
            for (var i = 0; i < parameters.Length; i++) {
                types.Add((Type)parameters[i]);
            }
            return type.MakeGenericType(types.ToArray());
        }
    }
}
