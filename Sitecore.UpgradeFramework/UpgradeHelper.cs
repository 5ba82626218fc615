/*
 * Static helpers for a package upgrade page. They find package zips under the admin packages
 * folder, run a diff-based install or conflict check, and turn the resulting contingency entries
 * into filtered lists, per-level and per-group counts, an XML file and an HTML summary. Install
 * returns the entries along with a history folder path, which SaveResult,
 * GetInstallationHistoryLogPath and GetInstallationLogFilePath then write into, so Install must
 * run first. GetLogFilePath finds the installer's log4net file. GetLogLink copies that file into
 * /temp for linking, and GetResultHeader calls GetLogLink on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sitecore.Data;
using Sitecore.Diagnostics;
using Sitecore.Install;
using Sitecore.Install.Framework;
using Sitecore.Install.Metadata;
using Sitecore.Install.Utils;
using Sitecore.IO;
using Sitecore.SecurityModel;
using Sitecore.UpgradeFramework.Diff.Installer;
using Sitecore.UpgradeFramework.Diff.Installer.Items;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;

namespace Sitecore.UpgradeFramework
{
    public static class UpgradeHelper
    {
        public static readonly string ResultXmlPath = "/sitecore/admin/TmpUpgradeLog.xml";
        public static readonly string PackagesPath = "/sitecore/admin/packages";

        /// <summary>
        /// Adds ".zip" unless the name already ends with it in any letter case. It strips leading
        /// slashes and backslashes so the name falls under PackagesPath, then maps the result to a
        /// physical path; for example "sub/pkg" becomes the mapped
        /// "/sitecore/admin/packages/sub/pkg.zip". A null or empty name is returned unchanged.
        /// </summary>
        public static string GetPackagePath(string packageName)
        {
            string packagePath = packageName;
            if (!string.IsNullOrEmpty(packagePath))
            {
                if (!packagePath.ToLower().EndsWith(".zip"))
                {
                    packagePath = packagePath + ".zip";
                }
                packagePath = MainUtil.MapPath(PackagesPath + "/" + packagePath.TrimStart(new char[] { '\\', '/' }));
            }
            return packagePath;
        }

        /// <summary>
        /// Walks the folder tree recursively and returns an empty list for a null folder. Each Name
        /// is the path relative to the mapped PackagesPath, where the +1 skips the separator and
        /// backslashes become slashes, so "...\packages\a\b.zip" gives "a/b.zip"; dir must
        /// therefore lie inside that folder.
        /// </summary>
        public static List<Package> GetPackages(DirectoryInfo dir)
        {
            List<Package> packages = new List<Package>();
            if (dir == null)
            {
                return packages;
            }

            foreach (FileInfo file in dir.GetFiles("*.zip"))
            {
                Package package = new Package();
                package.Path = file.FullName;
                package.Name = file.FullName.Substring(MainUtil.MapPath(PackagesPath).Length + 1).Replace('\\', '/');
                packages.Add(package);
            }

            foreach (DirectoryInfo subDirectory in dir.GetDirectories())
            {
                packages.AddRange(GetPackages(subDirectory));
            }

            return packages;
        }

        /// <summary>
        /// Applies the text and level filter first, then keeps only entries whose MessageGroup
        /// matches messageTypeID ignoring case. An empty messageTypeID keeps all of them.
        /// </summary>
        public static List<ContingencyEntry> GetFilteredSource(List<ContingencyEntry> entries, string searchText, string messageTypeID)
        {
            var filtered = GetFilteredSource(entries, searchText);
            if (string.IsNullOrEmpty(messageTypeID))
            {
                return filtered;
            }
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet. The list came from the private overload, so the caller's list is left
            // untouched.
            for (int index = filtered.Count - 1; index >= 0; index--)
            {
                if (string.Compare(filtered[index].MessageGroup, messageTypeID, true) != 0)
                {
                    filtered.RemoveAt(index);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Always builds a new list, even when there is no search text, so callers can remove items
        /// from it freely.
        /// </summary>
        private static List<ContingencyEntry> GetFilteredSource(List<ContingencyEntry> entries, string searchText)
        {
            List<ContingencyEntry> filtered = new List<ContingencyEntry>();
            if (string.IsNullOrEmpty(searchText))
            {
                foreach (var entry in entries)
                {
                    filtered.Add(entry);
                }
                return filtered;
            }

            string level = string.Empty;
            searchText = searchText.ToLower().Trim();
            // Supports the syntax "[level=X] text". For example, "[Level=Error] missing" gives
            // level "error" and text "missing". The input is lowercased before the prefix test, so
            // the prefix is matched in any case.
            if (searchText.StartsWith("[level=") && searchText.IndexOf("]") > -1)
            {
                searchText = searchText.Substring("[level=".Length);
                level = searchText.Substring(0, searchText.IndexOf("]"));
                searchText = searchText.Substring(searchText.IndexOf("]") + 1);
                searchText = searchText.Trim();
            }

            foreach (var entry in entries)
            {
                // When only a level prefix was given, the text that remains is empty and matches
                // every entry, leaving the level test as the only filter. Otherwise the text must
                // occur in the long or short description, compared in lowercase.
                if (string.IsNullOrEmpty(searchText.Trim()) || entry.LongDescription.ToLower().IndexOf(searchText) > -1 || entry.ShortDescription.ToLower().IndexOf(searchText) > -1)
                {
                    // Compares the level against the enum member's name, ignoring case.
                    if (string.IsNullOrEmpty(level) || string.Compare(entry.Level.ToString(), level, true) == 0)
                    {
                        filtered.Add(entry);
                    }
                }
            }

            return filtered;
        }

        /// <summary>
        /// Creates the folder first, then uses File.Create, which replaces any earlier
        /// messages.xml. Flush runs before the stream is disposed so buffered XML reaches the file.
        /// Returns the path that was written.
        /// </summary>
        public static string SaveResult(List<ContingencyEntry> entries, string historyPath)
        {
            string fullResultPath = GetInstallationHistoryLogPath(historyPath);
            FileUtil.EnsureFolder(fullResultPath);
            using (System.IO.Stream stream = File.Create(fullResultPath))
            {
                XmlEntrySerializer serializer = new XmlEntrySerializer(stream);
                foreach (ContingencyEntry entry in entries)
                {
                    serializer.Serialize(entry);
                }
                serializer.Flush();
            }

            return fullResultPath;
        }

        public static List<ContingencyEntry> Install(PackageInstallationInfo info, out string historyPath, out bool hasPostAction)
        {
            List<ContingencyEntry> entries;
            // Security checks stay disabled for the whole installation and come back on when the
            // using block disposes the disabler. Both out values come straight from
            // InstallPackage.
            using (new SecurityDisabler())
            {
                var installer = new DiffInstaller(info.Action);
                entries = installer.InstallPackage(info.Path, info.Mode, out hasPostAction, out historyPath);
            }

            return entries;
        }

        /// <summary>
        /// Seeds every ContingencyLevel name with 0, so each level appears even with no entries and
        /// the increment never hits a missing key.
        /// </summary>
        public static Dictionary<string, int> GroupEntries(List<ContingencyEntry> entries)
        {
            Dictionary<string, int> grouppedEntries = new Dictionary<string, int>();

            foreach (string level in Enum.GetNames(typeof(ContingencyLevel)))
            {
                grouppedEntries.Add(level, 0);
            }

            foreach (ContingencyEntry entry in entries)
            {
                grouppedEntries[entry.Level.ToString()] += 1;
            }

            return grouppedEntries;
        }

        /// <summary>
        /// Keys are lowercased, so "Error" and "error" share one count. The first entry seen in a
        /// group supplies the displayed MessageType and description.
        /// </summary>
        public static Dictionary<string, MessageTypeInfo> GroupEntriesByMessageType(List<ContingencyEntry> entries)
        {
            var grouppedEntries = new Dictionary<string, MessageTypeInfo>();

            foreach (ContingencyEntry entry in entries)
            {
                if (!grouppedEntries.ContainsKey(entry.MessageGroup.ToLower()))
                {
                    var type = new MessageTypeInfo()
                    {
                        MessageCount = 0,
                        MessageType = entry.MessageGroup,
                        MessageTypeDescription = entry.MessageGroupDescription
                    };

                    grouppedEntries.Add(entry.MessageGroup.ToLower(), type);
                }

                grouppedEntries[entry.MessageGroup.ToLower()].MessageCount += 1;
            }

            return grouppedEntries;
        }

        public static MetadataView LoadMetadata(string packagePath)
        {
            // A preview context reads the zip's metadata through a MetadataSink that fills the
            // view. The sink is initialised with the same context before Populate runs.
            var processingContext = Installer.CreatePreviewContext();
            ISource<PackageEntry> source = new Sitecore.Install.Zip.PackageReader(MainUtil.MapPath(packagePath));
            var metadataView = new MetadataView(processingContext);
            var metadataSink = new MetadataSink(metadataView);

            metadataSink.Initialize(processingContext);
            source.Populate(metadataSink);

            // Returns null when the context ended up with no data.
            if (processingContext == null || processingContext.Data == null)
            {
                return null;
            }

            return metadataView;
        }

        // The entries SaveResult writes into the installation's history folder.
        public static string GetInstallationHistoryLogPath(string historyPath)
        {
            return Path.Combine(historyPath, "messages.xml");
        }

        // The installer's log as it stands, copied into the installation's history folder; "" where it logs to no file.
        public static string GetInstallationLogFilePath(string historyPath)
        {
            var filePath = GetLogFilePath();
            if (string.IsNullOrEmpty(filePath))
            {
                return string.Empty;
            }

            var copyPath = Path.Combine(historyPath, FileUtil.GetFileName(filePath));
            // Overwrites any earlier copy with the same name.
            File.Copy(filePath, copyPath, true);
            return copyPath;
        }

        public static string GetLogLink()
        {
            var filePath = GetLogFilePath();

            //Copy log file to current webroot
            var linkLogPath = string.Empty;
            if (!string.IsNullOrEmpty(filePath))
            {
                var fileName = FileUtil.GetFileName(filePath);
                var absolutePath = InstallerUtils.MapRelatedPath("/temp");
                if (!Directory.Exists(absolutePath))
                {
                    Directory.CreateDirectory(absolutePath);
                }

                linkLogPath = FileUtil.MakePath("/temp", fileName, '/');

                File.Copy(filePath, FileUtil.MakePath(absolutePath, fileName, '\\'), true);
            }

            return linkLogPath;
        }

        /// <summary>
        /// Only the first appender of a log4net hierarchy Logger is checked, and only a
        /// FileAppender yields a path. Any other setup gives "".
        /// </summary>
        private static string GetLogFilePath()
        {
            //Get path to log file
            var filePath = string.Empty;
            if (BaseInstaller.InstallationLog.Logger is log4net.Repository.Hierarchy.Logger)
            {
                var log = (BaseInstaller.InstallationLog.Logger as log4net.Repository.Hierarchy.Logger);
                if (log != null && log.Appenders.Count > 0)
                {
                    var appender = log.Appenders[0];
                    if (appender is log4net.Appender.FileAppender)
                    {
                        var fileAppender = appender as log4net.Appender.FileAppender;
                        filePath = fileAppender.File;
                    }
                }
            }

            return filePath;
        }

        /// <summary>
        /// Produces one of four messages. An install with entries lists every level, zeros
        /// included, followed by the log link and the backup notice. A conflict check with entries
        /// shows clickable links only for levels with nonzero counts. With no entries, an install
        /// reports success with the links, and a check reports plain success.
        /// </summary>
        public static string GetResultHeader(List<ContingencyEntry> entries, Dictionary<string, int> grouppedResult, PackageInstallationInfo info, string historyPath)
        {
            // Built for every call, although the conflict-check messages do not include it.
            string historyHint = string.Format("<div style='font-size:smaller;padding:4px 0 4px 0;'>Notice that overwritten/deleted files have been backed up to the following location: '{0}'</div>", historyPath);
            string linkLog = UpgradeHelper.GetLogLink();
            string linkLogHint = string.IsNullOrEmpty(linkLog) ? "" : string.Format("<a href='{0}' target='blank'>Please refer to the log file for detailed information.</a>", linkLog);

            if (entries.Count > 0)
            {
                string details = string.Empty;

                if (info.Action == UpgradeAction.Install)
                {
                    foreach (string type in grouppedResult.Keys)
                    {
                        details += string.Format("{0}(s) : {1}; ", type, grouppedResult[type]);
                    }

                    return string.Format("Package has been installed. '{1}' potential problems found during installation ({2}) in '{0}' mode. {3}{4}", info.Mode, entries.Count, details, linkLogHint, historyHint);
                }

                // k counts the links emitted so far, so ", " goes only between them. For example,
                // {Warning:2, Error:1} gives "Warning(s) : 2, Error(s) : 1" as links.
                int k = 0;
                foreach (string type in grouppedResult.Keys)
                {
                    if (grouppedResult[type] != 0)
                    {
                        if (k++ > 0)
                        {
                            details += ", ";
                        }
                        // Each link posts back with the level name as the argument, and its CSS
                        // class is "<level>Level".
                        details += string.Format(" <a class='{0}Level' href='#' onclick='javascript:__doPostBack(\"{2}\", \"{0}\");'>{0}(s) : {1}</a>", type, grouppedResult[type], Context.Page.Page.ID);
                    }
                }

                return string.Format("List of potential problems in '{0}' mode during 'Check for conflicts' action: {1}", info.Mode, details);
            }
            else
            {
                if (info.Action == UpgradeAction.Install)
                {
                    return string.Format("Package has been successfully installed! No potential problems found in '{0}' mode. <br/>{1}{2}", info.Mode, linkLogHint, historyHint);
                }
                else
                {
                    return string.Format("The operation successfully completed! No potential problems found in '{0}' mode during 'Check for conflicts' action.", info.Mode);
                }
            }
        }
    }
}
