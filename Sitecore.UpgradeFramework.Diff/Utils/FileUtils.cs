/*
 * Moves file content between XML, streams and disk. It reads an embedded or referenced file from
 * an XmlReader into a MemoryStream, hashes a file's bytes and writes a stream to a path. It also
 * maps a file under an application root to the same relative place under another root for backup.
 * Target directories are created before files are written there.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

using Sitecore.IO;

namespace Sitecore.UpgradeFramework.Diff.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Reassigned on every GetHashCode call, so nothing carries over between calls.
        /// </summary>
        private static MD5 hashTransformer;
        /// <summary>
        /// Acts only when the reader is on a file element (name checked ignoring case); otherwise
        /// it returns null without moving the reader. Without baseLocation the element content is
        /// Base64, decoded in chunks of bufferSize bytes. With one, the element text is a path
        /// relative to baseLocation, and that file is copied in. The returned stream is positioned
        /// at 0 and belongs to the caller.
        /// </summary>
        public static MemoryStream ReadFile(string baseLocation, int bufferSize, XmlReader reader)
        {
            byte[] buffer = new byte[bufferSize];
            int bytes = 0;
            MemoryStream stream = null;
            if (string.IsNullOrEmpty(baseLocation))
            {
                if (string.Compare(reader.Name, "file", true) == 0)
                {
                    reader.ReadStartElement("file");
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream = new MemoryStream();
                        using (BinaryWriter writer = new BinaryWriter(ms))
                        {
                            while ((bytes = reader.ReadContentAsBase64(buffer, 0, bufferSize)) > 0)
                            {
                                writer.Write(buffer, 0, bytes);
                            }
                            ms.Seek(0, SeekOrigin.Begin);
                            ms.Flush();
                            StreamUtil.Copy(ms, stream, bufferSize);
                            stream.Seek(0L, SeekOrigin.Begin);
                        }
                    }
                    reader.ReadEndElement();
                }
            }
            else
            {
                if (string.Compare(reader.Name, "file", true) == 0)
                {
                    reader.ReadStartElement("file");
                    string filePath = reader.ReadString();
                    reader.ReadEndElement();
                    string basePath = Path.GetFullPath(baseLocation).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // Leading slashes are trimmed so Path.Combine treats the path as relative, and
                    // the resolved path must lie under the base directory. Example: base C:\data
                    // with "/a/b.bin" reads C:\data\a\b.bin, while "..\x.bin" resolves to C:\x.bin
                    // and throws.
                    string fullPath = Path.GetFullPath(Path.Combine(baseLocation, filePath.TrimStart('\\', '/')));
                    if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("File path is outside the base location: " + filePath);
                    }
                    stream = new MemoryStream();
                    using (FileStream fs = new FileStream(fullPath,
                                     FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        StreamUtil.Copy(fs, stream, bufferSize);
                    }
                    stream.Seek(0L, SeekOrigin.Begin);
                }
            }
            return stream;
        }

        /// <summary>
        /// Returns the Base64 form of the MD5 of the whole file, or an empty string when the file
        /// does not exist. An MD5 digest is 16 bytes, so a result is 24 characters.
        /// </summary>
        public static string GetHashCode(string filePath)
        {
            hashTransformer = MD5.Create();
            hashTransformer.Initialize();
            hashTransformer = new MD5CryptoServiceProvider();
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, buffer.Length);
                hashTransformer.TransformFinalBlock(buffer, 0, buffer.Length);
                return Convert.ToBase64String(hashTransformer.Hash);
            }
        }

        /// <summary>
        /// Creates missing folders, then overwrites location with the whole stream from position 0;
        /// the stream must support Length and Seek.
        /// </summary>
        public static void SerializeFile(Stream stream, string location)
        {
            CreateFolderRecursive(Path.GetDirectoryName(location));
            using (FileStream fileStream = new FileStream(location, FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = new byte[stream.Length];
                stream.Seek(0L, SeekOrigin.Begin);
                stream.Read(buffer, 0, buffer.Length);
                fileStream.Write(buffer, 0, buffer.Length);
            }

        }

        /// <summary>
        /// Rewinds the source so the whole stream is written; FileMode.Create truncates any
        /// existing file.
        /// </summary>
        public static void CreateFile(string path, Stream stream)
        {
            stream.Seek(0L, SeekOrigin.Begin);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Stream fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                StreamUtil.Copy(stream, fileStream, 8192);
            }
        }


        /// <summary>
        /// Maps filePath from under appRoot to the same relative place under root and makes sure
        /// the target directory exists; filePath must be at least as long as appRoot. Example:
        /// appRoot C:\app, root C:\bak and C:\app\bin\a.dll give relative \bin\a.dll. C:\bak\bin is
        /// created, and the result is that relative path joined to C:\bak.
        /// </summary>
        public static string EnsureNewRoot(string appRoot, string root, string filePath)
        {
            string relativePath = filePath.Substring(appRoot.Length);
            string directoryPath = Path.GetDirectoryName(filePath);
            
            if (!Directory.Exists(FileUtil.MakePath(root, directoryPath.Length > appRoot.Length ? directoryPath.Substring(appRoot.Length) : string.Empty)))
            {
                string destinationRoot = FileUtil.MakePath(root, directoryPath.Length > appRoot.Length ? directoryPath.Substring(appRoot.Length) : string.Empty);
                Directory.CreateDirectory(destinationRoot);
            }
            return FileUtil.MakePath(root, relativePath);
        }

        /// <summary>
        /// Deletes any earlier backup first, because FileInfo.MoveTo and CopyTo without an
        /// overwrite flag throw when the destination exists. A true remove moves the file instead
        /// of copying it.
        /// </summary>
        public static void BackupFile(string backupRoot, string appRoot, string filePath, bool remove)
        {
            string newLocation = EnsureNewRoot(appRoot, backupRoot, filePath);
            FileInfo file = new System.IO.FileInfo(filePath);
            if (File.Exists(newLocation))
            {
                File.Delete(newLocation);
            }
            if (remove)
            {
                file.MoveTo(newLocation);
            }
            else
            {
                file.CopyTo(newLocation);
            }
        }

        /// <summary>
        /// Creates ancestors before the folder itself, recursing until it reaches an existing
        /// directory or a path with no parent. Example: with only C:\a present, C:\a\b\c creates b,
        /// then c.
        /// </summary>
        public static void CreateFolderRecursive(string folderPath)
        {
            if (Directory.Exists(folderPath))
                return;
            string parentPath = Path.GetDirectoryName(folderPath);
            if (String.IsNullOrEmpty(parentPath))
                return;
            CreateFolderRecursive(parentPath);
            DirectoryInfo parentFolder = new DirectoryInfo(parentPath);
            parentFolder.CreateSubdirectory(Path.GetFileName(folderPath));
        }
    }
}
