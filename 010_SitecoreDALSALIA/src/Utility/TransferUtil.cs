using System;
using System.Collections.Generic;

using Sitecore.DALSALIA.Data;
using Sitecore.DALSALIA.Data.Context;
using Sitecore.DALSALIA.Data.Event;
using Sitecore.DALSALIA.Data.Provider;
using Sitecore.DALSALIA.Regedit;

namespace Sitecore.DALSALIA.Utility
{
  public class TransferUtil
  {
    public static void CopyDatabase(string source, string target, TransferContext context)
    {
      var sourceProvider = CommandLineUtil.ParseDbProvider(source, context.SourceParameters ?? context.Parameters);
      var targetProvider = CommandLineUtil.ParseDbProvider(target, context.Parameters);
      context.RegisterProviderEvents(targetProvider);

      targetProvider.Init(context.DeleteTargetIfExist, sourceProvider.DatabaseType);
      CancellationPoint(context);

      CopyContent(sourceProvider, targetProvider, context);
      CancellationPoint(context);

      targetProvider.FinalizeDatabase();
    }

    private static void Estimate(IDbProvider source, IDbProvider target, TransferContext context)
    {
      long count = 0;
      foreach (var sourceTable in source.Tables)
      {
        var targeTable = target.GetTable(sourceTable.Name);

        if (targeTable != null)
        {
          count += sourceTable.Count();
        }
      }

      context.InvokeTableStartCopy(new EstimatedArgs(count));
    }

    private static void CopyContent(IDbProvider source, IDbProvider target, TransferContext context)
    {
      if (context.IsEstimated)
      {
        Estimate(source, target, context);
      }
      // Copy tables from source to target db which can applies FK's
      var sourceTables = new List<DbTable>(source.Tables);
      for (var i = sourceTables.Count; i > 0; i--)
      {
        CopyTables(context, source, target, sourceTables);
      }
    }

    private static void CopyTables(TransferContext context, IDbProvider source, IDbProvider target, List<DbTable> sourceTables)
    {
      var list = new List<DbTable>();
      var packetSize = DcRegistry.InsertTransactionPacket;

      foreach (var table in sourceTables)
      {
        try
        {
          CancellationPoint(context);
          var targetTable = target.GetTable(table.Name);
          // Check if table exist in destination.


          if (targetTable != null)
          {
            context.OnTableCopying(source, new TableCopyingArgs(table));
            using (var con = targetTable.BeginLoadData())
            {
              new TransactionPacket(con).Execute((commit, attach) =>
                {
                  var counter = 0;
                  foreach (var record in table.Records)
                  {
                    CancellationPoint(context);
                    if (counter >= packetSize)
                    {
                      counter = 0;
                      commit();
                    }
                    targetTable.RiskyInsert(record, attach);

                    counter++;
                  }
                });
            }

            context.OnTableCopied(source, new TableCopiedArgs(table));
          }
          else
          {
            context.OnTableNotFound(target, new TableNotFoundArgs(table.Name));
          }
          list.Add(table);
        }
        catch (SystemException exception)
        {
          if (target.IsForeignKeyException(exception))
          {
            context.OnTableSkipped(source, new TableCopiedArgs(table));
            continue;
          }
          throw;
        }
      }

      sourceTables.RemoveAll(list.Contains);
    }

    private static void CancellationPoint(TransferContext context)
    {
      if (IsThreadCancelled(context))
      {
        throw new MigrationAbortedException();
      }
    }

    private static bool IsThreadCancelled(TransferContext context)
    {
      return context.Worker != null && context.Worker.CancellationPending;
    }

  }
}
