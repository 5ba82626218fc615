/*
 * Removes stale references left after a database conversion: CleanupMasters clears master IDs on
 * item definitions that point to items no longer in the database, and CleanupSecurity strips
 * access rules for temporary accounts out of security fields. When a conversion provider is found
 * for the database, each public method hands it a per-value callback that decides the new value,
 * reports how many values changed and then clears all caches so later reads see the rewritten
 * data. The callbacks rely on instance state (the target database, a lookup cache, a warning
 * flag), so one instance should serve one database at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Sitecore;
using Sitecore.Caching;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Diagnostics;
using Sitecore.StringExtensions;
using Sitecore.Text;
using Sitecore.Xml;
using Sitecore.Data.Fields;
using Sitecore.V6DBConversion.Providers;

namespace Sitecore.V6DBConversion.Processors
{
    public class CleanupProcessor
    {
        private readonly IOutput _output;

        /// <summary>
        /// Target database for ConvertMasterFieldValue; the public methods assign it before passing
        /// any callback to the provider.
        /// </summary>
        private Database _database;

        public CleanupProcessor(IOutput output)
        {
            _output = output;
        }

        public ProcessingResult CleanupMasters(Database database)
        {
            // Must be set before UpdateItemDefinition runs, because the callback looks items up in
            // this database.
            _database = database;
            DatabaseConversionProvider conversionProvider = ProviderFactory.GetProvider(database);
            // Without a provider nothing can be rewritten, so this step reports Skipped rather
            // than Failed.
            if (conversionProvider == null)
            {
                _output.Info("Skipped.SqlDataProvider hasn't been found.");
                return ProcessingResult.Skipped;
            }
            
            int convertedFieldsCount = conversionProvider.UpdateItemDefinition(DatabaseConversionProvider.ItemDefinitionPart.MasterID, ConvertMasterFieldValue, DatabaseConversionProvider.UpdateMode.Content, true);
            bool singular = convertedFieldsCount == 1;
            // Example: a count of 1 prints '1 reference was removed', a count of 3 prints '3
            // references were removed'.
            _output.Info("{0} reference{1} w{2} removed".FormatWith(convertedFieldsCount, singular ? string.Empty : "s", singular ? "as" : "ere"));
       
            // Cached items would still carry the old master IDs, so all caches are dropped after
            // the bulk update.
            CacheManager.ClearAllCaches();
            return ProcessingResult.Successed;
        }

        /// <summary>
        /// Remembers, per master ID, whether the item was found, so each ID is looked up once for
        /// the lifetime of this instance; false entries map to Guid.Empty.
        /// </summary>
        private Dictionary<Guid, bool> _masterResolvingTable = new Dictionary<Guid, bool>();

        /// <summary>
        /// Returns the ID unchanged when the item exists and Guid.Empty when it does not; an empty
        /// ID passes through without any lookup.
        /// </summary>
        private Guid ConvertMasterFieldValue(Guid value)
        {
            if (value == Guid.Empty)
            {
                return value;
            }
            if (_masterResolvingTable.ContainsKey(value))
            {
                if (!_masterResolvingTable[value])
                {
                    return Guid.Empty;
                }
                return value;
            }
            bool itemExists;
            try
            {
                itemExists = (_database.GetItem(new ID(value)) != null);
            }
            catch (Exception ex)
            {
                Log.Error("Error while getting item with id '{0}'.".FormatWith(value.ToString()), ex);
                // A lookup failure counts as existing, so the reference is kept rather than
                // removed without proof that the item is gone.
                itemExists = true;
            }

            _masterResolvingTable.Add(value, itemExists);
            if (!itemExists)
            {
                return Guid.Empty;
            }
            return value;
        }

        public ProcessingResult CleanupSecurity(Database database)
        {
            _database = Factory.GetDatabase(database.Name);
            DatabaseConversionProvider conversionProvider = ProviderFactory.GetProvider(database);
            // Unlike CleanupMasters, a missing provider is reported as Failed here.
            if (conversionProvider == null)
            {
                _output.Info("Failed. Cannot find database conversion provider.");
                return ProcessingResult.Failed;
            }

            int convertedFieldsCount = conversionProvider.UpdateFieldValues(FieldIDs.Security, CleanupSecurityField, DatabaseConversionProvider.UpdateMode.All, true);
            bool singular = convertedFieldsCount == 1;
            _output.Info("{0} field{1} w{2} changed".FormatWith(convertedFieldsCount, singular ? string.Empty : "s", singular ? "as" : "ere"));

            CacheManager.ClearAllCaches();
            return ProcessingResult.Successed;
        }

        /// <summary>
        /// Ensures the generic warning is printed once per instance while every failure is still
        /// logged.
        /// </summary>
        private bool _warningShown;

        private string CleanupSecurityField(string fieldValue)
        {
            // Only values already in the converted format that mention the temporary account
            // prefix are parsed; anything else, including null or empty, is returned as is.
            if (fieldValue.IsNullOrEmpty() || !ConvertSecurityPage.IsAlreadyConverted(fieldValue) || !fieldValue.Contains(ConvertSecurityPage.TemporaryAccountPrefix))
            {
                return fieldValue;
            }

            string result;
            try
            {
                // Rebuilds the collection from every rule whose account name does not start with
                // the temporary prefix, so rules for other accounts keep their order.
                var rules = Security.AccessControl.AccessRuleCollection.FromString(fieldValue);
                var keptRules = new Security.AccessControl.AccessRuleCollection();
                foreach (Security.AccessControl.AccessRule rule in rules)
                {
                    if (!rule.Account.Name.StartsWith(ConvertSecurityPage.TemporaryAccountPrefix))
                    {
                        keptRules.Add(rule);
                    }
                }
                result = keptRules.ToString();
            }
            catch (Exception ex)
            {
                if (!_warningShown)
                {
                    _output.Warn("Some errors has been occured, see the log file for the detaild");
                    _warningShown = true;
                }
                Log.Error("An error while cleaning up security field", ex, typeof(Cleanup));
                // On a parse or rebuild failure the original value is returned, so the field keeps
                // its previous content.
                result = fieldValue;
            }

            return result;
        }

    }
}
