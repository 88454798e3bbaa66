/*
 * Reads a public static field or property by name from the Type in slot 0, passing null as the
 * instance. When neither exists, it lists that type's public fields and properties.
 */
using System;
using System.Reflection;
using System.Text;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    internal class GetStaticFieldHandler : AbstractHandler {
        private int requiredParametersCount = 2;

        internal override object Process(Command command) {
            if (command.Payload.Length < requiredParametersCount) {
                throw new ArgumentException(GetType().Name + " parameters mismatch");
            }
            var type = (Type)command.Payload[0];
            var fieldName = (string)command.Payload[1];
            try {
                // Without binding flags, GetField and GetProperty also find public instance
                // members. Reading one of those with a null target throws TargetException, which
                // propagates instead of producing the listing.
                var field = type.GetField(fieldName);
                if (field != null) {
                    return field.GetValue(null);
                }

                var property = type.GetProperty(fieldName);
                if (property != null) {
                    return property.GetValue(null);
                }
                throw new ArgumentException();
            } catch(ArgumentException) {
                var fields = type.GetFields();
                var properties = type.GetProperties();
                var msg = new StringBuilder(fieldName + " not found in class " + type.Name + ". Available fields:\n");
                foreach (var field in fields) {
                        msg.AppendLine(field.Name);
                }
                msg.AppendLine("Available properties:");
                foreach (var property in properties) {
                    msg.AppendLine(property.Name);
                }
                throw new ArgumentException(msg.ToString());
            } catch {
                throw;
            }
        }
    }
}
