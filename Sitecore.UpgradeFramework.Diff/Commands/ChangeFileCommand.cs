/*
 * Records a file whose hash differs between source and target, keeping both hashes and a read
 * stream on the target file. SerializeCommand writes the content in one of two ways: as base64
 * inside a file element, or, when the context has filesRootPath, as the relative path with the
 * bytes copied under that directory by FileUtils. LoadCommand restores the stream through
 * FileUtils.ReadFile with the same directory and chunk size, then reads the hashes if present. The
 * collision behavior maps to a skipIfModified flag.
 */
using System;
using System.IO;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public class ChangeFileCommand : BaseFileCommand
	{
		#region Fields
		/// <summary>
		/// Chunk size for the base64 copy loop; it is also passed to FileUtils.ReadFile on load.
		/// </summary>
		private static readonly int bufferSize = 1000;
		protected static string commandPrefix = "changedfiles";

		protected Stream stream;
		private byte[] buffer = new byte[ChangeFileCommand.bufferSize];
		private int readBytes;

		protected string oldHashCode = string.Empty;
		protected string newHashCode = string.Empty;
		#endregion

		public ChangeFileCommand()
		{
		}

		public ChangeFileCommand(FileSystemDataItem source, FileSystemDataItem target)
			: base(target)
		{
			this.oldHashCode = source.HashCode;
			this.newHashCode = target.HashCode;

			// The stream stays open for the life of the command so it can be serialized later;
			// FileShare.ReadWrite lets other handles read and write the file meanwhile.
			this.stream = new FileStream(target.ItemPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// The stream is closed only when the garbage collector finalizes the command, and close
		/// errors are swallowed.
		/// </summary>
		~ChangeFileCommand()
		{
			if (this.stream != null && this.stream.CanRead)
			{
				try
				{
					this.stream.Close();
				}
				catch
				{
				}
			}
		}

		#region Properties
		public Stream File
		{
			get { return this.stream; }
		}

		#region Abstract Methods Overrided
		public override string CommandPrefix
		{
			get { return commandPrefix; }
		}


		public override string Description
		{
			get
			{
				return string.Format("The file '{0}' has been modified.", this.FilePath);
			}
		}
		#endregion

		protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
		{
			// "true" in any case maps to Skip and any other text to Force; if the element is
			// absent, the behavior is left unchanged.
			if (string.Compare(reader.Name, "skipIfModified", true) == 0)
			{
				reader.ReadStartElement("skipIfModified");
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

		protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
		{
			// Skip writes true and Force writes false; Ignore and Undefined write nothing, so a
			// reload leaves the behavior at its initial value.
			if (this.CollisionBehavior != CollisionBehavior.Ignore && this.CollisionBehavior != CollisionBehavior.Undefined)
			{
				writer.WriteStartElement("skipIfModified");
				writer.WriteValue(this.CollisionBehavior == CollisionBehavior.Skip);
				writer.WriteFullEndElement();
			}
		}

		public override void SerializeCommand(XmlWriter writer, SerializationContext context)
		{
			string directory = string.Empty;


			if (context.Data.ContainsKey("filesRootPath"))
			{
				directory = context.Data["filesRootPath"].ToString();
			}

			// Without a stream, neither the content nor the hash elements are written.
			if (this.stream != null)
			{
				if (string.IsNullOrEmpty(directory))
				{
					writer.WriteStartElement("file");

					// Rewinding lets the same command be serialized more than once with the whole
					// file each time.
					this.stream.Seek(0, SeekOrigin.Begin);

					BinaryReader bReader = new BinaryReader(this.stream);

					// Stops after the first short read. A 2500-byte file is read as 1000, 1000 and
					// 500 bytes. A 2000-byte file ends with a read of 0 bytes, which writes
					// nothing.
					do
					{
						this.readBytes = bReader.Read(this.buffer, 0, bufferSize);
						writer.WriteBase64(this.buffer, 0, this.readBytes);
					}
					while (bufferSize <= this.readBytes);

					writer.WriteFullEndElement();
				}
				else
				{
					writer.WriteStartElement("file");
					writer.WriteValue(this.relatedFilePath);
					writer.WriteFullEndElement();

					// The leading separator is trimmed because Path.Combine returns the second
					// path alone when it is rooted.
					FileUtils.SerializeFile(this.stream, Path.Combine(directory, this.relatedFilePath.TrimStart('\\', '/')));
				}

				writer.WriteStartElement("oldHashCode");
				writer.WriteValue(this.oldHashCode);
				writer.WriteFullEndElement();

				writer.WriteStartElement("newHashCode");
				writer.WriteValue(this.newHashCode);
				writer.WriteFullEndElement();
			}
		}

		public override void LoadCommand(XmlReader reader, SerializationContext context)
		{
			string directory = string.Empty;

			if (context.Data.ContainsKey("filesRootPath"))
			{
				directory = context.Data["filesRootPath"].ToString();
			}

			this.stream = FileUtils.ReadFile( directory, bufferSize, reader);

			// The hash elements are optional and matched case-insensitively here, but
			// ReadStartElement then requires the exact name "oldHashCode".
			if (string.Compare(reader.Name, "oldHashcode", true) == 0)
			{
				reader.ReadStartElement("oldHashCode");
				this.oldHashCode = reader.ReadString();
				reader.ReadEndElement();
			}

			if (string.Compare(reader.Name, "newHashcode", true) == 0)
			{
				reader.ReadStartElement("newHashCode");
				this.newHashCode = reader.ReadString();
				reader.ReadEndElement();
			}
		}

		public string OldHashCode
		{
			get { return this.oldHashCode; }
		}

		public string NewHashCode
		{
			get { return this.newHashCode; }
		}
		#endregion
	}
}
