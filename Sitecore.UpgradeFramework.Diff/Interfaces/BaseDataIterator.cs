/*
 * Base for iterators that hand out data items and decide, through an ordered filter list, whether
 * each item is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Sitecore.UpgradeFramework.Diff.Filters;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using System.Diagnostics;

namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
    public abstract class BaseDataIterator:IDataIterator
    {
        protected IList<Filter> _filters;

        abstract public IDataItem Next();

        public BaseDataIterator(IList<Filter> filters)
        {
            _filters = filters;
        }

        /// <summary>
        /// Filters are tried in list order and the first definite answer wins: Negative excludes the
        /// item and logs it, Positive keeps it, and anything else moves on to the next filter. When no
        /// filter decides, the item is kept. Item filters apply only to content items, and File
        /// filters only to other items.
        /// </summary>
        protected bool IsAllowed(IDataItem dataItem)
        {
            foreach (Filter filter in _filters)
            {
                try
                {
                    if (((dataItem is ContentDataItem) && filter.FilterType == FilterType.File) ||
                        (!(dataItem is ContentDataItem) && filter.FilterType == FilterType.Item))
                    {
                        continue;
                    }
                    switch (filter.ProcessDataItem(dataItem))
                    {
                        case Tristate.Negative:
                            Trace.TraceInformation(String.Format("Filtered: {0} : condition {1} : type {2}\n", dataItem.ItemPath, filter.Path, filter.GetType()));
                            return false;
                        case Tristate.Positive:
                            return true;
                        default:
                            continue;
                    }
                }
                catch(Exception exception)
                {
                    // A failing filter is logged with its type and path, then the exception is
                    // passed to the caller.
                    Trace.TraceError(String.Format("Incorrect filter definition: \n\tType:\t{0}\n\tPath:\t{1}", filter.FilterType, filter.Path));
                    throw exception;
                }
            }

            return true;
        }
    }
}
