/*
 * Names of database tables, kept as string constants for the conversion providers.
 */
namespace Sitecore.V6DBConversion.Providers
{
  public class Tables
  {
    public const string SharedFields = "SharedFields";
    public const string VersionedFields = "VersionedFields";
    public const string UnversionedFields = "UnversionedFields";
    public const string ArchivedFields = "ArchivedFields";
    public const string ArchivedItems = "ArchivedItems";
    public const string Items = "Items";


    /// <summary>
    /// Groups the shared, versioned and unversioned field tables and leaves out the archived and
    /// item tables.
    /// </summary>
    public static readonly string[] FieldsTables = new[] {SharedFields, VersionedFields, UnversionedFields};
  }
}
