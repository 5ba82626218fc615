using System;
using System.Configuration.Provider;
using System.Web.UI;
using Sitecore.Globalization;

namespace Sitecore.V6DBConversion.Providers
{
  using System.Configuration.Provider;
  using System.Runtime.CompilerServices;


  using Sitecore.Collections;
  using Sitecore.Data;
  using Sitecore.Data.Fields;
  using Sitecore.Diagnostics;

  public delegate string ConvertSecurityFieldDelegate(string securityFieldValue, bool breakInheritance, Guid itemID, bool processingArchive);

  public interface ISecurityFieldConversionProvider
  {
    /// <summary>
    /// Performs a conversion of __Security fields in items and archives.
    /// </summary>
    /// <param name="convertSecurityField">A delegate used in order to convert security fields.</param>
    /// <returns>Number of modified items.</returns>
    int ConvertSecurityField(ConvertSecurityFieldDelegate convertSecurityField);
  }
}
