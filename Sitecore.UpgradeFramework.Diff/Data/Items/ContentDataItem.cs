/*
 * Parses one serialized content item with SyncItem.ReadItem and exposes its ID, path, database and
 * parent. The item is parsed either at once from a supplied stream, or lazily from the file at
 * ItemPath on first access. Adding or deleting the item yields one add or delete command. An
 * update against another content item yields a delete plus an add when the IDs differ, or a single
 * change command when it finds differences. When the base comparison ties, sorting falls back to
 * the item ID.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Sitecore.Diagnostics;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Data.Items
{
    public class ContentDataItem : DataItem
    {
        #region Constructors
        public ContentDataItem(string rootPath, string relatedPath, string name)
            : base(rootPath, relatedPath, name) 
        {
        }

        /// <summary>
        /// Parses the item during construction, so the stream must hold serialized item text.
        /// Reading starts from the beginning only when the stream can seek; otherwise it starts
        /// from the current position. Disposing the StreamReader also closes the stream, so the
        /// caller cannot use it afterwards.
        /// </summary>
        public ContentDataItem(string rootPath, string relatedPath, string name, Stream stream)
            : this(rootPath, relatedPath, name) 
        {
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
            using (StreamReader reader = new StreamReader(stream))
            {
                item = Sitecore.Data.Serialization.ObjectModel.SyncItem.ReadItem(new Sitecore.Data.Serialization.ObjectModel.Tokenizer(reader));
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Parsed item: set by the stream constructor, or filled by the first GetItem call; null
        /// until then.
        /// </summary>
        private Sitecore.Data.Serialization.ObjectModel.SyncItem item;
        #endregion

        #region Properties

        internal Sitecore.Data.Serialization.ObjectModel.SyncItem Item
        {
            get { return GetItem(); }
        }
        /// <summary>
        /// This property and the three below return an empty string rather than null when GetItem
        /// yields no item.
        /// </summary>
        public string ItemID
        {
            get 
            { 
                if (GetItem() != null)
                {
                    return GetItem().ID;
                }
                return string.Empty;
            }
        }
        public string Path
        {
            get 
            {
                if (GetItem() != null)
                {
                    return GetItem().ItemPath;
                }
                return string.Empty;
            }
        }
        public string DatabaseName
        {
            get 
            { 
                if (GetItem() != null)
                {
                    return GetItem().DatabaseName;
                }
                return string.Empty;
            }
        }

        public string ParentID
        {
            get 
            {
                if (GetItem() != null)
                {
                    return GetItem().ParentID;
                }
                return string.Empty;
            }
        }
        #endregion

        #region Override methods
        #region Command producers
        public override IList<ICommand> GenerateAddCommand()
        {
            List<ICommand> list = new List<ICommand>();
            list.Add(new AddItemCommand(this));
            return list;
        }
        public override IList<ICommand> GenerateDeleteCommand()
        {
            List<ICommand> list = new List<ICommand>();
            list.Add(new DeleteItemCommand(this));
            return list;
        }
        /// <summary>
        /// Compares this item with the given one, which must also be a ContentDataItem or the
        /// assertion fails.
        /// </summary>
        public override IList<ICommand> GenerateUpdateCommand(IDataItem dataItem)
        {
            List<ICommand> list = new List<ICommand>();
            Assert.IsTrue(dataItem is ContentDataItem, "Incorrect item type. Probably problem with engine");
            ContentDataItem item = dataItem as ContentDataItem;
            Assert.IsNotNull(item, "DataItem");
            // if id is different new item with the same name was created
            if (string.Compare(this.ItemID, item.ItemID, true) != 0)
            {
                // IDs are compared ignoring case. On a mismatch the result is this item's delete
                // command followed by the other item's add command, in that order, and no change
                // command is produced.
                list.AddRange(this.GenerateDeleteCommand());
                list.AddRange(item.GenerateAddCommand());
                return list;
            }
            // When the IDs match, the change command is kept only if it found a difference, so
            // identical items give an empty list.
            ChangeItemCommand command = new ChangeItemCommand(this, item);
            if (!command.IsEmpty)
            {                
                list.Add(command);
            }
            return list;
        }
        #endregion
        #region Other methods
        /// <summary>
        /// Parses the file at ItemPath the first time it is needed and keeps the result in item, so
        /// later calls reuse it. A missing file raises the exception thrown by StreamReader.
        /// </summary>
        protected virtual Sitecore.Data.Serialization.ObjectModel.SyncItem GetItem()
        {
            if (item == null)
            {
                using (StreamReader reader = new StreamReader(this.ItemPath))
                {
                    item = Sitecore.Data.Serialization.ObjectModel.SyncItem.ReadItem(new Sitecore.Data.Serialization.ObjectModel.Tokenizer(reader));
                }
            }
            return item;
        }

        protected override bool IsDirectory
        {
            get { return false; }
        }

        /// <summary>
        /// Orders by the base comparison first. Only on a tie with another ContentDataItem are the
        /// item IDs compared, using a case-sensitive culture comparison, unlike the
        /// case-insensitive check in GenerateUpdateCommand.
        /// </summary>
        public override int CompareTo(object obj)
        {
            int result = base.CompareTo(obj);
            if (result == 0 && obj is ContentDataItem)
            {
                ContentDataItem item = obj as ContentDataItem;
                return this.ItemID.CompareTo(item.ItemID);
            }
            return result;
        }
        #endregion
        #endregion
    }
}
