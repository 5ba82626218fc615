/*
 * Moves field type definitions from a non-core database into the core database. Process first
 * copies any items added under the Template field type template into core. It then visits each
 * child of the Field types node. A child whose ID already exists in core is merged into that core
 * item through TreeMerger. Any other child is pasted, with its subtree, into a User Defined folder
 * in core. Each child that merges without collisions or errors, or copies cleanly, is recycled
 * from the source database, and results gather in lists that the caller reads after Process.
 */
using System;
using System.Collections.Generic;
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;
using Sitecore.V6DBConversion.Merging;
using TreeMerger = Sitecore.V6DBConversion.Merging.TreeMerger;

namespace Sitecore.V6DBConversion.Processors
{
    /// <summary>
    /// Holds per-run state in its lists and counters, so one instance should run one Process call
    /// at a time.
    /// </summary>
    public class FieldTypesProcessor
    {
        /// <summary>
        /// This path is looked up both in the database being converted and in core, where the same
        /// layout is expected.
        /// </summary>
        internal static readonly string FieldTypesItemPath = "/sitecore/system/Field types";
        internal static readonly string FolderForUserDefinedTemplates = "User Defined";

        /// <summary>
        /// Items with this ID are excluded when the Template field type template is copied to core.
        /// </summary>
        private static ID WebEditControlFieldId = ID.Parse("{958A3BBB-C1B2-42C5-B8FE-930698836E5F}");

        /// <summary>
        /// Handed to every TreeMerger so the fields with these IDs are left out of the merge.
        /// </summary>
        internal static readonly List<ID> FieldsToIgnore;

        static FieldTypesProcessor()
        {
            FieldsToIgnore = new List<ID>(new[]
                {
                    new ID("{25BED78C-4957-4165-998A-CA1B52F67497}"),
                    new ID("{5DD74568-4D4B-44C1-B513-0AF5F4CDA34F}"),
                    new ID("{D9CF14B1-FA16-4BA6-9288-E8A174D4D522}"),
                    new ID("{BADD9CF9-53E0-4D0C-BCC0-2D784C282F6A}"),
                    new ID("{8CDC337E-A112-42FB-BBB4-4143751E123F}"),
                    new ID("{6917D2D9-3F44-49FB-9319-0EB7D900D8DC}"),
                    new ID("{1172F251-DAD4-4EFB-A329-0C63500E4F1E}"),
                    new ID("{BA3F86A2-4A1C-4D78-B63D-91C2779C1B5E}"),
                    new ID("{C8F93AFE-BFD4-4E8F-9C61-152559854661}"),
                    new ID("{001DD393-96C5-490B-924A-B0F25CD9EFD8}"),
                });
        }

        /// <summary>
        /// Receives progress and failure text; per-item conversion errors go to the Errors list
        /// instead.
        /// </summary>
        private readonly IOutput _output;
        public List<string> CopiedFieldTypes
        {
            get { return _copiedFieldTypes; }
        }
        public List<Pair<string, string>> Messages
        {
            get { return _conversionMessages; }
        }
        public List<Pair<string, string>> Errors
        {
            get { return _conversionErrors; }
        }

        public int FieldTypesCount
        {
            get { return _fieldTypesCount; }
        }

        private readonly List<Pair<string, string>> _conversionErrors = new List<Pair<string, string>>();
        private readonly List<Pair<string, string>> _conversionMessages = new List<Pair<string, string>>();
        private readonly List<string> _copiedFieldTypes = new List<string>();

        /// <summary>
        /// Counts every child visited under Field types, whether it was merged, copied or failed.
        /// </summary>
        private int _fieldTypesCount;
        /// <summary>
        /// Each of these two is raised once per merged item, depending on whether its merger
        /// reported any changes.
        /// </summary>
        private int _notChangedFields;
        private int _changedFields;

        public FieldTypesProcessor(IOutput output)
        {
            _output = output;
        }

