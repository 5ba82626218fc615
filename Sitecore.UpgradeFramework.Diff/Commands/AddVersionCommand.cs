/*
 * Records a version that exists only in the updated item, keeping its language, its number and its
 * full content. In XML it writes language and version elements, followed by the version itself
 * through XmlHelper, and reads them back in that same order. The collision rule is an optional
 * overwriteExisting flag.
 */
using System;
using System.Xml;

using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;

using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    public class AddVersionCommand : BaseItemCommand
    {
        protected static string commandPrefix = "addedversions";

        protected string language;
        protected string version;
        /// <summary>
        /// Full version data used to recreate the version. It may stay null after loading when no
        /// itemversion element follows.
        /// </summary>
        protected SyncVersion syncVersion;


        #region Public constructors
        public AddVersionCommand() : base() { }
        public AddVersionCommand(ContentDataItem item, SyncVersion version)
            : base(item)
        {
            language = version.Language;
            this.version = version.Version;
            this.syncVersion = version;
        }
        #endregion

        #region Public properties

        public string Language
        {
            get { return language; }
        }

        public string Version
        {
            get { return version; }
        }

        public SyncVersion AddedVersion
        {
            get { return syncVersion; }
        }
        public override string CommandPrefix
        {
            get { return commandPrefix; }
        }

        public override string Description
        {
            get
            {
                return String.Format("The version '{0}' in language '{1}' has been added to the item '{2}' ('{3}') in database '{4}'", Version, Language, ItemID, ItemPath, DatabaseName);
            }
        }

        #endregion

        /// <summary>
        /// Undefined writes nothing, Force is written as true and Skip as false.
        /// </summary>
        protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
        {
            if (this.CollisionBehavior != CollisionBehavior.Undefined)
            {
                writer.WriteStartElement("overwriteExisting");
                writer.WriteValue(this.CollisionBehavior == CollisionBehavior.Force);
                writer.WriteFullEndElement();
            }
        }

        protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
        {
            // "true" in any case gives Force and other text gives Skip. With no overwriteExisting
            // element, the current value is left unchanged.
            if (String.Compare(reader.Name, "overwriteExisting", true) == 0)
            {
                reader.ReadStartElement("overwriteExisting");
                string value = reader.ReadString();
                if (String.Compare(value, "true", true) == 0)
                {
                    this.CollisionBehavior = CollisionBehavior.Force;
                }
                else
                {
                    this.CollisionBehavior = CollisionBehavior.Skip;
                }
                reader.ReadEndElement();
            }
        }

        public override void SerializeCommand(XmlWriter writer, SerializationContext context)
        {
            writer.WriteStartElement("language");
            writer.WriteValue(Language);
            writer.WriteFullEndElement();

            writer.WriteStartElement("version");
            writer.WriteValue(Version);
            writer.WriteFullEndElement();

            XmlHelper.SerializeVersion(syncVersion, writer, context);
        }
        /// <summary>
        /// ReadStartElement throws if the reader is not on language and then version, in that
        /// order, so this must mirror SerializeCommand exactly.
        /// </summary>
        public override void LoadCommand(XmlReader reader, SerializationContext context)
        {
            reader.ReadStartElement("language");
            language = reader.ReadString();
            reader.ReadEndElement();

            reader.ReadStartElement("version");
            version = reader.ReadString();
            reader.ReadEndElement();

            // The version content is optional: it is read only when the next element is
            // itemversion, matched ignoring case.
            if (String.Compare(reader.Name, "itemversion", true) == 0)
            {
                syncVersion = XmlHelper.ReadVersion(reader, context);
            }
        }
    }
}
