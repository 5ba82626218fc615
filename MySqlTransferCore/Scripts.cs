/*
 * Supplies fixed setup data shared by the whole program: a list of table entries with a column
 * name, a list of database names, SQL format templates, and two SQL scripts read from embedded
 * resources. The static constructor fills every field once, before first use, so each getter hands
 * out the same shared lists and strings.
 */
using System.Collections;
using System.Text;
using System.IO;

namespace MySqlTransferCore
{
    /// <summary>
    /// Pairs a table name with a column name; items and tasks are listed with an empty column name.
    /// </summary>
    internal class TableInfo
    {
        public string tableName;
        public string defColName;
        public TableInfo(string tableName, string defColName)
        {
            this.defColName = defColName;
            this.tableName = tableName;
        }
    }

	public class Scripts 
	{
        /// <summary>
        /// {0} and {1} form both the trigger name and the schema-qualified table, and {2} is the
        /// column set to UUID() before each insert; with "web", "items" and "ID" the trigger is
        /// webitems_insert on `web`.`items`.
        /// </summary>
        public const string	CreateTriggerScript = "CREATE TRIGGER {0}{1}_insert BEFORE INSERT ON `{0}`.`{1}` \r\n FOR EACH ROW \r\n SET NEW.{2} = UUID()";
		public const string	DropCreateScript = "DROP USER '{0}'";
		public const string	UserCreateScript = "CREATE USER '{0}' IDENTIFIED BY '{1}'";
		public const string	UserRightsScript = "grant execute , select, delete, insert, update on {0}{1}.* to '{2}'";
    
        /// <summary>
        /// The getters return this list itself, so any change a caller makes is seen by all other
        /// callers.
        /// </summary>
        private static ArrayList tablesNames = new ArrayList();
        private static string dbSchemaScripts;
        private static string proceduresCreateScript;
        private static ArrayList dbNames = new ArrayList();

        public static ArrayList TablesNames { get { return tablesNames; } }
        public static ArrayList DBNames { get { return dbNames; } }
    
        static Scripts ()
        {
			tablesNames.Add(new TableInfo("items", ""));
			tablesNames.Add(new TableInfo("clientdata", "ID"));
			tablesNames.Add(new TableInfo("idtable", "ID"));
			tablesNames.Add(new TableInfo("history", "Id"));
			tablesNames.Add(new TableInfo("sharedfields", "Id"));
			tablesNames.Add(new TableInfo("unversionedfields", "Id"));
            tablesNames.Add(new TableInfo("versionedfields", "Id"));
			tablesNames.Add(new TableInfo("links", "ID"));
			tablesNames.Add(new TableInfo("shadows", "ID"));
			tablesNames.Add(new TableInfo("properties", "ID"));
			tablesNames.Add(new TableInfo("publishqueue", "ID"));
			tablesNames.Add(new TableInfo("tasks", ""));
            tablesNames.Add(new TableInfo("workflowhistory", "ID"));

            dbNames.Add("archive");
			dbNames.Add("core");
			dbNames.Add("extranet");
			dbNames.Add("master");
			dbNames.Add("recyclebin");
			dbNames.Add("security");
			dbNames.Add("web");
            
            // If a resource name has no match, the stream is null and the read throws, which fails
            // type initialization.
            dbSchemaScripts = ReadResource("MySqlTransferCore.DBSchemaScripts.sql");
            proceduresCreateScript = ReadResource("MySqlTransferCore.ProceduresCreateScript.sql");
        }
        private static string ReadResource(string resourceName)
        {
            Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

            StringBuilder sb = new StringBuilder("");
            byte[] readBuff = new byte[1024];
            int readed = 0;
            // Decodes each chunk of up to 1024 bytes as ASCII, so any byte above 127 becomes '?'.
            while ((readed = stream.Read(readBuff, 0, 1024)) > 0)
            {
                sb.Append(Encoding.ASCII.GetString(readBuff, 0, readed));
            }
            stream.Close();

            return sb.ToString();
        }
		public static string DBSchemaScripts { get { return  dbSchemaScripts;}}
        public static string ProceduresCreateScript { get { return proceduresCreateScript; } }

	}
}
