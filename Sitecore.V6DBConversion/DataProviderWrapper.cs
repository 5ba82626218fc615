/*
 * Lets code outside the provider read and rewrite single columns in the item and field tables. It
 * wraps an existing SqlDataProvider by pulling its private data API out through reflection and
 * using that API for its own queries. The two Update methods pick the tables to visit from the
 * mode flags and list the matching row ids. For each row they read the stored value, pass it to
 * the caller's delegate and write back only what changed. They return how many rows were written.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sitecore.Data;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Diagnostics;

namespace Sitecore.V6DBConversion
{
	public class DataProviderWrapper : SqlDataProvider
	{
		public readonly SqlDataProvider InnerProvider;
		public readonly SqlDataApi Api;

		/// <summary>
		/// The same reflected API is passed to the base constructor and kept in Api, so both run
		/// queries against one connection.
		/// </summary>
		public DataProviderWrapper( SqlDataProvider innerProvider ) : base( GetApi( innerProvider ) )
		{
			InnerProvider = innerProvider;
			Api = GetApi( innerProvider );
		}

		public new delegate object UpdateItemPropertyDelegate( object value );

		/// <summary>
		/// Flags, so All (3) selects both the live tables and the archive tables.
		/// </summary>
		[Flags]
		public new enum UpdateMode
		{
			Undefined = 0,
			Content = 1,
			Archive = 2,
			All = Content | Archive
		};

		public int UpdateItemDefinition( string propertyName, UpdateItemPropertyDelegate updateFunction,
		                                        UpdateMode updateMode, bool skipEmpty )
		{
			Assert.ArgumentNotNull( propertyName, "propertyName" );
			Assert.ArgumentNotNull( updateFunction, "updateFunction" );

			var updated = 0;

			var tableNameList = new List<string>();
			if( ( updateMode & UpdateMode.Content ) > 0 )
				tableNameList.Add( "Items" );
			if( ( updateMode & UpdateMode.Archive ) > 0 )
				tableNameList.Add( "ArchivedItems" );

			// When skipEmpty is true, rows whose property column holds the empty GUID are left
			// out. The {0}/{1} placeholders are left for the data API's query formatting.
			var whereClause = skipEmpty ? "({0}_property_{1} != '00000000-0000-0000-0000-000000000000')".Replace( "_property_", propertyName ) : string.Empty;

			foreach( var tableName in tableNameList )
			{
				// Archive rows are keyed by RowId because one item id can appear in several
				// archived rows.
				var columnName = tableName == "ArchivedItems" ? "RowId" : "Id";
				var idList = GetIdEnumerator( tableName, columnName, whereClause );
				foreach( var id in idList )
				{
					var oldValue = GetFieldValue( tableName, propertyName, id );
					var newValue = updateFunction.Invoke( oldValue );
					// This compares object references, so a row is written and counted whenever
					// the delegate returns a different object.
					if( newValue != oldValue )
					{
						SetFieldValue( tableName, propertyName, id, newValue );
						updated++;
					}
				}
			}
			return updated;
		}

		public virtual void SetFieldValue( string tableName, string columnName, Guid entryId, object value )
		{
			// Null is stored as an empty string.
			if( value == null )
				value = string.Empty;

			string query = @"UPDATE {0}_tableName_{1}
                 SET {0}_column_{1} = {2}Value{3}
                 WHERE {0}_id_{1} = {2}Id{3}";
			// The key column follows the table name: tables starting with "Archived" use RowId,
			// the others use Id.
			query =
			  query.Replace( "_id_", tableName.StartsWith( "Archived" ) ? "RowId" : "Id" );
			query = query.Replace( "_tableName_", tableName );
			query = query.Replace( "_column_", columnName );

			Api.Execute( query, "Id", entryId, "Value", value );
		}

		public virtual object GetFieldValue( string tableName, string columnName, Guid entryId )
		{
			string query = @"SELECT {0}_column_{1} 
                 FROM {0}_tableName_{1}
                 WHERE {0}_id_{1} = {2}Id{3}";
			query =
			  query.Replace( "_id_", tableName.StartsWith( "Archived" ) ? "RowId" : "Id" );
			query = query.Replace( "_tableName_", tableName );
			query = query.Replace( "_column_", columnName );

			// Returns the first column of the first matching row, or null when no row matches.
			using( var reader = Api.CreateReader( query, "Id", entryId ) )
			{
				if( reader.Read() )
					return reader.InnerReader[0];
			}
			return null;
		}

		protected static SqlDataApi GetApi(SqlDataProvider provider)
		{
			// Reads the private _api field of the base SqlDataProvider type. The "as" cast yields
			// null if that field holds something other than a SqlDataApi.
			var field = typeof (SqlDataProvider).GetField("_api", BindingFlags.IgnoreCase | BindingFlags.NonPublic | BindingFlags.Instance);
			var api = field.GetValue(provider) as SqlDataApi;
			return api;
		}

		public virtual int UpdateFieldValues( ID fieldId, SqlDataProvider.UpdateFieldValueDelegate updateFunction,
										UpdateMode updateMode, bool skipEmpty )
		{
			Assert.ArgumentNotNull( fieldId, "fieldId" );
			Assert.ArgumentNotNull( updateFunction, "updateFunction" );

			int updated = 0;

			var tableNameList = new List<string>();
			if( ( updateMode & UpdateMode.Content ) > 0 )
				tableNameList.AddRange( new[] { "SharedFields", "UnversionedFields", "VersionedFields" } );
			if( ( updateMode & UpdateMode.Archive ) > 0 )
				tableNameList.Add( "ArchivedFields" );

			// The field GUID is written into the filter as a literal. skipEmpty also drops rows
			// whose value is NULL or an empty string.
			var whereClause = "{0}FieldId{1} = '" + fieldId.ToGuid() + "'";
			if( skipEmpty )
				whereClause += " AND {0}Value{1} IS NOT NULL AND {0}Value{1} != ''";

			foreach( var tableName in tableNameList )
			{
				var columnName = tableName == "ArchivedFields" ? "RowId" : "Id";
				IEnumerable<Guid> idList = GetIdEnumerator( tableName, columnName, whereClause );
				foreach( var id in idList )
				{
					var oldValue = GetFieldValue( tableName, id );
					var newValue = updateFunction.Invoke( oldValue );
					if( newValue != oldValue )
					{
						SetFieldValue( tableName, id, newValue );
						updated++;
					}
				}
			}
			return updated;
		}
	}
}
