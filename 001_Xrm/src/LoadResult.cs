/*
 * Carries one page of loaded items and the total record count.
 */
using System.Collections.Generic;

public class LoadResult<T>
{
    public IEnumerable<T> Items { get; set; }
    public int TotalRecords { get; set; }
}
