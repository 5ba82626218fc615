/*
 * Rewrites field values left in an older format so they fit the newer database layout. Process
 * asks the conversion provider to run per-value callbacks over the Layout, master ID, Branches and
 * template field Source data and counts the changed values. It then walks the templates tree to
 * move layout assignments from template items onto their '__Standard Values' items, reports each
 * count and clears all caches. Text fields are updated in two passes, content first and archive
 * second, while the layout move runs last through the item API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using HtmlAgilityPack;
using Sitecore;
using Sitecore.Caching;
using Sitecore.Data;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Diagnostics;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;
using Sitecore.Text;
using Sitecore.V6DBConversion.Helpers;
using Sitecore.Xml;
using Sitecore.Data.Items;
using Sitecore.Data.Fields;
using Sitecore.V6DBConversion.Providers;

namespace Sitecore.V6DBConversion.Processors
{
    public class UpdateFieldsProcessor
    {
        private IOutput _output;

        public UpdateFieldsProcessor(IOutput output)
        {
            _output = output;
        }

        public ProcessingResult Process(Database database)
        {
            int layoutFieldCount = 0;
            int templateLayoutCount = 0;
            int masterFieldCount = 0;
            int mastersFieldCount = 0;
            int sourceFieldCount = 0;

            DatabaseConversionProvider conversionProvider = ProviderFactory.GetProvider(database);
            if (conversionProvider == null)
            {
                _output.Info("Failed. Cannot find database conversion provider.");
                return ProcessingResult.Failed;
            }

            using (KeepAliveTimer timer = new KeepAliveTimer(_output))
            {
                layoutFieldCount += UpdateFieldsSmart(conversionProvider, FieldIDs.LayoutField, ConvertLayoutFieldValue);
                // Master IDs are part of the item definition rather than a field value, so they go
                // through UpdateItemDefinition in one call with UpdateMode.All instead of the
                // content and archive pair.
                masterFieldCount += conversionProvider.UpdateItemDefinition(DatabaseConversionProvider.ItemDefinitionPart.MasterID, ConvertMasterFieldValue, DatabaseConversionProvider.UpdateMode.All, true);
                mastersFieldCount += UpdateFieldsSmart(conversionProvider, FieldIDs.Branches, ConvertMastersFieldValue);
                sourceFieldCount += UpdateFieldsSmart(conversionProvider, TemplateFieldIDs.Source, ConvertSourceField);

                // Counted separately because it moves values between items instead of rewriting
                // them in place.
                templateLayoutCount += MoveLayoutField(database);

                bool singular = templateLayoutCount == 1;
                _output.Info("'Layout' field on templates: {0} layout assignment{1} w{2} moved to Standard Values".FormatWith(templateLayoutCount, singular ? string.Empty : "s", singular ? "as" : "ere"));

                // names and counts are parallel arrays: entry i of one labels entry i of the
                // other, so their order must stay in step.
                var names = new[] { "Layout", "Master", "Masters", "Source" };
                var counts = new[] { layoutFieldCount, masterFieldCount, mastersFieldCount, sourceFieldCount };

                for (int i = 0; i < names.Length; i++)
                {
                    string message = "'" + names[i] + "' field: ";
                    int count = counts[i];
                    singular = count == 1;
                    message += "{0} value{1} w{2} changed".FormatWith(count, singular ? string.Empty : "s", singular ? "as" : "ere");
                    _output.Info(message);
                }

                // Cleared so no cached item still shows the pre-conversion values.
                CacheManager.ClearAllCaches();
            }
            return ProcessingResult.Successed;
        }

        /// <summary>
        /// Security is disabled so access rights cannot hide templates or block the edits; a
        /// database without a templates folder yields 0.
        /// </summary>
        private int MoveLayoutField(Database database)
        {
            using (new SecurityDisabler())
            {
                Item templatesFolder = database.GetItem("/sitecore/templates");
                if (templatesFolder == null)
                {
                    return 0;
                }

                return MoveLayoutFieldRec(templatesFolder);
            }
        }

        /// <summary>
        /// Descends through non-template items until it reaches a template item, then handles that
        /// template without visiting its children. Returns how many templates had their layout
        /// moved.
        /// </summary>
        private int MoveLayoutFieldRec(Item item)
        {
            if (item.TemplateID != TemplateIDs.Template)
            {
                int sum = 0;
                foreach (Item child in item.Children)
                {
                    sum += MoveLayoutFieldRec(child);
                }
                return sum;
            }

            string layoutFieldValue;
            
            try
            {
                layoutFieldValue = GetFieldValue(item, FieldIDs.LayoutField);
                if (layoutFieldValue.IsNullOrEmpty())
                {
                    return 0;
                }

                // An existing standard values item that already has its own layout wins: the
                // template's value is left where it is and nothing is counted.
                Item standardValueItem = item.Children["__Standard Values"];
                if (standardValueItem != null)
                {
                    if (!GetFieldValue(standardValueItem, FieldIDs.LayoutField).IsNullOrEmpty())
                    {
                        return 0;
                    }
                }
                else
                {
                    // When the template has no standard values item, one is created from the
                    // template itself, so it carries the template's fields.
                    standardValueItem = item.Add("__Standard Values", new TemplateItem(item));
                    Assert.IsNotNull(standardValueItem, "Failed to insert an item");
                }

                // The standard values item receives the layout first, so if a later step throws,
                // the template still keeps its own copy.
                standardValueItem.Editing.BeginEdit();
                standardValueItem[FieldIDs.LayoutField] = layoutFieldValue;
                standardValueItem.Editing.EndEdit(false, true);

                item.Editing.BeginEdit();
                item[FieldIDs.LayoutField] = string.Empty;
                // Clears the template's own layout and links the template to the standard values
                // item that now holds it.
                item[FieldIDs.StandardValues] = standardValueItem.ID.ToString();
                item.Editing.EndEdit(false, true);

                return 1;
            }
            catch (Exception ex)
            {
                // A failure on one template is logged and counts as 0, so the walk continues with
                // the rest.
                Log.Error("Failed to move a value of 'layout' field to '__Standard Values' item", ex, this);
            }
            return 0;
        }

        private string GetFieldValue(Item item, ID fieldId)
        {
            Field field = item.Fields[fieldId];
            // GetValue(false, false) reads only the value stored on the item itself, without
            // falling back to standard or default values, so an inherited layout does not count as
            // present.
            return field == null ? string.Empty : field.GetValue(false, false);
        }

        /// <summary>
        /// True only while UpdateFieldsSmart runs the archive pass; the finally block resets it
        /// even when that pass throws.
        /// </summary>
        protected bool _processingArchive;

        /// <summary>
        /// Applies the same callback to the content data and then to the archive data, returning
        /// the sum of changed values from both passes.
        /// </summary>
        private int UpdateFieldsSmart(DatabaseConversionProvider conversionProvider, ID fieldId, DatabaseConversionProvider.UpdateFieldValueDelegate function)
        {
            int result = conversionProvider.UpdateFieldValues(fieldId, function, DatabaseConversionProvider.UpdateMode.Content, true);
            _processingArchive = true;
            try
            {
                result += conversionProvider.UpdateFieldValues(fieldId, function, DatabaseConversionProvider.UpdateMode.Archive, true);
            }
            finally
            {
                _processingArchive = false;
            }
            return result;
        }

        /// <summary>
        /// Maps an old Html Editor profile path in a template field Source to its renamed profile.
        /// Example: '/sitecore/system/Settings/Html Editor Profiles/Full' becomes
        /// '/sitecore/system/Settings/Html Editor Profiles/Rich Text Full'. The name after the base
        /// path must match a table key apart from case; other paths, null or empty input are
        /// returned unchanged.
        /// </summary>
        protected string ConvertSourceField(string value)
        {
            if (value.IsNullOrEmpty())
            {
                return value;
            }
            var sourcePath = value.Trim();
            if (!sourcePath.StartsWith(ProfilesBasePath, true))
            {
                return value;
            }

            // The trimmed path is used from here, so a converted value loses surrounding
            // whitespace while an unconverted one keeps it.
            var profileName = sourcePath.Substring(ProfilesBasePath.Length);
            // Each call maps a name once, so 'Default' becomes 'Rich Text Default' and is not
            // carried on to 'Rich Text Medium' in the same call.
            foreach (var name in _profilesReplacementTable.Keys)
            {
                if (string.Compare(name, profileName, true) == 0)
                {
                    return ProfilesBasePath + _profilesReplacementTable[name];
                }
            }
            return value;
        }

        /// <summary>
        /// Delegates to the shared helper so item definitions use the same obsolete-master mapping
        /// as the Branches field.
        /// </summary>
        private static Guid ConvertMasterFieldValue(Guid value)
        {
            return ObsoleteMastersHelper.ConvertMaster(value);
        }

        /// <summary>
        /// Splits a pipe-separated list, swaps each obsolete master ID for its mapped value and
        /// keeps other entries, including non-ID text, in their order. Example: 'A|B' where only A
        /// is obsolete becomes the mapped ID of A followed by '|B'.
        /// </summary>
        private string ConvertMastersFieldValue(string value)
        {
            bool changed = false;
            var ids = new ListString();
            foreach (string s in value.Split(new[]
                                               { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (MainUtil.IsID(s))
                {
                    ID curId = new ID(s);
                    if (ObsoleteMastersHelper.ObsoleteMasters.ContainsKey(curId))
                    {
                        //  If the masters field conatins obsolete master's id then
                        ids.Add(ObsoleteMastersHelper.ObsoleteMasters[curId].ToString());
                        changed = true;
                        continue;
                    }
                }
                ids.Add(s);
            }
            // The original string is returned when nothing was replaced, so empty entries dropped
            // by the split disappear only from values that actually change.
            return changed ? ids.ToString() : value;
        }

        /// <summary>
        /// Matched against the start of a trimmed Source value; the trailing slash means only the
        /// profile name follows it.
        /// </summary>
        private static readonly string ProfilesBasePath = "/sitecore/system/Settings/Html Editor Profiles/";

        /// <summary>
        /// Keys are old profile names and values the new names; ConvertSourceField compares keys
        /// ignoring case.
        /// </summary>
        private static readonly Dictionary<string, string> _profilesReplacementTable = new Dictionary<string, string>()
                                                                                           {
                                                                                               {"Default", "Rich Text Default"},
                                                                                               {"Full", "Rich Text Full"},
                                                                                               {"Rich Text Default", "Rich Text Medium"}
                                                                                           };

        /// <summary>
        /// Gives every r element under a d element that lacks a uid attribute a uid derived from
        /// the value's MD5 hash and the element's position, so the same input always yields the
        /// same uids. Example: two such elements get hashes of the seed followed by 0 and by 1.
        /// Null becomes an empty string; XML that fails to load is logged and returned unchanged.
        /// </summary>
        private string ConvertLayoutFieldValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var valueMd5 = MainUtil.GetMD5Hash(value);
            string uidSeed = "Converting layouts " + valueMd5;
            int index = 0;
            try
            {
                XmlDocument xml = XmlUtil.LoadXml(value);
                XmlNodeList nodeList = xml.SelectNodes("/r/d/r[not(@uid)]");
                // When every matching element already has a uid, the original string is returned
                // untouched rather than reserialized.
                if (nodeList == null || nodeList.Count == 0)
                {
                    return value;
                }

                foreach (XmlNode deviceNode in nodeList)
                {
                    XmlUtil.SetAttribute("uid", MainUtil.GetMD5Hash(uidSeed + index++).ToString(), deviceNode);
                }


                if (xml.DocumentElement == null)
                {
                    return value;
                }
                return xml.DocumentElement.OuterXml;
            }
            catch (Exception ex)
            {
                Log.Error("An error occuired while converting layout field. Value is '{0}'".FormatWith(value), ex, this);
                return value;
            }
        }

    }
}
