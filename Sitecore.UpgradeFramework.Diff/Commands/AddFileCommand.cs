/*
 * Serialization writes a file element, inline as base64 or as a relative path with a copy under
 * filesRootPath, and then a hashCode element. LoadCommand reads them back in that order. Creating
 * the command from a FileSystemDataItem opens the file on disk and keeps that stream as the
 * content. Loading replaces it with the stream that FileUtils.ReadFile returns.
 */
using System.IO;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	/// <summary>
	/// A file that exists only in the updated tree, with its content. As for changed files, the
	/// content is written inline as base64, or below filesRootPath when the context names one.
	/// </summary>
	public class AddFileCommand : BaseFileCommand
	{
		#region Fields
		/// <summary>
		/// Passed to FileUtils.ReadFile as the buffer size used when the content is read back.
		/// </summary>
		private static readonly int bufferSize = 1000;
		protected static string commandPrefix = "addedfiles";

		protected Stream stream;
		protected string hashCode = string.Empty;
		#endregion

		#region Constructors
		public AddFileCommand()
		{
		}

		public AddFileCommand(FileSystemDataItem item)
			: base(item)
		{
			this.hashCode = item.HashCode;
			// FileShare.ReadWrite lets the file be opened here even while another process has it
			// open for writing.
			this.stream = new FileStream(item.ItemPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}
		#endregion

		#region Properties
		public Stream File
		{
			get { return this.stream; }
		}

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
			get { return string.Format("The file '{0}' has been added.", this.FilePath); }
		}
		#endregion

		public override void SerializeCommand(XmlWriter writer, SerializationContext context)
		{
			// The same key is read in LoadCommand, so serialization and loading must be given the
			// same context data to agree on the layout.
			string directory = context.Data.ContainsKey("filesRootPath") ? context.Data["filesRootPath"].ToString() : string.Empty;

			writer.WriteStartElement("file");
			if (string.IsNullOrEmpty(directory))
			{
				// The whole file is read into one array sized to the stream's length.
				byte[] content = new byte[this.stream.Length];
				// Rewinds first, so the full content is written even if the stream was read
				// before.
				this.stream.Seek(0, SeekOrigin.Begin);
				this.stream.Read(content, 0, content.Length);
				writer.WriteBase64(content, 0, content.Length);
			}
			else
			{
				// The relative path is written as the element's text, so the loader can find the
				// copy.
				writer.WriteValue(this.relatedFilePath);
				// The leading separators are trimmed because Path.Combine returns a rooted second
				// path unchanged: "pkg" with "/bin/x.dll" would give "/bin/x.dll", while after
				// trimming it gives "pkg/bin/x.dll".
				FileUtils.SerializeFile(this.stream, Path.Combine(directory, this.relatedFilePath.TrimStart('\\', '/')));
			}
			writer.WriteFullEndElement();

			SerializationUtil.WriteElement("hashCode", this.hashCode, writer);
		}

		public override void LoadCommand(XmlReader reader, SerializationContext context)
		{
			string directory = context.Data.ContainsKey("filesRootPath") ? context.Data["filesRootPath"].ToString() : string.Empty;

			this.stream = FileUtils.ReadFile(directory, bufferSize, reader);
			this.hashCode = SerializationUtil.ReadElement("hashCode", reader);
		}
	}
}
