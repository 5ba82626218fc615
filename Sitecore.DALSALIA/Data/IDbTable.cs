namespace Sitecore.DALSALIA.Data
{
  /// <summary>
  /// The database table.
  /// </summary>
  public interface IDbTable
  {
    /// <summary>
    /// Gets the database table name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Returns the tables records count.
    /// </summary>
    /// <returns>Returns the tables records count.</returns>
    long Count();
  }
}
