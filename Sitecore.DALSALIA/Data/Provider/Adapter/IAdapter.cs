namespace Sitecore.DALSALIA.Data.Provider.Adapter
{
  public interface IAdapter
  {
    #region Public Methods
   
    /// <summary>
    /// Adapts the specified field.
    /// </summary>
    /// <param name="field">The field.</param>
    /// <param name="tableName">Name of the table.</param>
    /// <returns>Adapted field.</returns>
    Field Adapt(Field field, string tableName);
    #endregion 
  }
}
