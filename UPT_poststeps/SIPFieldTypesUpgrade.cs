namespace UPT_poststeps
{
	using System.Collections;

	using Sitecore.Data;
	using Sitecore.Data.Items;
	using Sitecore.SecurityModel;

	/// <summary>
	/// Type field for the SIP "template fields" should be changed
	/// to match the new SIP version field types.
	/// Note: changees only ORIGINAL field.
	/// </summary>
	public static class SIPFieldTypesUpgrade
	{
		// ID of SIP 5 "Template field" template
		private static readonly ID TemplateFieldTemplateID = new ID("{455A3E98-A627-4B40-8035-E683A0331AC7}");

		/// <summary>
		/// Starts converting obsolete field types of SIP.
		/// </summary>
		/// <param name="templatesRoot">Root of templates in content tree.</param>
		/// <param name="typesForChange">Types for change. Key - current type, value - should be changed.
		/// Note: key case sensitive, value - case insensitive.</param>
		public static void Run(Item templatesRoot, IDictionary typesForChange)
		{
			using (new SecurityDisabler())
			{
				ConvertTypes(templatesRoot, typesForChange);
			}
		}
		#region private methods
		private static void ConvertTypes(Item item, IDictionary typesForChange)
		{
			if (item.TemplateID == TemplateFieldTemplateID)
			{
				try
				{
					string typeValue = item.Fields["Type"].Value;

					if (typesForChange.Contains(typeValue))
					{
						using (new EditContext(item))
						{
							Logger.Info(string.Format("Type field of [{0}] template item was changed: '{1}' to '{2}'.",
								item.Paths.FullPath, typeValue, typesForChange[typeValue]));

							item.Fields["Type"].Value = typesForChange[typeValue].ToString();
						}
					}
				}
				catch (System.Exception exc)
				{
					Logger.Error("Error processing item " + item.Paths.FullPath, exc);
				}
			}
			else if (item.HasChildren)
			{
				foreach (object i in item.GetChildren())
				{
					if (i is Item)
					{
						ConvertTypes(i as Item, typesForChange);
					}
				}
			}
		}
		#endregion
	}
}
