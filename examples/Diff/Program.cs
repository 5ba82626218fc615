// Does a caller's part for the diff library (Sitecore.UpgradeFramework.Diff) and no more: reads two serialized item trees (.item files) and two
// file trees, calls GenerateDiff on each pair of items in the trees' common order, applies the command filters of the
// sitecorediff config section (App.config), writes the result with DiffInfo.Serialize(folder) and loads it back.
// Usage: DiffExample.exe <source items> <target items> <source files> <target files> <output folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Filters;
using Sitecore.UpgradeFramework.Diff.Interfaces;

public static class Program
{
  public static int Main(string[] args)
  {
    if (args.Length < 5)
    {
      Console.WriteLine("Usage: DiffExample.exe <source items> <target items> <source files> <target files> <output folder>");
      return 1;
    }
    List<ICommand> commands = new List<ICommand>();
    commands.AddRange(Diff(new TreeIterator(args[0], true, new List<Filter>()), new TreeIterator(args[1], true, new List<Filter>())));
    commands.AddRange(Diff(new TreeIterator(args[2], false, new List<Filter>()), new TreeIterator(args[3], false, new List<Filter>())));
    commands = ApplyFilters(commands, Factory.Instance.GetCommandFilters());

    Directory.CreateDirectory(args[4]);
    DiffInfo diff = new DiffInfo(commands, "Example", "Differences between two item trees and two file trees.", "example");
    diff.Serialize(args[4]);
    foreach (ICommand command in commands)
    {
      Console.WriteLine(command.Description);
    }
    DiffInfo loaded = DiffInfo.LoadDiff(args[4]);
    Console.WriteLine("Wrote {0} commands to {1}; loaded back {2}, the same: {3}", commands.Count,
      Path.Combine(args[4], DiffInfo.OutputFileName), loaded.Commands.Count, ToXml(loaded) == ToXml(diff));
    return 0;
  }

  // Walks both iterators together: an item that sorts first on one side only is deleted (source) or added (target).
  public static List<ICommand> Diff(IDataIterator source, IDataIterator target)
  {
    List<ICommand> commands = new List<ICommand>();
    IDataItem sourceItem = source.Next(), targetItem = target.Next();
    while (sourceItem != null || targetItem != null)
    {
      int comparison = sourceItem == null ? 1 : targetItem == null ? -1 : sourceItem.CompareTo(targetItem);
      commands.AddRange((sourceItem ?? targetItem).GenerateDiff(sourceItem, targetItem, comparison));
      if (comparison <= 0)
      {
        sourceItem = source.Next();
      }
      if (comparison >= 0)
      {
        targetItem = target.Next();
      }
    }
    return commands;
  }

  // As a change command does with its children: each filter may replace or drop a command, then filters inside it;
  // a command left empty is dropped.
  public static List<ICommand> ApplyFilters(List<ICommand> commands, IList<ICommandFilter> filters)
  {
    foreach (ICommandFilter filter in filters)
    {
      List<ICommand> kept = new List<ICommand>();
      foreach (ICommand command in commands)
      {
        ICommand filtered = filter.FilterCommand(command);
        if (filtered != null)
        {
          filtered.ApplyFilter(filter);
          if (!filtered.IsEmpty)
          {
            kept.Add(filtered);
          }
        }
      }
      commands = kept;
    }
    return commands;
  }

  private static string ToXml(DiffInfo diff)
  {
    using (MemoryStream stream = new MemoryStream())
    {
      diff.Serialize(stream);
      return Encoding.UTF8.GetString(stream.ToArray());
    }
  }
}
