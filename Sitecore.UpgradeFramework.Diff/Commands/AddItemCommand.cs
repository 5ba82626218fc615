/*
 * Records an item that exists only in the updated tree and carries the whole item, with its shared
 * fields and its versions, so the installer can create it. The collision rule is an optional
 * overwriteExisting flag.
 */
using System;
using System.Xml;

using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    /// <summary>
    /// The item is carried whole, so the installer can create it without reading the source
    /// solution.
    /// </summary>
    public class AddItemCommand : BaseItemCommand
    {
        protected static string commandPrefix = "addeditems";

        /// <summary>
        /// Set from the ContentDataItem or by LoadCommand; it is null after the parameterless
        /// constructor until an item element is loaded.
        /// </summary>
        protected SyncItem addedItem;

        #region Public constructors
        public AddItemCommand() : base() { }
        public AddItemCommand(ContentDataItem item)
            : base(item)
        {
            addedItem = item.Item;
        }
        #endregion

        #region Public properties
        public SyncItem AddedItem
        {
            get { return addedItem; }
        }

        public override string CommandPrefix
        {
            get { return commandPrefix; }
        }

        public override string Description
        {
            get
            {
                return String.Format("Item '{0}' ('{1}') has been added to '{2}' database on target solution", ItemID, ItemPath, DatabaseName);
            }
        }
        #endregion

        /// <summary>
        /// Undefined writes nothing, Force is written as true and Skip as false.
        /// </summary>
        protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
        {
            // Ignore also writes nothing. Aliases such as Overwrite or Replace have Force's value
            // and are written as true, while Keep is written as false.
            if (this.CollisionBehavior != CollisionBehavior.Undefined && this.CollisionBehavior != CollisionBehavior.Ignore)
            {
                writer.WriteStartElement("overwriteExisting");
                writer.WriteValue(this.CollisionBehavior == CollisionBehavior.Force);
                writer.WriteFullEndElement();
            }
        }

        protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
        {
            if (String.Compare(reader.Name, "overwriteExisting", true) == 0)
            {
                string value = SerializationUtil.ReadElement("overwriteExisting", reader);
                // Only "true" in any letter case gives Force; every other text, such as "1" or
                // "yes", gives Skip.
                this.CollisionBehavior = String.Compare(value, "true", true) == 0 ? CollisionBehavior.Force : CollisionBehavior.Skip;
            }
        }

        public override void SerializeCommand(XmlWriter writer, SerializationContext context)
        {
            // Writes the complete item, with its fields and versions, through XmlHelper.
            XmlHelper.SerializeItem(addedItem, writer, context);
        }

        public override void LoadCommand(XmlReader reader, SerializationContext context)
        {
            // Only an element named "item", in any case, is read; any other element leaves
            // addedItem unchanged.
            if (String.Compare(reader.Name, "item", true) == 0)
            {
                addedItem = XmlHelper.ReadItem(reader, context);
            }
        }
    }
}