        /// <summary>
        /// Returns Skipped when the source has no Field types node, Failed when the template copy
        /// throws, and Successed otherwise, even if single field types reported errors.
        /// </summary>
        public ProcessingResult Process(Database database)
        {
            // Core is the merge target, so converting core would merge items into themselves.
            Assert.IsTrue(database.Name != "core", "Database shouldn't be core");

            Item fieldTypesNode;
            // Security is disabled only for this lookup, so the context user's access rights
            // cannot hide the node.
            using (new SecurityDisabler())
            {
                fieldTypesNode = database.GetItem(FieldTypesItemPath);
            }
            if (fieldTypesNode == null)
            {
                _output.Info("Cannot find \"Field types\" node. Skipped.");
                return ProcessingResult.Skipped;
            }

            if (!CopyFieldsInTemplate(database))
            {
                return ProcessingResult.Failed;
            }



            Database coreDatabase = Client.CoreDatabase;

            // The lists are cleared only here, so after a Skipped or Failed return they still hold
            // the previous run's results.
            _conversionErrors.Clear();
            _conversionMessages.Clear();

            _copiedFieldTypes.Clear();

            _fieldTypesCount = _notChangedFields = _changedFields = 0;

            using (new OptimizationContext())
            {
                foreach (Item fieldTypeItem in fieldTypesNode.Children)
                {
                    _fieldTypesCount++;
                    // A field type is matched to core by its ID, not by its name or path.
                    Item coreItem = coreDatabase.GetItem(fieldTypeItem.ID);
                    if (coreItem != null)
                    {
                        var mergingIsSuccessed = CheckFieldTypeForDifference(fieldTypeItem, coreItem);

                        // Items with collisions or errors stay in the source database so they can
                        // be resolved by hand.
                        if (mergingIsSuccessed)
                        {
                            RecycleItem(fieldTypeItem);
                        }
                    }
                    else
                    {
                        // The empty Ribbon child is removed before the subtree is serialized, so
                        // it is not pasted into core.
                        FixNewFieldType(fieldTypeItem);
                        if (CopyFieldTypeItem(fieldTypeItem))
                        {
                            RecycleItem(fieldTypeItem);
                        }
                    }
                }

                // Children is read again after the loop, so the node is recycled only when every
                // child was recycled or none existed.
                if (fieldTypesNode.Children.Count == 0)
                {
                    RecycleItem(fieldTypesNode);
                }

                return ProcessingResult.Successed;
            }
        }
        
