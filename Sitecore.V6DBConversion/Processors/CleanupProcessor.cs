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

        private Database _database;

        public CleanupProcessor(IOutput output)
        {
            _output = output;
        }

        public ProcessingResult CleanupMasters(Database database)
        {
            _database = database;
            DatabaseConversionProvider conversionProvider = ProviderFactory.GetProvider(database);
            if (conversionProvider == null)
            {
                _output.Info("Skipped.SqlDataProvider hasn't been found.");
                return ProcessingResult.Skipped;
            }
            
            int convertedFieldsCount = conversionProvider.UpdateItemDefinition(DatabaseConversionProvider.ItemDefinitionPart.MasterID, ConvertMasterFieldValue, DatabaseConversionProvider.UpdateMode.Content, true);
            bool plural = convertedFieldsCount == 1;
            string output = "{0} reference{1} w{2} removed".FormatWith(convertedFieldsCount, plural ? string.Empty : "s", plural ? "as" : "ere");
            _output.Info(output);
       
            CacheManager.ClearAllCaches();
            return ProcessingResult.Successed;
        }

        private Dictionary<Guid, bool> _masterResolvingTable = new Dictionary<Guid, bool>();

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
            Database masterDatabase = _database;
            try
            {
                itemExists = (masterDatabase.GetItem(new ID(value)) != null);
            }
            catch (Exception ex)
            {
                Log.Error("Error while getting item with id '{0}'.".FormatWith(value.ToString()), ex);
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
            if (conversionProvider == null)
            {
                _output.Info("Failed. Cannot find database conversion provider.");
                return ProcessingResult.Failed;
            }

            int convertedFieldsCount = conversionProvider.UpdateFieldValues(FieldIDs.Security, ClenupSecurityField, DatabaseConversionProvider.UpdateMode.All, true);
            bool plural = convertedFieldsCount == 1;
            string output = "{0} field{1} w{2} changed".FormatWith(convertedFieldsCount, plural ? string.Empty : "s", plural ? "as" : "ere");
            _output.Info(output);

            CacheManager.ClearAllCaches();
            return ProcessingResult.Successed;
        }

        private bool _warningShown;

        private string ClenupSecurityField(string fieldValue)
        {
            if (fieldValue.IsNullOrEmpty() || !ConvertSecurityPage.IsAlreadyConverted(fieldValue) || !fieldValue.Contains(ConvertSecurityPage.TemporaryAccountPrefix))
            {
                return fieldValue;
            }

            string result;
            try
            {
                var ar = Security.AccessControl.AccessRuleCollection.FromString(fieldValue);
                var clenrAr = new Security.AccessControl.AccessRuleCollection();
                foreach (Security.AccessControl.AccessRule rule in ar)
                {
                    if (!rule.Account.Name.StartsWith(ConvertSecurityPage.TemporaryAccountPrefix))
                    {
                        clenrAr.Add(rule);
                    }
                }
                result = clenrAr.ToString();
            }
            catch (Exception ex)
            {
                if (!_warningShown)
                {
                    _output.Warn("Some errors has been occured, see the log file for the detaild");
                    _warningShown = true;
                }
                Log.Error("An error while cleaning up security field", ex, typeof(Cleanup));
                result = fieldValue;
            }

            return result;
        }

    }
}
