namespace Sitecore.DALSALIA.Data.Provider.Attributes
{
    public class DropDatabaseScriptAttribute : DatabaseScriptAttributeBase
    {
        #region Constructors and Destructors

        public DropDatabaseScriptAttribute(string script, params string[] tags)
            : base(script, tags)
        {
        }

        #endregion
    }
}
