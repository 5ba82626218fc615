// Converts the 5.x masters of a database into v6 branch templates. Each master under /sitecore/masters becomes a branch
// template under /sitecore/templates/Branches with the master's ID and name, so that the MasterIDs and the __Masters
// values naming it still hold; the branch's "$name" item is a copy of the master (its template, field values and
// subitems). The obsolete masters that ObsoleteMastersHelper maps to v6 templates are recycled instead (the Update fields
// step points their references at those templates), and so is the masters folder once it is empty.
namespace Sitecore.V6DBConversion.Processors
{
  using System;
  using Sitecore.Data;
  using Sitecore.Data.Items;
  using Sitecore.Data.Managers;
  using Sitecore.SecurityModel;
  using Sitecore.StringExtensions;
  using Sitecore.V6DBConversion.Helpers;

  public class MasterConversionProcessor
  {
    internal static readonly string MastersPath = "/sitecore/masters";
    internal static readonly string BranchesPath = "/sitecore/templates/Branches";

    private readonly IOutput output;

    public MasterConversionProcessor(IOutput output)
    {
      this.output = output;
    }

    public ProcessingResult Process(Database database)
    {
      using (new SecurityDisabler())
      {
        Item masters = database.GetItem(MastersPath);
        if (masters == null)
        {
          output.Info("There are no masters ('{0}'). Skipped.".FormatWith(MastersPath));
          return ProcessingResult.Skipped;
        }
        Item templates = database.GetItem("/sitecore/templates");
        if (templates == null)
        {
          output.Error("Cannot find '/sitecore/templates'.");
          return ProcessingResult.Failed;
        }

        int converted = 0;
        try
        {
          using (new OptimizationContext())
          {
            Item branches = database.GetItem(BranchesPath) ?? templates.Add("Branches", new TemplateID(TemplateIDs.Folder));
            foreach (Item master in masters.Children)
            {
              string path = master.Paths.FullPath;
              if (ObsoleteMastersHelper.ObsoleteMasters.ContainsKey(master.ID))
              {
                master.Recycle();
                output.Info("Master '{0}' is replaced by a template: recycled".FormatWith(path));
                continue;
              }

              // The master's copy (new IDs) is the "$name" item; the master makes way for the branch of its ID.
              Item instance = master.CopyTo(branches, "$name");
              master.Delete();
              Item branch = ItemManager.AddFromTemplate(master.Name, TemplateIDs.BranchTemplate, branches, master.ID);
              instance.MoveTo(branch);
              output.Info("Master '{0}' converted to branch template '{1}'".FormatWith(path, branch.Paths.FullPath));
              converted++;
            }

            if (!database.GetItem(masters.ID).HasChildren)
            {
              masters.Recycle();
            }
          }
        }
        catch (Exception ex)
        {
          output.Error("Failed to convert masters to branch templates", ex);
          return ProcessingResult.Failed;
        }

        output.Info("{0} master{1} converted to branch templates".FormatWith(converted, converted == 1 ? " was" : "s were"));
        return ProcessingResult.Successed;
      }
    }
  }
}
