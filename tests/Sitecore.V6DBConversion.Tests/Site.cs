/*
 * Starts the conversion site for the tests and stops it when the tests are done, and lets the
 * tests act as signed-in visitors. Site runs the database script and then the server script, and
 * polls the login page until it answers. Browser sends each request through one cookie container
 * and keeps the last 200 response so that Post can replay that page's hidden fields. Send turns
 * every HTTP answer, including error statuses and redirects, into a Page. Page.Text strips the
 * tags so that tests can match plain text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Sitecore.V6DBConversion.Tests
{
  /// <summary>
  /// The conversion site as the README serves it (databases.sh, then serve.sh on CONVERSION_PORT, default 8014),
  /// started once for the tests and stopped after them.
  /// </summary>
  public sealed class Site : IDisposable
  {
    /// <summary>
    /// Four levels up from the test binaries' folder, so this path depends on where the build
    /// writes its output.
    /// </summary>
    public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Sitecore.V6DBConversion"));
    /// <summary>
    /// The port can be changed through the environment, and every Browser request URL is built by
    /// appending a relative page to this path.
    /// </summary>
    public readonly string Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("CONVERSION_PORT") ?? "8014") + "/sitecore/admin/upgrade/";
    private readonly Process server;

    public Site()
    {
      // The databases must exist before the server starts, so the constructor waits for this
      // script to exit.
      Run("databases.sh").WaitForExit();
      // The server script is not awaited, and the process is kept so that Dispose can signal it.
      server = Run("serve.sh");
      // Polls up to 120 times with a 500 ms pause, so the site gets roughly a minute plus the
      // request times to answer before the constructor throws.
      for (int i = 0; i < 120; i++)
      {
        try
        {
          // A refused connection surfaces as a WebException and is swallowed. A non-200 answer,
          // such as an error page, is returned as a Page, so the loop keeps waiting.
          if (new Browser(this).Get("Login.aspx").Status == HttpStatusCode.OK)
            return;
        }
        catch (WebException)
        {
        }
        Thread.Sleep(500);
      }
      throw new InvalidOperationException("The site did not start at " + Url);
    }

    // The site's databases as databases.sh makes them (with "archive": the archive database converted).
    public void Reset(string databases = "")
    {
      // With no argument, the script path is followed by a trailing space that bash ignores, so
      // the default build is made. A name like "archive" becomes the script's first argument.
      Run("databases.sh " + databases).WaitForExit();
    }

    private static Process Run(string script)
    {
      // The script path and any arguments form one argument string for bash.
      var info = new ProcessStartInfo("bash", Path.Combine(Folder, script)) { UseShellExecute = false };
      return Process.Start(info);
    }

    public void Dispose()
    {
      // serve.sh stops its servers on TERM.
      Process.Start("kill", "-TERM " + server.Id).WaitForExit();
      // Waits at most 10 seconds for the server script to exit after TERM.
      server.WaitForExit(10000);
    }
  }

  /// <summary>One visitor: keeps the session cookie, follows no redirect, posts forms back with their hidden fields.</summary>
  public class Browser
  {
    private readonly Site site;
    /// <summary>
    /// One container per visitor keeps the session cookie across every Get and Post of this
    /// Browser, so two Browsers are two separate sessions.
    /// </summary>
    private readonly CookieContainer cookies = new CookieContainer();

    public Browser(Site site)
    {
      this.site = site;
    }

    /// <summary>
    /// Only responses with status 200 replace this, so a redirect after a post leaves the form page
    /// in place for the next Post.
    /// </summary>
    public Page Last { get; private set; }

    public Page Get(string page)
    {
      return Send(page, null);
    }

    // Posts the last page's form back with its hidden fields and these values.
    public Page Post(string page, params string[] nameValues)
    {
      var form = new StringBuilder();
      // Last must hold an earlier 200 page. The pattern only matches inputs whose attributes come
      // in the order type, name, id, value; values are HTML-decoded before being URL-escaped.
      foreach (Match hidden in Regex.Matches(Last.Body, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
        form.Append(Uri.EscapeDataString(hidden.Groups[1].Value)).Append('=').Append(Uri.EscapeDataString(WebUtility.HtmlDecode(hidden.Groups[2].Value))).Append('&');
      // nameValues alternates names and values, so it must have an even length; each pair is
      // appended after the hidden fields, and the body keeps a trailing '&'.
      for (int i = 0; i < nameValues.Length; i += 2)
        form.Append(Uri.EscapeDataString(nameValues[i])).Append('=').Append(Uri.EscapeDataString(nameValues[i + 1])).Append('&');
      return Send(page, form.ToString());
    }

    public Page SignIn(string returnUrl)
    {
      // The GET puts the login form into Last, so the following Post carries its hidden fields.
      Get("Login.aspx?returnUrl=" + Uri.EscapeDataString(returnUrl));
      return Post("Login.aspx?returnUrl=" + Uri.EscapeDataString(returnUrl), "txtUserName", "admin", "txtPassword", "b", "btnLogin", "Sign in");
    }

    private Page Send(string page, string form)
    {
      var request = (HttpWebRequest)WebRequest.Create(site.Url + page);
      request.CookieContainer = cookies;
      // Redirects are not followed, so tests can read the 302 status and its Location header.
      request.AllowAutoRedirect = false;
      if (form != null)
      {
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        byte[] data = Encoding.UTF8.GetBytes(form);
        using (var stream = request.GetRequestStream())
          stream.Write(data, 0, data.Length);
      }
      HttpWebResponse response;
      try
      {
        // Error statuses raise a WebException that carries the response; that response is read
        // like any other. A failure without a response, such as a refused connection, propagates
        // to the caller.
        response = (HttpWebResponse)request.GetResponse();
      }
      catch (WebException ex) when (ex.Response != null)
      {
        response = (HttpWebResponse)ex.Response;
      }
      using (response)
      using (var reader = new StreamReader(response.GetResponseStream()))
      {
        var result = new Page { Status = response.StatusCode, Location = response.Headers["Location"], Body = reader.ReadToEnd() };
        if (result.Status == HttpStatusCode.OK)
          Last = result;
        return result;
      }
    }
  }

  public class Page
  {
    public HttpStatusCode Status;
    public string Location;
    public string Body;

    // The page's text without its tags, spaces collapsed.
    public string Text
    {
      // Each tag becomes a space before whitespace runs collapse to one space. For example,
      // "<p>a</p><b>c</b>" gives " a  c " and then " a c ". Entities such as &#39; stay encoded.
      get { return Regex.Replace(Regex.Replace(Body, "<[^>]*>", " "), "\\s+", " "); }
    }
  }
}
