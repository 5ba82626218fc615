namespace Sitecore.DALSALIA.UI.Data.Form
{
  #region Namespace Include

  using Sitecore.DALSALIA.Data;
  using Sitecore.DALSALIA.Data.Provider;

  #endregion

  public interface IProviderArgsBuilder
  {
    #region Properties

    string Connection { get; }

    bool DeleteIfExist { get; }

    DataSource Provider { get; }

    /// <summary>
    /// Gets the provider args.
    /// </summary>
    /// <value>
    /// The provider args.
    /// </value>
    ProviderArgs ProviderArgs { get; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Sets the args.
    /// </summary>
    /// <param name="args">The args.</param>
    void SetArgs(ProviderArgs args);

    /// <summary>
    /// Tests the before start.
    /// </summary>
    /// <returns>
    /// The test before start.
    /// </returns>
    bool TestBeforeStart();

    #endregion
  }
}
