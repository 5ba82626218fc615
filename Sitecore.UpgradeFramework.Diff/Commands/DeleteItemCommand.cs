/*
 * Records an item deleted on the target solution, together with the language, version number and
 * revision of each version the item had. The versions are serialized as an optional versions list.
 * The collision behavior maps to a skipIfHasChildren flag, written and read like the flag in
 * ChangeFileCommand.
 */
using System.Collections.Generic;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public class DeleteItemCommand : BaseItemCommand
	{
		#region Fields
		protected static string commandPrefix = "deleteditems";
		#endregion

		#region Constructors
		public DeleteItemCommand()
			: base()
		{
		}

		/// <summary>
		/// Dereferences item.Item, so the item must be non-null here. The versions list already
		/// exists because field initializers run before the base constructor.
		/// </summary>
		public DeleteItemCommand(ContentDataItem item)
			: base(item)
		{
			foreach (Sitecore.Data.Serialization.ObjectModel.SyncVersion version in item.Item.Versions)
			{
				this.versions.Add(new VersionInfo(version.Language, version.Version, version.Revision));
			}
		}
		#endregion

		#region Delete Entry
		/// <summary>
		/// Plain holder for one version's language, version number and revision, all kept as
		/// strings.
		/// </summary>
		public class VersionInfo
		{
			#region Fields
			public string Language;
			public string Version;
			public string Revision;
			#endregion

			#region Constructors
			public VersionInfo(string language, string version, string revision)
			{
				this.Language = language;
				this.Version = version;
				this.Revision = revision;
			}
			#endregion
		}
		#endregion

		#region Properties
		/// <summary>
		/// Initialized inline so the parameterless path used before LoadCommand also gets an empty
		/// list.
		/// </summary>
		protected List<VersionInfo> versions = new List<VersionInfo>();

		public IList<VersionInfo> Versions
		{
			// Callers get a read-only wrapper; only the constructor and LoadCommand add entries.
			get { return this.versions.AsReadOnly(); }
		}
		#endregion

		#region Abstract Methods Overrided
		public override string CommandPrefix
		{
			get { return commandPrefix; }
		}

		public override string Description
		{
			get
			{
				return string.Format("Item '{0}' ('{1}') has been deleted from '{2}' database on target solution",
					this.ItemID, this.ItemPath, this.DatabaseName);
			}
		}
		#endregion

		#region Command Serialization Methods
		protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
		{
			// Skip writes true and Force writes false; Ignore and Undefined write nothing.
			if (this.CollisionBehavior != CollisionBehavior.Ignore && this.CollisionBehavior != CollisionBehavior.Undefined)
			{
				writer.WriteStartElement("skipIfHasChildren");
				writer.WriteValue(this.CollisionBehavior == CollisionBehavior.Skip);
				writer.WriteFullEndElement();
			}
		}


		protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
		{
			if (string.Compare(reader.Name, "skipIfHasChildren", true) == 0)
			{
				reader.ReadStartElement("skipIfHasChildren");
				string skip = reader.ReadString();
				if (string.Compare(skip, "true", true) == 0)
				{
					this.CollisionBehavior = CollisionBehavior.Skip;
				}
				else
				{
					this.CollisionBehavior = CollisionBehavior.Force;
				}
				reader.ReadEndElement();
			}
		}

		public override void LoadCommand(XmlReader reader, SerializationContext context)
		{
			// An absent versions element leaves the list empty, matching SerializeCommand, which
			// omits the wrapper when there are no versions.
			if (string.Compare(reader.Name, "versions", true) == 0)
			{
				reader.ReadStartElement("versions");

				// Each LoadVersionInfo call consumes one whole version element, so the loop ends
				// once the reader reaches the closing versions tag.
				while (string.Compare(reader.Name, "version", true) == 0)
				{
					VersionInfo version = this.LoadVersionInfo(reader);

					this.versions.Add(version);
				}

				reader.ReadEndElement();
			}
		}

		public override void SerializeCommand(XmlWriter writer, SerializationContext context)
		{
			// The wrapper is written only when there is at least one version, keeping empty
			// deletions free of a versions element.
			if (this.versions.Count > 0)
			{
				writer.WriteStartElement("versions");
			}

			foreach (VersionInfo version in this.versions)
			{
				this.SerializeVersionInfo(version, writer);
			}

			if (this.versions.Count > 0)
			{
				writer.WriteFullEndElement();
			}

		}
		#endregion Command Serialization Methods

		#region Virtual Methods
		#region Command Serialization Virtual Methods
		/// <summary>
		/// Expects language, versionnumber and revision in that order, and throws if they are out
		/// of order; it returns null only when the current node is not a version.
		/// </summary>
		protected virtual VersionInfo LoadVersionInfo(XmlReader reader)
		{
			if (string.Compare(reader.Name, "version", true) == 0)
			{
				reader.ReadStartElement("version");

				reader.ReadStartElement("language");
				string language = reader.ReadString();
				reader.ReadEndElement();

				reader.ReadStartElement("versionnumber");
				string versionNumber = reader.ReadString();
				reader.ReadEndElement();

				reader.ReadStartElement("revision");
				string revision = reader.ReadString();
				reader.ReadEndElement();

				reader.ReadEndElement();

				return new VersionInfo(language, versionNumber, revision);
			}

			return null;
		}

		/// <summary>
		/// Writes the Version field under the element name versionnumber, the name LoadVersionInfo
		/// reads.
		/// </summary>
		protected virtual void SerializeVersionInfo(VersionInfo info, XmlWriter writer)
		{
			writer.WriteStartElement("version");

			writer.WriteStartElement("language");
			writer.WriteValue(info.Language);
			writer.WriteFullEndElement();

			writer.WriteStartElement("versionnumber");
			writer.WriteValue(info.Version);
			writer.WriteFullEndElement();

			writer.WriteStartElement("revision");
			writer.WriteValue(info.Revision);
			writer.WriteFullEndElement();

			writer.WriteFullEndElement();
		}
		#endregion
		#endregion Virtuas Methods
	}
}
