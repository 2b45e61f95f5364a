using System.ComponentModel;

/// <summary>
/// Loads one page of results in the background. SearchCompleted carries a LoadResult of the page.
/// </summary>
public interface ILazyLoadSearchService
{
    void SearchAsync();

    void CancelAsync();

    event RunWorkerCompletedEventHandler SearchCompleted;
}
