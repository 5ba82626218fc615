#region Namespace Include

using Sitecore.DALSALIA.Data.Provider.Attributes;

#endregion

namespace Sitecore.DALSALIA.Data.Provider.Attributes
{
  /// <summary>
  /// Database script logic.
  /// </summary>
  public interface IDatabaseScript
  {
    #region Properties

    /// <summary>
    /// Gets the database script flags, used to indicate usage of script in
    /// this tool.
    /// </summary>    
    ScriptFlags Flags { get; }

    /// <summary>
    /// Gets the script.
    /// </summary>    
    string Script { get; }

    /// <summary>
    /// Gets the database script tags
    /// </summary>
    string[] Tags { get; }

    #endregion Properties

    #region Methods
    #region Public Methods

    /// <summary>
    /// Returns true if the script applicable to a database provider.
    /// </summary>
    /// <param name="provider">The provider to be checked.</param>
    /// <returns>When script is applicable to database provider, returns true; false otherwise.</returns>
    bool Applies(IDbProvider provider);

    #endregion
    #endregion Methods
  }
}
