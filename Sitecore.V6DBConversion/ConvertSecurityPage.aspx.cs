/*
 * Serves two kinds of request. The first shows check lists of the security and content databases,
 * and each button packs the selected names and options into arguments for Utils.ShowFrame. A
 * request whose query string carries an action is handled in OnInit: it converts each named
 * database, writes progress as HTML and ends the response before the page renders. Account
 * conversion hands each database and its domain to AccountProcessor. Field conversion builds a map
 * from account item IDs to v6 rule starts over every security database, then passes ConvertValue
 * to the database's conversion provider to rewrite the __Security values.
 */
namespace Sitecore.V6DBConversion
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Text;
  using System.Web;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using Sitecore.Caching;
  using Sitecore.Configuration;
  using Sitecore.Data.Items;
  using Sitecore.Security.Domains;
  using Sitecore.StringExtensions;
  using Sitecore.V6DBConversion.Processors;
  using Sitecore.V6DBConversion.Providers;
  using Sitecore.V6DBConversion.Web;

  /// <summary>
  /// Converts the security of the 5.x databases: the accounts of the security databases become users, roles and
  /// profiles of their domains (AccountProcessor), and the __Security values of the content databases become v6 access
  /// rules. A 5.x value lists accounts by the ID of their item in a security database, each with its rights:
  /// "{account ID}:+read,-write|{account ID}:+read"; the v6 value names the account and gives the rights on the item and
  /// on its descendants: "ar|sitecore\Editors|pe|+item:read|-item:write|pd|+item:read|-item:write|". An item that does
  /// not inherit security (5.x "__Inherit security" 0) gets "ar|Everyone|pe|-item:inherit|". An account that no security
  /// database holds is named TemporaryAccountPrefix followed by its ID; the security cleanup removes its rules.
  /// </summary>
  public class ConvertSecurityPage : AdminPage
  {
    protected HtmlForm mainForm;
    protected MultiView mlvMain;
    protected View viewMain;
    protected CheckBoxList cblSecurityDatabases;
    protected CheckBox cbDomainClearing;
    protected CheckBox cbPreserveIds;
    protected CheckBox cbAddClientUserRole;
    protected Button btnConvertAccounts;
    protected CheckBoxList cblContentDatabases;
    protected Button btnConvertSecurityField;
    protected View viewNoData;
    protected Panel pnlResponse;

    private const string EveryoneRole = "Everyone";

    private readonly IOutput output = new DefaultOutput();

    // The account rule start ("au|domain\name|" or "ar|domain\name|") of each account item of the security databases.
    private Dictionary<Guid, string> accounts;

    public static string TemporaryAccountPrefix
    {
      get { return "unresolved\\"; }
    }

    // Whether the value is a v6 access-rule string.
    public static bool IsAlreadyConverted(string value)
    {
      // Only the prefix is checked; the rest of the value is not validated.
      return value.StartsWith("au|") || value.StartsWith("ar|");
    }

    protected override void OnInit(EventArgs e)
    {
      var action = Request.QueryString["action"];
      if (!action.IsNullOrEmpty())
      {
        // The click handlers join the names with '|', so "master|web" gives two names. A missing
        // db parameter gives none, and then nothing is converted but the response still ends.
        var databases = (Request.QueryString["db"] ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        switch (action)
        {
          case "ConvertAccounts":
            foreach (var database in databases)
            {
              // The setting's AdditionalInfo is used as the domain name, the same value the list
              // shows in brackets. Each flag is true only for "1", which the handler sends for a
              // checked box. Results are not checked, so a failed database does not stop the next
              // one.
              this.ConvertAccounts(database, SelectDatabases.Settings[database].AdditionalInfo, Request.QueryString["clear"] == "1",
                Request.QueryString["ids"] == "1", Request.QueryString["client"] == "1");
            }
            break;
          case "ConvertSecurityField":
            Array.ForEach(databases, database => this.ConvertSecurityField(database));
            break;
          default:
            Utils.Out("Unknown action type", "color:red");
            break;
        }

        // Ends the request here, so the action's output is the whole response and the page's form
        // is never rendered for it.
        Response.End();
      }

      base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
      // The lists are filled only on the first request; on a postback they keep their items and
      // the user's selection.
      if (IsPostBack)
      {
        return;
      }

      foreach (var name in SelectDatabases.GetByType(SelectDatabases.DatabaseType.Security))
      {
        cblSecurityDatabases.Items.Add(new ListItem("{0} (domain {1})".FormatWith(name, SelectDatabases.Settings[name].AdditionalInfo), name) { Selected = true });
      }

      Utils.AddRange(cblContentDatabases.Items, SelectDatabases.GetByType(SelectDatabases.DatabaseType.Content), true);
      // Falls back to the no-data view when neither kind of database is configured.
      mlvMain.SetActiveView(cblSecurityDatabases.Items.Count + cblContentDatabases.Items.Count > 0 ? viewMain : viewNoData);
    }

    protected void ConvertAccounts_Click(object sender, EventArgs e)
    {
      // With nothing selected no frame is shown.
      var databases = Utils.GetSelectedValues(cblSecurityDatabases);
      if (databases.Length == 0)
      {
        return;
      }

      var args = new NameValueCollection();
      args.Add("action", "ConvertAccounts");
      // Joined with '|', which OnInit splits again.
      args.Add("db", String.Join("|", databases));
      args.Add("clear", cbDomainClearing.Checked ? "1" : "0");
      args.Add("ids", cbPreserveIds.Checked ? "1" : "0");
      args.Add("client", cbAddClientUserRole.Checked ? "1" : "0");
      Utils.ShowFrame(pnlResponse, args);
    }

    protected void ConvertSecurityField_Click(object sender, EventArgs e)
    {
      var databases = Utils.GetSelectedValues(cblContentDatabases);
      if (databases.Length == 0)
      {
        return;
      }

      var args = new NameValueCollection();
      args.Add("action", "ConvertSecurityField");
      args.Add("db", String.Join("|", databases));
      Utils.ShowFrame(pnlResponse, args);
    }

    public ProcessingResult ConvertAccounts(string databaseName, string domainName, bool domainClearing, bool preserveIds, bool addClientUserRole)
    {
      // Names are HTML-encoded because Utils.Out writes HTML, as the bold tags show.
      Utils.Out("<b>Database '{0}', domain '{1}'</b>".FormatWith(HttpUtility.HtmlEncode(databaseName), HttpUtility.HtmlEncode(domainName)));
      var database = Factory.GetDatabase(databaseName, true);
      var domain = Factory.GetDomain(domainName);
      // An unknown domain returns Failed before any account is processed.
      if (domain == null)
      {
        output.Error("Cannot find domain '{0}'.".FormatWith(domainName));
        return ProcessingResult.Failed;
      }

      var processor = new AccountProcessor(output) { DomainClearing = domainClearing, PreserveIds = preserveIds, AddClientUserRole = addClientUserRole };
      var result = processor.Process(database, domain);
      if (result == ProcessingResult.Successed)
      {
        Utils.Out("Done.");
      }

      return result;
    }

    public ProcessingResult ConvertSecurityField(string databaseName)
    {
      Utils.Out("<b>Database '{0}'</b>".FormatWith(HttpUtility.HtmlEncode(databaseName)));
      var database = Factory.GetDatabase(databaseName, true);
      var provider = ProviderFactory.GetProvider(database);
      // Skipped covers both a database without a conversion provider and a provider without the
      // security field aspect.
      var conversionProvider = provider == null ? null : provider.GetAspect<ISecurityFieldConversionProvider>();
      if (conversionProvider == null)
      {
        output.Info("Skipped. The database has no security field conversion provider.");
        return ProcessingResult.Skipped;
      }

      // The map is rebuilt for every content database from every configured security database, so
      // a run over two content databases reads the security databases twice.
      this.LoadAccounts();
      var count = conversionProvider.ConvertSecurityField(this.ConvertValue);
      output.Info("{0} item{1} changed.".FormatWith(count, count == 1 ? string.Empty : "s"));
      // Caches are cleared after the rewrite, so items read later are not served from values
      // cached before it.
      CacheManager.ClearAllCaches();
      Utils.Out("Done.");
      return ProcessingResult.Successed;
    }

    private void LoadAccounts()
    {
      // Entries are set with the indexer, not Add, so an ID found in more than one security
      // database keeps the entry of the last one read.
      accounts = new Dictionary<Guid, string>();
      foreach (var name in SelectDatabases.GetByType(SelectDatabases.DatabaseType.Security))
      {
        var domain = Factory.GetDomain(SelectDatabases.Settings[name].AdditionalInfo);
        if (domain == null)
        {
          // That database's accounts stay out of the map, so ConvertValue gives them the
          // unresolved prefix.
          output.Warn("Cannot find domain '{0}': the accounts of database '{1}' are not resolved.".FormatWith(SelectDatabases.Settings[name].AdditionalInfo, name));
          continue;
        }

        Utils.IterateItems(Factory.GetDatabase(name, true), item => this.AddAccount(item, domain));
      }
    }

    private void AddAccount(Item item, Domain domain)
    {
      if (item.TemplateID == TemplateIDs.User)
      {
        // A user item Admin in the sitecore domain gives "au|sitecore\Admin|". Items of any
        // template other than User or Role add nothing.
        accounts[item.ID.Guid] = "au|" + domain.GetFullName(item.Name) + "|";
      }
      else if (item.TemplateID == TemplateIDs.Role)
      {
        // Role names go through AccountProcessor.MapRoleName before the domain's full name is
        // taken.
        accounts[item.ID.Guid] = "ar|" + domain.GetFullName(AccountProcessor.MapRoleName(item.Name)) + "|";
      }
    }

    private string ConvertValue(string value, bool breakInheritance, Guid itemId, bool processingArchive)
    {
      // A value that already starts with a v6 rule is returned as is, so running the step again
      // leaves converted values unchanged.
      if (IsAlreadyConverted(value))
      {
        return value;
      }

      var rules = new StringBuilder();
      // Empty entries from doubled or trailing '|' are dropped. An empty value yields no account
      // rules, only the inheritance rule below when it applies.
      foreach (var entry in value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var separator = entry.IndexOf(':');
        // An entry without ':' is taken whole as the account ID and has no rights.
        var accountId = separator < 0 ? entry : entry.Substring(0, separator);
        string account;
        // An entry that is not an ID, or whose ID no loaded account has, becomes a role rule under
        // the prefix: "{X}:+read" with an unknown {X} starts "ar|unresolved\{X}|".
        if (!Data.ID.IsID(accountId) || !accounts.TryGetValue(Data.ID.Parse(accountId).Guid, out account))
        {
          account = "ar|" + TemporaryAccountPrefix + accountId + "|";
        }

        var permissions = new StringBuilder();
        // Each right keeps its first character as the sign and puts "item:" before the rest, so
        // "-delete" becomes "-item:delete|". An entry with no rights leaves this empty and yields
        // "pe|pd|".
        foreach (var right in (separator < 0 ? string.Empty : entry.Substring(separator + 1)).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
          permissions.Append(right.Substring(0, 1)).Append("item:").Append(right.Substring(1)).Append('|');
        }

        // Rules follow in the order of the entries.
        rules.Append(account).Append("pe|").Append(permissions).Append("pd|").Append(permissions);
      }

      if (breakInheritance)
      {
        // Appended after every account rule.
        rules.Append("ar|").Append(EveryoneRole).Append("|pe|-item:inherit|");
      }

      return rules.ToString();
    }
  }
}
