/*
 * Exposes a read-only sequence of column layout definitions to enumerate.
 */
using System.Collections.Generic;

namespace Garsalin.Xrm.Silverlight
{
    public interface IColumnLayoutDefinition
    {
        IEnumerable<ColumnLayoutDefinition> ColumnLayouts { get; }
    }
}
