/*
 * Command for a file. It is identified by its relative path plus an ID generated when the command
 * is built. Serialize writes collisionbehavior, path, id and parent in that order, then the
 * subclass content. Load expects the same order, with only collisionbehavior optional. Parent is
 * not stored independently: it is recomputed from EntityPath, so the parent read back from XML is
 * discarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public abstract class BaseFileCommand : BaseCommand
	{
		abstract public override string CommandPrefix
		{
			get;
		}

		abstract public override string Description
		{
			get;
		}

		#region Constructors
		/// <summary>
		/// Leaves fileID and relatedFilePath as empty strings until Load fills them.
		/// </summary>
		public BaseFileCommand()
			: this(null)
		{
		}
		#endregion


		#region Fields
		protected string relatedFilePath = string.Empty;

		protected string fileID = string.Empty;
		#endregion

		#region Constructors
		public BaseFileCommand(FileSystemDataItem item)
			: base(item)
		{
			if (item != null)
			{
				// A new ID on every construction, so two commands built for the same file get
				// different EntityID and EntityPath values.
				this.fileID = Sitecore.Data.ID.NewID.ToString();
				this.relatedFilePath = item.RelatedPath;
			}
		}
		#endregion

		#region Properties
		public string FilePath
		{
			get { return this.relatedFilePath; }
		}

		public override string EntityID
		{
			get { return this.fileID; }
		}

		public override string EntityPath
		{
			// With relatedFilePath "bin/app.config" and fileID "abc", this gives
			// "bin/app.config_abc".
			get { return this.relatedFilePath + "_" + this.fileID; }
		}

		public override string Parent
		{
			get
			{
				// Only forward slashes count: "bin/app.config_abc" gives "bin", while
				// "web.config_abc" or a backslash-only path gives an empty string.
				if (this.EntityPath.IndexOf("/") > -1)
				{
					return this.EntityPath.Substring(0, this.EntityPath.LastIndexOf("/"));
				}
				else
				{
					return string.Empty;
				}
			}
		}
		#endregion

		public override IList<ICommand> GenerateUpdateCommand(ICommand command)
		{
			if (command is BaseFileCommand)
			{
				// Diffs this command's item against the other file command's item; both must be
				// item-backed.
				return this.item.GenerateUpdateCommand((command as BaseFileCommand).item);
			}

			return new List<ICommand>();
		}

		#region Abstract Methods
		#region Command Serialization Methods
		public override void Serialize(XmlWriter writer, SerializationContext context)
		{
			// The element order here must match Load, which reads path, id and parent with
			// ReadStartElement and throws on any other order.
			writer.WriteStartElement("collisionbehavior");

			SerializeCollisionBehavior(writer, context);

			writer.WriteFullEndElement();

			writer.WriteStartElement("path");
			writer.WriteValue(this.relatedFilePath);
			writer.WriteFullEndElement();

			writer.WriteStartElement("id");
			writer.WriteValue(this.fileID);
			writer.WriteFullEndElement();

			writer.WriteStartElement("parent");
			writer.WriteValue(this.Parent);
			writer.WriteFullEndElement();

			SerializeCommand(writer, context);
		}


		public override void Load(XmlReader reader, SerializationContext context)
		{
			// Read moves onto the first child node; if the reader is already at the end, nothing
			// is loaded.
			if (reader.Read())
			{
				if (string.Compare(reader.Name, "collisionbehavior", true) == 0)
				{
					reader.ReadStartElement("collisionbehavior");
					LoadCollisionBehavior(reader, context);
					reader.ReadEndElement();
				}

				reader.ReadStartElement("path");
				this.relatedFilePath = reader.ReadString();
				reader.ReadEndElement();

				reader.ReadStartElement("id");
				this.fileID = reader.ReadString();
				reader.ReadEndElement();

				reader.ReadStartElement("parent");
				// The stored parent is read and dropped, because Parent is always derived from
				// EntityPath.
				reader.ReadString();
				reader.ReadEndElement();

				LoadCommand(reader, context);
			}
		}

		/// <summary>
		/// No extra content by default; subclasses such as ChangeFileCommand write theirs here.
		/// </summary>
		public override void SerializeCommand(XmlWriter writer, SerializationContext context)
		{
		}

		public override void LoadCommand(XmlReader reader, SerializationContext context)
		{
		}
		#endregion

		protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
		{
		}

		protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
		{
		}
		#endregion
	}
}
