/*
 * Base for commands on a content item, identified by database name, item ID, item path and parent
 * ID. Serialize and Load share these four values through SerializationContext.Data. The first
 * command to see a missing key writes or reads that element and puts it in the context. Nested
 * commands run during SerializeCommand or LoadCommand find the keys, write nothing and take the
 * values from the context. The adding command removes the keys afterwards. Two helpers turn object
 * pairs into ChangeEntry lists and field lists into field commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;
using Sitecore.Data.Serialization.ObjectModel;
using Sitecore.Reflection;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public abstract class BaseItemCommand : BaseCommand
	{
		#region Fields
		/// <summary>
		/// Filled from the ContentDataItem in the constructor, or by Load when the command is read
		/// back from XML.
		/// </summary>
		protected string databaseName;
		protected string itemID;
		protected string itemPath;
		protected string parentID;
		#endregion

		protected BaseItemCommand()
			: this(null)
		{
		}

		protected BaseItemCommand(ContentDataItem item)
			: base(item)
		{
			if (item != null)
			{
				this.itemID = item.ItemID;
				this.databaseName = item.DatabaseName;
				this.itemPath = item.Path;
				this.parentID = item.ParentID;
			}
		}
		
		#region Properties
		public abstract override string CommandPrefix
		{
			get;
		}
		
		public abstract override string Description
		{
			get;
		}

		public override string Parent
		{
			get { return this.parentID; }
		}

		public string ItemPath
		{
			get { return this.itemPath; }
		}

		public string DatabaseName
		{
			get { return this.databaseName; }
		}

		public string ItemID
		{
			get { return this.itemID; }
		}

		public override string EntityPath
		{
			get 
			{ 
				// Requires ItemPath and ItemID to be non-null. Example: database "master", path "
				// /sitecore/Content/Home/ " and ID "{ABC}" give
				// "master/sitecore/content/home_{abc}"; the database name keeps its case.
				return this.DatabaseName + "/" + this.ItemPath.Trim().ToLower().Trim( new[] { '/' }) + "_" + this.ItemID.Trim().ToLower();
			}
		}

		public override string EntityID
		{
			// Trimmed and lowercased so IDs differing only in case or whitespace compare equal.
			get { return this.ItemID.Trim().ToLower(); }
		}
		#endregion

		#region Abstract Methods
		public abstract override void SerializeCommand(XmlWriter writer, SerializationContext context);

		public abstract override void LoadCommand(XmlReader reader, SerializationContext context);
		#endregion

		#region Virtual Methods
		#region Serialization Methods
		protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
		{
		}

		protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
		{
		}

		public override void Serialize(XmlWriter writer, SerializationContext context)
		{
			// Becomes true once this call has put a key into the context, marking it as the
			// outermost command that must clean up.
			bool needToRemove = false;

			writer.WriteStartElement("collisionbehavior");
			SerializeCollisionBehavior(writer, context);
			writer.WriteFullEndElement();

			// A key already present means an enclosing command has written the database name, so a
			// nested command skips the element.
			if (!context.Data.ContainsKey("databasename"))
			{
				writer.WriteStartElement("databasename");
				writer.WriteValue(this.DatabaseName);
				writer.WriteFullEndElement();

				context.Data.Add("databasename", this.databaseName);
				needToRemove = true;
			}

			if (!context.Data.ContainsKey("itemid"))
			{
				writer.WriteStartElement("itemid");
				writer.WriteValue(this.ItemID);
				writer.WriteFullEndElement();

				context.Data.Add("itemid", this.itemID);
				needToRemove = true;
			}

			if (!context.Data.ContainsKey("itempath"))
			{
				writer.WriteStartElement("itempath");
				writer.WriteValue(this.ItemPath);
				writer.WriteFullEndElement();

				context.Data.Add("itempath", this.itemPath);
				needToRemove = true;
			}

			if (!context.Data.ContainsKey("parent"))
			{
				writer.WriteStartElement("parent");
				writer.WriteValue(this.Parent);
				writer.WriteFullEndElement();

				context.Data.Add("parent", this.parentID);
				needToRemove = true;
			}

			SerializeCommand(writer, context);

			// Cleanup happens after SerializeCommand, so nested commands still see the keys;
			// removing them lets the next sibling command write its own identity.
			if (needToRemove)
			{
				context.Data.Remove("databasename");
				context.Data.Remove("itemid");
				context.Data.Remove("itempath");
				context.Data.Remove("parent");
			}
		}

		public override void Load(XmlReader reader, SerializationContext context)
		{
			bool needToRemove = false;

			// Mirror of Serialize: each element is read only when its key is absent; otherwise the
			// value is taken from the context the enclosing command filled.
			if (reader.Read())
			{
				if (string.Compare(reader.Name, "collisionbehavior", true) == 0)
				{
					reader.ReadStartElement("collisionbehavior");
					LoadCollisionBehavior(reader, context);
					reader.ReadEndElement();
				}

				if (!context.Data.ContainsKey("databasename"))
				{
					reader.ReadStartElement("databasename");
					this.databaseName = reader.ReadString();
					reader.ReadEndElement();

					context.Data.Add("databasename", this.databaseName);
					needToRemove = true;
				}
				else
				{
					// Cast with "as", so a non-string value stored under this key yields null.
					this.databaseName = context.Data["databasename"] as string;
				}

				if (!context.Data.ContainsKey("itemid"))
				{
					reader.ReadStartElement("itemid");
					this.itemID = reader.ReadString();
					reader.ReadEndElement();

					context.Data.Add("itemid", this.itemID);
					needToRemove = true;
				}
				else
				{
					this.itemID = context.Data["itemid"] as string;
				}

				if (!context.Data.ContainsKey("itempath"))
				{
					reader.ReadStartElement("itempath");
					this.itemPath = reader.ReadString();
					reader.ReadEndElement();

					context.Data.Add("itempath", this.itemPath);
					needToRemove = true;
				}
				else
				{
					this.itemPath = context.Data["itempath"] as string;
				}

				if (!context.Data.ContainsKey("parent"))
				{
					reader.ReadStartElement("parent");
					this.parentID = reader.ReadString();
					reader.ReadEndElement();

					context.Data.Add("parent", this.parentID);
					needToRemove = true;
				}
				else
				{
					this.parentID = context.Data["parent"] as string;
				}

				// Nested commands loaded here inherit the four identity values set just above.
				LoadCommand(reader, context);

				if (needToRemove)
				{
					context.Data.Remove("databasename");
					context.Data.Remove("itemid");
					context.Data.Remove("itempath");
					context.Data.Remove("parent");
				}
			}
		}
		#endregion

		/// <summary>
		/// Walks the public properties of the source's runtime type, keeping only string and long
		/// ones, and reads the same-named property on the target. Null values become empty strings.
		/// The comparison is case-sensitive, so source Name "Home" against target "home" produces a
		/// ChangeEntry("Name", "Home", "home").
		/// </summary>
		protected virtual IList<ChangeEntry> InitializeChanges(object source, object target)
		{
			List<ChangeEntry> changes = new List<ChangeEntry>();

			foreach (PropertyInfo info in source.GetType().GetProperties())
			{
				if (info.PropertyType.UnderlyingSystemType == typeof(string) || info.PropertyType.UnderlyingSystemType == typeof(long))
				{
					string sourceValue = ReflectionUtil.GetProperty(source, info.Name) != null ? ReflectionUtil.GetProperty(source, info.Name).ToString() : string.Empty;
					string targetValue = ReflectionUtil.GetProperty(target, info.Name) != null ? ReflectionUtil.GetProperty(target, info.Name).ToString() : string.Empty;
					if (string.Compare(sourceValue, targetValue, false) != 0)
					{
						changes.Add(new ChangeEntry(info.Name, sourceValue, targetValue));
					}
				}
			}

			return changes;
		}

		/// <summary>
		/// Fields are keyed by trimmed, lowercased FieldID, and a duplicate ID in targetFields
		/// makes Dictionary.Add throw. For source {A, B} and target {B, C}, the result is a
		/// DeleteFieldCommand for A, a ChangeFieldCommand for B only if it has changes, and an
		/// AddFieldCommand for C. Language and version are set only when both are non-empty.
		/// </summary>
		protected static IList<ICommand> GetFieldCommands(ContentDataItem sourceItem,
			ContentDataItem targetItem, IList<SyncField> sourceFields,
			IList<SyncField> targetFields, string language, string version)
		{
			List<ICommand> deltaCommands = new List<ICommand>();

			Dictionary<string, SyncField> targetList = new Dictionary<string, SyncField>();

			foreach (SyncField targetField in targetFields)
			{
				targetList.Add(targetField.FieldID.Trim().ToLower(), targetField);
			}

			foreach (SyncField sourceField in sourceFields)
			{
				if (targetList.ContainsKey(sourceField.FieldID.Trim().ToLower()))
				{
					ChangeFieldCommand cfcommand = new ChangeFieldCommand(targetItem,
						sourceField, targetList[sourceField.FieldID.Trim().ToLower()]);

					if (cfcommand.HasChanges)
					{
						if (!string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(version))
						{
							cfcommand.Language = language;
							cfcommand.Version = version;
						}

						deltaCommands.Add(cfcommand);
					}

					// Matched keys are dropped so that the final loop sees only the fields present
					// on the target alone.
					targetList.Remove(sourceField.FieldID.Trim().ToLower());
				}
				else
				{
					DeleteFieldCommand dfcommand = new DeleteFieldCommand(targetItem, sourceField);

					if (!string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(version))
					{
						dfcommand.Language = language;
						dfcommand.Version = version;
					}

					deltaCommands.Add(dfcommand);
				}
			}


			foreach (string key in targetList.Keys)
			{
				SyncField targetField = targetList[key];

				AddFieldCommand afcommand = new AddFieldCommand(targetItem, targetField);

				if (!string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(version))
				{
					afcommand.Language = language;
					afcommand.Version = version;
				}

				deltaCommands.Add(afcommand);
			}

			return deltaCommands;
		}

		/// <summary>
		/// Same shape as the file variant: only another item command is diffed, and any other kind
		/// yields an empty list.
		/// </summary>
		public override IList<ICommand> GenerateUpdateCommand(ICommand command)
		{
			if (command is BaseItemCommand)
			{
				return this.item.GenerateUpdateCommand((command as BaseItemCommand).item);
			}

			return new List<ICommand>();
		}
		#endregion
	}
}
