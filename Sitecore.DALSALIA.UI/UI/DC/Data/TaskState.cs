/*
 * Values are numbered in declaration order, so EXECUTING is 3.
 */
using System;

namespace Sitecore.DALSALIA.UI.DC.Data
{
    [Serializable]
    public enum TaskState 
    {
        WAITING,
        COMPLETED,
        FAILED,
        EXECUTING
    }
}
