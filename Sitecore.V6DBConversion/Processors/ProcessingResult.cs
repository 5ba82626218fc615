/*
 * Outcome a processor reports; the media-link processor returns Successed.
 */
namespace Sitecore.V6DBConversion.Processors
{
  public enum ProcessingResult
  {
    Failed,
    Successed,
    Skipped
  }
}
