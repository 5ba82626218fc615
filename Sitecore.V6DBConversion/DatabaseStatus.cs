/*
 * Lists four conversion states a database can be in.
 */
namespace Sitecore.V6DBConversion
{
  public enum DatabaseStatus
  {
    NotConverted,
    Converted,
    NotSupported,
    NotValid
  }
}
