/*
 * Records a version that exists only in the source item. Its revision lets the installer see whether
 * the version was edited since.
 */
using System;
using System.Xml;

using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    public class DeleteVersionCommand : BaseItemCommand
    {
        /// <summary>
        /// One static value for all instances, exposed through CommandPrefix.
        /// </summary>
        protected static string commandPrefix = "deletedversions";

        protected string language;
        protected string version;
        protected string revision;

        #region Public constructors
        /// <summary>
        /// Used by SerializationCommandFactory.DeserializeCommand, which creates commands through
        /// Activator.CreateInstance before loading them, and by Factory for its
        /// deleteVersionCommand prototype.
        /// </summary>
        public DeleteVersionCommand() : base() { }
        /// <summary>
        /// Only the version's language, number and revision are kept, not its field values.
        /// </summary>
        public DeleteVersionCommand(ContentDataItem item, SyncVersion version)
            : base(item)
        {
            language = version.Language;
            this.version = version.Version;
            revision = version.Revision;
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

        public string Revision
        {
            get { return revision; }
        }

        public override string CommandPrefix
        {
            get { return commandPrefix; }
        }

        public override string Description
        {
            get
            {
                return String.Format("The version '{0}' in language '{1}' has been deleted from the item '{2}' ('{3}') in database '{4}'", Version, Language, ItemID, ItemPath, DatabaseName);
            }
        }
        #endregion

        /// <summary>
        /// The element order must match LoadCommand, since ReadElement throws when the next element
        /// has another name.
        /// </summary>
        public override void SerializeCommand(XmlWriter writer, SerializationContext context)
        {
            // A null value is written as an empty element and so reads back as an empty string,
            // not null.
            SerializationUtil.WriteElement("language", Language, writer);
            SerializationUtil.WriteElement("version", Version, writer);
            SerializationUtil.WriteElement("revision", Revision, writer);
        }

        public override void LoadCommand(XmlReader reader, SerializationContext context)
        {
            language = SerializationUtil.ReadElement("language", reader);
            version = SerializationUtil.ReadElement("version", reader);
            revision = SerializationUtil.ReadElement("revision", reader);
        }
    }
}
