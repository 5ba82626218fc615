/*
 * Records a file that exists only in the source tree. The base supplies the path, and this class
 * adds only the file's hash. Serialization writes a single hashCode element and loading reads it
 * back, so no file content travels with the command.
 */
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public class DeleteFileCommand : BaseFileCommand
	{
		#region Fields
		protected static string commandPrefix = "deletedfiles";

		/// <summary>
		/// Hash of the deleted file, so the installer can tell whether it was modified since.
		/// </summary>
		protected string hashCode = string.Empty;
		#endregion

		#region Constructors
		public DeleteFileCommand()
		{
		}

		public DeleteFileCommand(FileSystemDataItem item)
			: base(item)
		{
			// Taken from the data item when the diff is built; it stays empty after the
			// parameterless constructor until LoadCommand runs.
			this.hashCode = item.HashCode;
		}
		#endregion

		#region Properties
		public string HashCode
		{
			get { return this.hashCode; }
		}

		public override string CommandPrefix
		{
			get { return commandPrefix; }
		}

		public override string Description
		{
			get { return string.Format("The file '{0}' has been deleted.", this.FilePath); }
		}
		#endregion

		public override void SerializeCommand(XmlWriter writer, SerializationContext context)
		{
			SerializationUtil.WriteElement("hashCode", this.hashCode, writer);
		}

		public override void LoadCommand(XmlReader reader, SerializationContext context)
		{
			// Reads the same element that SerializeCommand writes, so both must keep the name
			// "hashCode".
			this.hashCode = SerializationUtil.ReadElement("hashCode", reader);
		}
	}
}
