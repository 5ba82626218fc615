/*
 * Writes a command as the element that Factory.GetSupportedCommands names for its type and reads one
 * back into a new instance of that type.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    public static class SerializationCommandFactory
    {
        public static SerializationContext GetSerializationContext()
        {
            return new SerializationContext();
        }

        public static void SerializeCommand(ICommand command, XmlWriter writer, SerializationContext context)
        {
            foreach (KeyValuePair<string, ICommand> supported in Factory.Instance.GetSupportedCommands())
            {
                if (supported.Value.GetType() == command.GetType())
                {
                    writer.WriteStartElement(supported.Key);
                    command.Serialize(writer, context);
                    writer.WriteFullEndElement();
                    return;
                }
            }
            throw new NotSupportedException("Command type is not supported: " + command.GetType().FullName);
        }

        /// <summary>
        /// Starts on the command's element and ends on its end element. Returns null, reading nothing,
        /// when the reader is on any other node.
        /// </summary>
        public static ICommand DeserializeCommand(XmlReader reader, SerializationContext context)
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                return null;
            }
            foreach (KeyValuePair<string, ICommand> supported in Factory.Instance.GetSupportedCommands())
            {
                if (string.Compare(supported.Key, reader.Name, true) == 0)
                {
                    ICommand command = (ICommand)Activator.CreateInstance(supported.Value.GetType());
                    command.Load(reader, context);
                    return command;
                }
            }
            return null;
        }
    }
}
