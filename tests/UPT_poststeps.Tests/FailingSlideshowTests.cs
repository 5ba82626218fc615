/*
 * Checks that a slideshow whose MediaRoot points elsewhere before the post step is logged as
 * unconvertible and its old media root is kept.
 */
using Sitecore.Data.Items;
using Xunit;

namespace UPT_poststeps.Tests
{
  [Collection("databases")]
  public class FailingSlideshowTests
  {
    [Fact]
    public void TheOldMediaRootIsKeptWhileASlideshowCannotBeConverted()
    {
      // The edit runs in prepare, after Fill and before RunPostStep.
      string log = PostStepRun.Run(() =>
      {
        Item gallery = PostStepRun.Master.GetItem("/sitecore/content/Intranet/Home/News/Gallery");
        using (new EditContext(gallery))
          gallery.Fields["MediaRoot"].Value = "/sitecore/media library/none";
      });
      Assert.Contains("Can't convert slideshow /sitecore/content/Intranet/Home/News/Gallery", log);
      Assert.NotNull(PostStepRun.Master.GetItem("/sitecore/media library/Slideshow images/Gallery/sunrise"));
    }
  }
}
