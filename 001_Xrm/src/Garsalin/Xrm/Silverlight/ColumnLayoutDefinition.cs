namespace Garsalin.Xrm.Silverlight
{
    /// <summary>
    /// One column layout that a grid can apply, as listed by IColumnLayoutDefinition.ColumnLayouts.
    /// </summary>
    public class ColumnLayoutDefinition
    {
    }
}