        /// <summary>
        /// Looks the name up in the whole Field types tree of core; GetItemNotNull is used because
        /// that tree is required here.
        /// </summary>
        private Item FindFieldDefinition(string fieldName)
        {
            Item fieldsFolder = Client.GetItemNotNull(FieldTypesItemPath, Client.CoreDatabase);

            return FindFieldDefinition(fieldName, fieldsFolder);
        }
        /// <summary>
        /// Searches depth first and returns the first match. It goes into children based on the
        /// Folder template, and compares names of Template field type items without regard to case,
        /// so "Tristate" matches "tristate".
        /// </summary>
        private Item FindFieldDefinition(string fieldName, Item folder)
        {
            foreach (Item child in folder.Children)
            {
                if (child.TemplateID == TemplateIDs.Folder)
                {
                    var found = FindFieldDefinition(fieldName, child);
                    if (found != null)
                    {
                        return found;
                    }
                }
                else if (child.TemplateID == TemplateIDs.TemplateFieldType &&
                   String.Compare(child.Name, fieldName, true) == 0)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the User Defined folder under Field types in core, creating it on first use; the
        /// asserts throw if Field types is missing or the folder cannot be added.
        /// </summary>
        private Item GetUserDefinedFolder()
        {
            string folderPath = StringUtil.Combine(FieldTypesItemPath, FolderForUserDefinedTemplates, "/");
            Item folder = Client.CoreDatabase.GetItem(folderPath);

            if (folder == null)
            {
                var fieldsFolder = Client.CoreDatabase.GetItem(FieldTypesItemPath);
                Assert.IsNotNull(fieldsFolder, "Cannot find folder '{0}'".FormatWith(FieldTypesItemPath));
                
                folder = fieldsFolder.Add(FolderForUserDefinedTemplates, new TemplateID(TemplateIDs.Folder));
                Assert.IsNotNull(folder, "Failed to create folder '{0}'".FormatWith(folderPath));
            }

            return folder;
        }

        /// <summary>
        /// Cached in Context.Items, so every TreeMerger created in the same context shares the same
        /// two dump objects instead of new ones per field type.
        /// </summary>
        private static V6DBConversion.Merging.ItemDump[] SourceDumps
        {
            get
            {
                var key = "FieldTypesProcessor.SourceDumps";
                if (Context.Items[key] == null)
                {
                    var value = new[] { new V6DBConversion.Merging.ItemDump("MasterFieldDef"), new V6DBConversion.Merging.ItemDump("CoreFieldDef") };
                    Context.Items.Add(key, value);
                }

                return (V6DBConversion.Merging.ItemDump[])Context.Items[key];
            }
        }

        /// <summary>
        /// Shares a cached instance the same way as SourceDumps, under its own key.
        /// </summary>
        private static V6DBConversion.Merging.ItemDump TargetDump
        {
            get
            {
                var key = "FieldTypesProcessor.ExpectedTargetValues";
                if (Context.Items[key] == null)
                {
                    Context.Items.Add(key, new V6DBConversion.Merging.ItemDump("NewFieldDef"));
                }

                return (V6DBConversion.Merging.ItemDump)Context.Items[key];
            }
        }

        /// <summary>
        /// Returns true only when the merge had no collisions and no errors; changes alone still
        /// count as success. The prefix test refuses a core item that has the same ID but lies
        /// outside Field types.
        /// </summary>
        private bool CheckFieldTypeForDifference(Item item, Item coreItem)
        {
            if (coreItem.Paths.FullPath.StartsWith(FieldTypesItemPath))
            {
                string fieldTypeName = item.Name;
                var merger = new TreeMerger(MergeMode.ID, SourceDumps, TargetDump);
                merger.FieldsToIgnore.AddRange(FieldTypesProcessor.FieldsToIgnore);

                merger.ApplyChanges(item, coreItem);

                // Changes and collisions both go to Messages, tagged with the field type name;
                // only merger errors go to Errors.
                merger.Changes.ForEach(change =>
                                          {
                                              _conversionMessages.Add(new Pair<string, string>(fieldTypeName, change));
                                          });
                merger.Collisions.ForEach(collision =>
                                              {
                                                  _conversionMessages.Add(new Pair<string, string>(fieldTypeName, collision));
                                              });
                merger.Errors.ForEach(error =>
                                          {
                                              _conversionErrors.Add(new Pair<string, string>(fieldTypeName, error));
                                          });

                if (merger.Changes.Count == 0)
                {
                    _notChangedFields++;
                } else
                {
                    _changedFields++;
                }

                return merger.Collisions.Count + merger.Errors.Count == 0;
            }
            else
            {
                // An ID clash with an item that is not a field type cannot be merged, so the
                // source item is kept.
                OutError(item.Name, "Cannot copy field with id '{0}' since in \"Core\" database there's an item with the same id, but not a field definition".FormatWith(item.ID));

                return false;
            }
        }

        /// <summary>
        /// Called only for items whose ID is missing in core. Returns true when the item was pasted
        /// or is the tristate special case, and false on a name clash or a paste failure.
        /// </summary>
        private bool CopyFieldTypeItem(Item fieldTypeItem)
        {
            if (FindFieldDefinition(fieldTypeItem.Name) != null)
            {
                // A tristate definition already in core counts as a success, so the source item is
                // recycled without being copied.
                if (fieldTypeItem.Name == "tristate")
                {
                    return true;
                }
                OutError(fieldTypeItem.Name,
                         "Field type presents but with different id. Collision should be solved manually");
                return false;
            }

            Item userDefinedFolder = GetUserDefinedFolder();

            try
            {
                // The XML includes all descendants, and paste runs with ID changing turned off, so
                // a later run finds the copy in core by its ID.
                string itemXml = fieldTypeItem.GetOuterXml(true);
                userDefinedFolder.Paste(itemXml, false, PasteMode.Undefined);
            }
            catch (Exception ex)
            {
                OutError(fieldTypeItem.Name, "Error while copying field. See log file for details.", ex);
                return false;
            }

            _copiedFieldTypes.Add(fieldTypeItem.Name);
            return true;
        }

        /// <summary>
        /// Copies into core every item under the source Template field type template whose ID core
        /// lacks, placing it under the core item that has the same parent ID. Returns true when the
        /// template is absent, and false if any step throws, which stops the walk.
        /// </summary>
        private bool CopyFieldsInTemplate(Sitecore.Data.Database database)
        {
            using (new OptimizationContext())
            {
                Item fieldTypeTemplate = database.GetItem(TemplateIDs.TemplateFieldType);
                if (fieldTypeTemplate == null)
                {
                    return true;
                }
                _output.Info("Checking if any custom fields have been added to the ‘Template field type’ template");
                bool haveChanges = false;
                try
                {
                    Utils.IterateItems(fieldTypeTemplate,
                                item =>
                                        {
                                            // The template root and the excluded field are never
                                            // copied, whether or not core has them.
                                            if (item.ID == TemplateIDs.TemplateFieldType ||
                                                 item.ID == WebEditControlFieldId) return;

                                            var coreItem = Client.CoreDatabase.GetItem(item.ID);
                                            // Items core already has are left as they are, so a
                                            // rerun copies only what is still missing.
                                            if (coreItem != null) return;

                                            var coreParent = Client.CoreDatabase.GetItem(item.ParentID);
                                            // A missing core parent throws, which the catch below
                                            // turns into a false return.
                                            Assert.IsNotNull(coreParent, "Item should exist at 'core' database");
                                            if (item.TemplateID == TemplateIDs.TemplateField)
                                            {
                                                _output.Info(@"Copying field definition for '{0}' field to core database.".FormatWith(item.Name));
                                            }

                                            ItemUtil.CopyItem(item, coreParent, true, true);
                                            // Set inside the callback, so it records whether at
                                            // least one item was copied during the walk.
                                            haveChanges = true;
                                        }
                            );
                }
                catch (Exception ex)
                {
                    _output.Error("Failed to apply changes to 'field type' template", ex);
                    return false;
                }
                if (!haveChanges)
                {
                    _output.Info("No custom fields were found.");
                }
                // Writes a blank line to mark the end of this step in the output.
                _output.Info(String.Empty);
            }

            return true;
        }

        /// <summary>
        /// Removes a Ribbon child only when it has no children of its own; a Ribbon child with
        /// content is kept.
        /// </summary>
        private void FixNewFieldType(Item item)
        {
            Item ribbonChild = item.Children["Ribbon"];

            if (ribbonChild != null && !ribbonChild.HasChildren)
            {
                RecycleItem(ribbonChild);
            }
        }

        /// <summary>
        /// A failed recycle is reported to the output and not rethrown, so the loop in Process goes
        /// on with the next field type.
        /// </summary>
        private void RecycleItem(Item item)
        {
            try
            {
                item.Recycle();
            }
            catch (Exception e)
            {
                _output.Error("Failed to recycle item '{0}', ItemID: '{1}'".FormatWith(item.Name, item.ID), e);
            }
        }

        private void OutError(string fieldType, string error)
        {
            this.OutError(fieldType, error, null);
        }

        /// <summary>
        /// The log line gets the field type prefix and the exception when one is given, while
        /// Errors keeps only the bare message, paired with the field type name.
        /// </summary>
        private void OutError(string fieldType, string error, Exception e)
        {
            var logMessage = "Error while converting field type '{0}'. ".FormatWith(fieldType);
            if (e != null)
            {
                Log.Error(logMessage + error, e, this);
            }
            else
            {
                Log.Error(logMessage + error, this);
            }
            _conversionErrors.Add(new Pair<string, string>(fieldType, error));
        }
    }
}
