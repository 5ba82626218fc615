/*
 * Supplies three fixed lists of names, built once by the static constructor: ten table names,
 * three field-table names and seven database names. Read-only properties share the lists with
 * every caller. They return the ArrayList objects themselves, so a caller that adds or removes
 * entries changes what every other caller sees.
 */
using System.Collections;

namespace OracleTransferCore
{
    /// <summary>
    /// Summary description for Scripts.
    /// </summary>
    public class Scripts
    {
        static ArrayList tablesNames;
        static ArrayList fieldsTablesNames;
        static ArrayList dbNames;

        public static ArrayList TablesNames
        {
            get { return tablesNames; }
        }

        public static ArrayList FieldsTablesNames
        {
            get { return fieldsTablesNames; }
        }

        public static ArrayList DBNames
        {
            get { return dbNames; }
        }

        /// <summary>
        /// The runtime runs this once, before any property is first read, so no property ever
        /// returns null. Entries keep the order added here: for example, TablesNames[0] is
        /// "publishqueue" and DBNames[6] is "web".
        /// </summary>
        static Scripts()
        {
            tablesNames = new ArrayList();
            fieldsTablesNames = new ArrayList();
            dbNames = new ArrayList();

            tablesNames.Add("publishqueue");
            tablesNames.Add("items");
            tablesNames.Add("clientdata");
            tablesNames.Add("idtable");
            tablesNames.Add("properties");
            tablesNames.Add("tasks");
            tablesNames.Add("links");
            tablesNames.Add("shadows");
            tablesNames.Add("workflowhistory");
            tablesNames.Add("history");

            fieldsTablesNames.Add("versionedfields");
            fieldsTablesNames.Add("sharedfields");
            fieldsTablesNames.Add("unversionedfields");

            dbNames.Add("core");
            dbNames.Add("archive");
            dbNames.Add("extranet");
            dbNames.Add("master");
            dbNames.Add("recyclebin");
            dbNames.Add("security");
            dbNames.Add("web");
        }

    }
}
