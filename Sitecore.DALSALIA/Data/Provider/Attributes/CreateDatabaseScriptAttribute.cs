/*
 * Marks a provider class or interface with a create script name plus tags; several may stack, and
 * ScriptManager runs them when creating a database.
 */
namespace Sitecore.DALSALIA.Data.Provider.Attributes {
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple=true)]
    public class CreateDatabaseScriptAttribute : DatabaseScriptAttributeBase {
        public CreateDatabaseScriptAttribute(string script, params string[] tags) : base(script, tags) {}
    }
}
