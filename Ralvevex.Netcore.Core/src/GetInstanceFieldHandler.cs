/*
 * Reads a public field, or failing that a public property, by name from the object in slot 0. When
 * neither exists, it reports every public field and property name of that object's type.
 */
using System;
using System.Reflection;
using System.Text;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    internal class GetInstanceFieldHandler : AbstractHandler {
        private int requiredParametersCount = 2;

        internal override object Process(Command command) {
            if (command.Payload.Length < requiredParametersCount) {
                throw new ArgumentException(GetType().Name + " parameters mismatch");
            }
            var instance = command.Payload[0];
            var fieldName = (string)command.Payload[1];
            try {
                var field = instance.GetType().GetField(fieldName);
                if (field != null) {
                    return field.GetValue(instance);
                }

                var property = instance.GetType().GetProperty(fieldName);
                if (property != null) {
                    return property.GetValue(instance);
                }
                // This throw exists only to reach the handler below, which builds the list of
                // available member names.
                throw new ArgumentException();
            }catch(ArgumentException) {
                var fields = instance.GetType().GetFields();
                var properties = instance.GetType().GetProperties();
                var msg = new StringBuilder(fieldName + " not found in class " + instance.GetType().Name + ". Available fields:\n");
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
