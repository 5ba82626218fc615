namespace Sitecore.DALSALIA.Data.Provider.Oracle
{
  public interface IServerMessage
  {
    #region Public Properties

    /// <summary>
    /// Gets a value indicating whether this instance has message.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has message; otherwise, <c>false</c>.
    /// </value>
    bool HasMessage { get; }

    /// <summary>
    /// Gets the message.
    /// </summary>
    string Message { get; }

    #endregion Public Properties

    #region Methods

    #region Public Methods

    /// <summary>
    /// Resets the message.
    /// </summary>
    void ResetMessage();

    #endregion Public Methods

    #endregion Methods
  }
}
