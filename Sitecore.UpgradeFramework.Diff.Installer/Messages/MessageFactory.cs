/*
 * Supplies message templates that are loaded once from an embedded resource whose name ends in
 * "messages.xml". Templates are keyed by message type ID in lower case, so the lookup ignores
 * case. GetMessage loads the templates on first use, clones the template for the requested type,
 * and fills the clone with the given parameters. It throws InvalidDataException for an unknown
 * type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;

namespace Sitecore.UpgradeFramework.Diff.Installer.Messages
{
    public class MessageFactory
    {
        /// <summary>
        /// This is set only after the whole resource has been read. A load that fails part way
        /// therefore leaves it false, and the next call loads again from the start.
        /// </summary>
        static bool isLoaded = false;
        static readonly object lockObj = new object();

        private static Dictionary<string, Message> messages;

        public static Message GetMessage(string messageTypeID, params string[] parameters)
        {
            if (!isLoaded)
            {
                LoadMessages();
            }

            // The ID is lower-cased to match the way the keys were stored. For example,
            // "FieldModifiedMessage" is looked up as "fieldmodifiedmessage".
            if (messages.ContainsKey(messageTypeID.ToLower()))
            {
                // The clone is initialized instead of the cached entry. A null clone is reported
                // as a missing message.
                Message retMsg = messages[messageTypeID.ToLower()].Clone() as Message;
                if (retMsg == null)
                {
                    throw new InvalidDataException(String.Format("Message '{0}' not found.", messageTypeID));
                }
                retMsg.Initialize(parameters);
                return retMsg;
            }
            throw new InvalidDataException(String.Format("Message '{0}' not found.", messageTypeID));
        }

        private static void LoadMessages()
        {
            lock (lockObj)
            {
                // The flag is checked again under the lock, so threads that waited do not load the
                // templates a second time.
                if (!isLoaded)
                {
                    messages = new Dictionary<string, Message>();

                    string[] names = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
                    if (names.Length == 0)
                    {
                        throw new Exception("Cannot find resource file.");
                    }
                    else
                    {
                        string resName = String.Empty;
                        // The first name that ends in "messages.xml", ignoring case, is used. If
                        // no name matches, resName stays empty.
                        foreach (string name in names)
                        {
                            if (name.ToLower().EndsWith("messages.xml"))
                            {
                                resName = name;
                                break;
                            }
                        }

                        Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
                        if (resourceStream == null)
                        {
                            throw new Exception("Cannot find resource file.");
                        }
                        else
                        {
                            XmlReaderSettings settings = new XmlReaderSettings();
                            settings.IgnoreWhitespace = true;
                            settings.CloseInput = true;

                            XmlReader reader = XmlReader.Create(resourceStream, settings);

                            reader.MoveToContent();
                            reader.ReadStartElement("messages");
                            // Message elements are read one after another until the reader stops
                            // on an element with a different name.
                            while (String.Compare(reader.Name, "message", true) == 0)
                            {
                                Message msg = new Message(reader);
                                try
                                {
                                    messages.Add(msg.MessageTypeID.ToLower(), msg);
                                }
                                catch (Exception ex)
                                {
                                    // A duplicate type ID, even one that differs only in case,
                                    // fails Add. The error is rethrown with that ID as its
                                    // message.
                                    throw new Exception(msg.MessageTypeID, ex);
                                }
                            }
                            reader.ReadEndElement();
                            reader.Close();

                            isLoaded = true;
                        }
                    }
                }
            }
        }
    }
}
