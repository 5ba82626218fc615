/*
 * Runs SQL scripts declared by attributes on a provider type, loading each one from an embedded
 * resource. Create runs the CreateDatabaseScript pass and then the InitDatabaseScript pass,
 * stopping if the first fails; drop and finalize each run one pass. A pass first checks for an
 * attribute declared directly on the provider type, then collects every matching attribute
 * including inherited ones, and skips those whose Applies returns false. Failures come back as a
 * ProcessResult with ExitCode.ERROR instead of an exception.
 */
namespace Sitecore.DALSALIA.Data.Provider.Script {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Sitecore.DALSALIA.Data.Provider.Attributes;
    using Sitecore.DALSALIA.Processes;

    public class ScriptManager {
		#region Public methods

		/// <summary>
		/// Executes the create scripts.
		/// </summary>
		/// <param name="provider">A database provider.</param>
		public static ProcessResult ExecuteCreateScripts(IDbProvider provider) {
	        var result = ExecuteScripts(provider, typeof(CreateDatabaseScriptAttribute));
			if (result.Failed)
				return result;

	        return ExecuteScripts(provider, typeof(InitDatabaseScriptAttribute));
		}

		/// <summary>
		/// Executes the drop scripts.
		/// </summary>
		/// <param name="provider">A database provider.</param>
		public static ProcessResult ExecuteDropScripts(IDbProvider provider) {
			return ExecuteScripts(provider, typeof(DropDatabaseScriptAttribute));
		}

		/// <summary>
		/// Executes the finalize scripts.
		/// </summary>
		/// <param name="provider">A database provider.</param>
		public static ProcessResult ExecuteFinalizeScripts(IDbProvider provider) {
			return ExecuteScripts(provider, typeof(FinalizeDatabaseScriptAttribute));
		}

		/// <summary>
		/// Loads the script.
		/// </summary>
		/// <param name="script">The script.</param>
		public static string LoadScript(string script) {
			// Slashes become dots to form the manifest resource name; e.g. "mssql/create.sql"
			// becomes "Sitecore.scripts.mssql.create.sql".
			var scriptName = "Sitecore.scripts." + script.Replace('/', '.');
			Stream scriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(scriptName);
			Diagnostic.Assert.IsNotNull(scriptStream, "Resource " + scriptName + " was not found.");
	
			using (TextReader reader = new StreamReader(scriptStream)) {
				return reader.ReadToEnd();
			}
		}
		#endregion

		#region Private methods

		private static ProcessResult ExecuteScripts(IDbProvider provider, Type attributeType) {
			var attribute = (IDatabaseScript)AttributeUtil.GetClassCustomAttribute(provider.GetType(), attributeType);

			if (attribute != null)
				return ExecuteScripts(ExtractScripts(provider.GetType(), attributeType), provider);

			// With no attribute of this type, the pass counts as a success with empty output.
			return new ProcessResult(string.Empty, string.Empty, ExitCode.SUCCESSFUL, false);
		}

		private static ProcessResult ExecuteScripts(IEnumerable<IDatabaseScript> scripts, IDbProvider provider) {
			// The first script that throws ends the pass, so later scripts in it do not run.
			try {
				foreach (var attribute in scripts) {
					if (!attribute.Applies(provider))
						continue;

					provider.ExecuteScript(LoadScript(attribute.Script), attribute);
				}
			}
			catch (TimeoutException ex) {
				return new ProcessResult(string.Empty, ex.ToString(), ExitCode.ERROR, true);
			}
			catch (Exception ex) {
				return new ProcessResult(string.Empty, ex.ToString(), ExitCode.ERROR, false);
			}

			return new ProcessResult(string.Empty, string.Empty, ExitCode.SUCCESSFUL, false);
		}

		/// <summary>
		/// Extracts all the scripts.
		/// </summary>
		/// <param name="providerType">The type of the provider.</param>
		/// <param name="attributeType">The type of the attribute.</param>
		private static IEnumerable<IDatabaseScript> ExtractScripts(Type providerType, Type attributeType) {
			return Attribute.GetCustomAttributes(providerType, attributeType, true).ToArray().Cast<IDatabaseScript>();
		}
		#endregion
	}
}
