namespace UPT_poststeps
{
  using log4net;
  using log4net.Appender;
  using log4net.Layout;
  using log4net.Repository.Hierarchy;
  using log4net.spi;
  using Sitecore.Configuration;
  using Sitecore.Data.Items;
  using System;
  using System.Text;
  using System.Xml;

	/// <summary>
	/// Logs changes.
	/// </summary>
	public class Logger
	{
		private static int errorCount;
		private static ILog logger;

		protected static ILog Log
		{
			get
			{
				if (logger == null)
				{
					SitecoreLogFileAppender nAppender = new SitecoreLogFileAppender();
					nAppender.File = Settings.DataFolder + "/logs/update.{date}.txt";
					nAppender.AppendToFile = true;
					nAppender.Name = "UpdateLogger";
					ILayout layout = new PatternLayout("%d{ABSOLUTE} %-5p %m%n");
					nAppender.Layout = layout;
					nAppender.ActivateOptions();
					RootLogger nLogger = new RootLogger(Level.ALL);
					nLogger.AddAppender(nAppender);
					Hierarchy hierarchy = new Hierarchy();
					hierarchy.Configured = true;
					hierarchy.Threshold = Level.ALL;
					nLogger.Hierarchy = hierarchy;
					logger = new LogImpl(nLogger);
				}
				return logger;
			}
		}

		/// <summary>
		/// Writes info message to the log.
		/// </summary>
		/// <param name="message">Message.</param>
		public static void Info(string message)
		{
			try
			{
				Log.Info(message);
			}
			catch (Exception ex)
			{
				Sitecore.Diagnostics.Log.Error("Logger throwed an exception", ex, typeof(Logger));
			}
		}

		/// <summary>
		/// Writes a value change log message.
		/// </summary>
		/// <param name="type">Thetype of changed value (e.g. "Field").</param>
		/// <param name="name">The name of a changing item (e.g. "Type").</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="item">The current item.</param>
		public static void LogChange(string type, string name, string oldValue, string newValue, Item item)
		{
			var message = string.Format("{0} {1} is changed\n\tOld value:'{2}'\n\tNew value:'{3}'\n\tItem:'{4}'", type, name, oldValue, newValue, item.Paths.Path);
			Log.Info(message);
		}

		/// <summary>
		/// Writes item moving log message.
		/// </summary>
		/// <param name="oldPath">Item's old path.</param>
		/// <param name="newPath">Item's new path.</param>
		/// <param name="item">The moved item.</param>
		public static void LogMoveItem(string oldPath, string newPath, Item item)
		{
			var message = string.Format("Item {0} has been moved \n\tOld path:'{1}'\n\tNew path:'{2}'",
				item.Name, oldPath, newPath);
			Log.Info(message);
		}
		
		/// <summary>
		/// Writes item converting log message.
		/// </summary>
		/// <param name="oldItemPath">Old item path.</param>
		/// <param name="newItemPath">New item path</param>
		/// <param name="item">Old item.</param>
		public static void LogCopyItem(string oldItemPath, string newItemPath, Item item)
		{
			var message = string.Format("Item {0} has been copied \n\tOld item path:'{1}'\n\tNew item path:'{2}'",
				item.Name, oldItemPath, newItemPath);
			Log.Info(message);
		}

		/// <summary>
		/// Writes item or folder deletion message.
		/// </summary>
		/// <param name="type">Thetype of item that has been deleted (e.g. "Historical file").</param>
		/// <param name="path">The path of a deleted item.</param>
		public static void LogDelete(string type, string path)
		{
			var message = string.Format("{0} {1} is deleted.", type, path);
			Log.Info(message);
		}

		/// <summary>
		/// Writes an error message to the log.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="node">The SI page Xml-node which caused the error.</param>
		public static void Error(string message, XmlNode node)
		{
			var logMessage = message + "\n\tNode: " + NodeToString(node);
			Log.Error(logMessage);
			errorCount++;
		}

		/// <summary>
		/// Writes an error message to the log.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="ex">A .NET exception.</param>
		public static void Error(string message, Exception ex)
		{
			var logMessage = message + "\n" + ex.Message;
			Log.Error(logMessage);
			errorCount++;
		}

		/// <summary>
		/// Writes an error message to the log.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="item">Sitecore item which caused the error.</param>
		public static void Error(string message, Item item)
		{
			var logMessage = message + "\nItem:" + item.Paths.Path;
			Log.Error(logMessage);
			errorCount++;
		}

		/// <summary>
		/// Writes an error message to the log.
		/// </summary>
		/// <param name="message">Message.</param>
		public static void Error(string message)
		{
			Log.Error(message);
			errorCount++;
		}

		public static int ErrorCount
		{
			get { return errorCount; }
		}

		/// <summary>
		/// Resets errors count..
		/// </summary>
		public static void Reset()
		{
			errorCount = 0;
		}

		/// <summary>
		/// Convert a node to a string, which can be printed.
		/// </summary>
		/// <param name="node">Xml node which should be converted to string</param>
		/// <returns>Returns the string representation of the node</returns>
		protected static string NodeToString(XmlNode node)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<");
			sb.Append(node.Name);
			sb.Append(" ");
			foreach (XmlAttribute attribute in node.Attributes)
			{
				sb.Append(attribute.Name + "=\"" + attribute.Value + "\" ");
			}
			sb.Append(">");
			return sb.ToString();
		}
	}
}
