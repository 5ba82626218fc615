/*
 * Defines the contract for a database-specific converter. CanHandle tells whether it fits a given
 * DataProvider, Initialize binds it, and Duplicate yields another instance. The other members
 * report status, update the schema, rewrite field values or item definition parts through
 * caller-supplied delegates, or run raw commands.
 */
using Sitecore.Data;
using Sitecore.Data.DataProviders;
using Sitecore.Install.Framework;
using Sitecore.V6DBConversion.Providers;
using System;

namespace Sitecore.V6DBConversion.Providers
{
	public abstract class DatabaseConversionProvider : AspectBase
	{
		public enum ItemDefinitionPart
		{
			Name,
			MasterID,
			TemplateID,
			ParentID,
			Created
		}

		[Flags]
		public enum UpdateMode
		{
			Undefined = 0x0,
			Content = 0x1,
			Archive = 0x2,
			/// <summary>
			/// All is the union of Content and Archive, so a mode can be tested one flag at a time.
			/// </summary>
			All = 0x3
		}

		public delegate string UpdateFieldValueDelegate(string value);

		public delegate string UpdateFieldValueDelegate2(string value, out bool changed, bool isArchive);

		public delegate Guid UpdateItemDefenitionPartDelegate(Guid value);

		public virtual bool SafeToReadLegasyItems
		{
			get
			{
				// Subclasses that can read legacy items override this default.
				return false;
			}
		}

		public abstract bool CanHandle(DataProvider dataProvider);

		public abstract void Initialize(DataProvider dataProvider);

		public abstract DatabaseConversionProvider Duplicate();

		public abstract DatabaseStatus GetDatabaseStatus();

		public abstract bool UpdateDBSchema(IOutput output);

		public abstract int UpdateFieldValues(ID fieldId, UpdateFieldValueDelegate updateFunction, UpdateMode updateMode, bool skipEmpty);

		public abstract int UpdateFieldValues(UpdateFieldValueDelegate2 updateFunction, bool skipEmpty, string type);

		public abstract int UpdateItemDefinition(ItemDefinitionPart definitionPart, UpdateItemDefenitionPartDelegate updateFunction, UpdateMode updateMode, bool skipEmpty);

		public abstract int ExecuteNonQuery(string commandText, params object[] parameters);
	}
}
