/*
 * Copies a whole database from one provider to another by initialising the target, filling it
 * table by table and finalising it. Tables are copied in repeated passes, so a table that fails on
 * a foreign key is retried after the others. A per-table count of committed rows, shared across
 * passes, stops a retried table from inserting the same rows twice.
 */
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
      // The source falls back to the shared parameters when it has none of its own; the target
      // always uses the shared ones.
      var sourceProvider = CommandLineUtil.ParseDbProvider(source, context.SourceParameters ?? context.Parameters);
      var targetProvider = CommandLineUtil.ParseDbProvider(target, context.Parameters);
      context.RegisterProviderEvents(targetProvider);

      targetProvider.Init(context.DeleteTargetIfExist, sourceProvider.DatabaseType);
      CancellationPoint(context);

      CopyContent(sourceProvider, targetProvider, context);
      CancellationPoint(context);

      targetProvider.FinalizeDatabase();
    }

    /// <summary>
    /// Only source tables that also exist in the target are counted, matching the tables that
    /// CopyTables actually copies.
    /// </summary>
    private static void Estimate(IDbProvider source, IDbProvider target, TransferContext context)
    {
      long count = 0;
      foreach (var sourceTable in source.Tables)
      {
        var targetTable = target.GetTable(sourceTable.Name);

        if (targetTable != null)
        {
          count += sourceTable.Count();
        }
      }

      context.OnEstimated(new EstimatedArgs(count));
    }

    private static void CopyContent(IDbProvider source, IDbProvider target, TransferContext context)
    {
      if (context.IsEstimated)
      {
        Estimate(source, target, context);
      }
      // Copy tables from source to target db which can applies FK's
      var sourceTables = new List<DbTable>(source.Tables);
      // Maps each table to the number of its rows already committed; it outlives a single pass so
      // that a retried table resumes past those rows.
      var committed = new Dictionary<DbTable, int>();
      // Runs as many passes as there were tables at the start, and each pass removes the tables it
      // handled. Example: if B references A and is listed first, pass 1 skips B and copies A, then
      // pass 2 copies B.
      for (var i = sourceTables.Count; i > 0; i--)
      {
        CopyTables(context, source, target, sourceTables, committed);
      }
    }

    private static void CopyTables(TransferContext context, IDbProvider source, IDbProvider target, List<DbTable> sourceTables, Dictionary<DbTable, int> committed)
    {
      var handledTables = new List<DbTable>();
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
                  var read = 0;
                  foreach (var record in table.Records)
                  {
                    CancellationPoint(context);
                    // rows committed before a skip are in the target already
                    if (read++ < (committed.ContainsKey(table) ? committed[table] : 0))
                    {
                      continue;
                    }
                    // The commit happens before the next record is inserted, so the committed rows
                    // are exactly those read before it. Example: with a packet size of 2, on the
                    // third record read is 3 and committed becomes 2.
                    if (counter >= packetSize)
                    {
                      counter = 0;
                      commit();
                      committed[table] = read - 1;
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
          handledTables.Add(table);
        }
        catch (Exception exception)
        {
          // The provider's exception may be wrapped, so the inner exception is checked first.
          var cause = exception.InnerException as SystemException ?? exception as SystemException;
          if (cause != null && target.IsForeignKeyException(cause))
          {
            // The table is not added to handledTables, so it stays in the list for the next pass.
            context.OnTableSkipped(source, new TableCopiedArgs(table));
            continue;
          }
          throw;
        }
      }

      sourceTables.RemoveAll(handledTables.Contains);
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
      // Without a worker, the transfer can never be cancelled.
      return context.Worker != null && context.Worker.CancellationPending;
    }

  }
}
