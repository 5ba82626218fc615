namespace UPT_poststeps
{
  using System.Text.RegularExpressions;
  using Sitecore.Configuration;
  using Sitecore.Data;
  using Sitecore.Security.Accounts;
  using Sitecore.SecurityModel;

  /// <summary>
	/// Converts portal proepties, which used to be stored by user id (related to Person item) into the new
	/// storage with user identifier (domain\username)
	/// </summary>
	public class PortalPropertiesMover
	{

		#region Properties
		protected static DataManager dataManager;
		protected static Regex personalSerializationRegex;
		protected static Regex personalizationDataRegex;
		#endregion

		static PortalPropertiesMover()
		{
			// change personal serialization

			personalSerializationRegex = new Regex(
@"(^.*\w{8}_\w{4}_\w{4}_\w{4}_\w{12})/(.*)_\w{8}_\w{4}_\w{4}_\w{4}_\w{12}/FrameworkPersonalizationData");


			personalizationDataRegex = new Regex(
@"(^.*?)_\w{8}_\w{4}_\w{4}_\w{4}_\w{12}_(.*)");
		}

		/// <summary>
		/// Moves portal propertias
		/// </summary>
		public static void Run()
		{
			Database db = Factory.GetDatabase("master");
			if(db == null)
			{
				Logger.Error("Can't retrieve master database. Portal properties will not be moved");
				return;
			}
			dataManager = db.DataManager;
			if( dataManager == null)
			{
				Logger.Error("Can't retrieve datamanager for master database");
				return;
			}
			foreach (string key in dataManager.GetPropertyKeys("%"))
			{
				if (!ConvertPersonalSerialization(key)) 
				{
					ConvertPersonalizationData(key);
				}
			}
		}

		/// <summary>
		/// Check if this is a personal serialization storage
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		protected static bool ConvertPersonalSerialization(string key)
		{
			Match serMatch = personalSerializationRegex.Match(key);
			if(serMatch.Success)
			{
				string userName = serMatch.Groups[2].Value;
				string providerFirstPart = serMatch.Groups[1].Value;
				string domain = GetUserDomain(userName);
				if(string.IsNullOrEmpty(domain))
				{
					return false;
				}
				string newKey = string.Format(
					"{0}/{1}\\{2}/FrameworkPersonalizationData", providerFirstPart, domain, userName); 
				RenameProperty(key, newKey);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Check if this is a personalization data storage
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		protected static bool ConvertPersonalizationData(string key)
		{
			Match perDataMatch = personalizationDataRegex.Match(key);
			if(perDataMatch.Success)
			{
				string userName = perDataMatch.Groups[1].Value;
				string keyEnd = perDataMatch.Groups[2].Value;
				string domain = GetUserDomain(userName);
				if(string.IsNullOrEmpty(domain))
				{
					return false;
				}
				string newKey = 
					string.Format("{0}_{0}\\{1}_{2}", domain, userName, keyEnd);
				RenameProperty(key, newKey);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Rename one property
		/// </summary>
		/// <param name="oldName"></param>
		/// <param name="newName"></param>
		protected static void RenameProperty(string oldName, string newName)
		{
			string val = dataManager.GetProperty(oldName);
			if(dataManager.SetProperty(newName, val))
			{
				dataManager.RemoveProperty(oldName, false);
				Logger.Info("Property key "+oldName+" has been renamed to "+newName);
			}
			else
			{
				Logger.Error("Can't rename property "+oldName);
			}

		}
		/// <summary>
		/// Makes a search for user in each domain, returns a domain or an empty string if not found
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		protected static string GetUserDomain(string userName)
		{
			if (Sitecore.Security.Accounts.User.Exists("extranet\\"+userName))
			{
				return "extranet";
			}
			foreach (string domainName in DomainManager.GetDomainNames())
			{
				if (Sitecore.Security.Accounts.User.Exists(domainName+"\\"+userName))
				{
					return domainName;
				}
			}
			Logger.Error("Can't retrieve user domain for '" + userName + "'");
			return string.Empty;
		}
	}
}
