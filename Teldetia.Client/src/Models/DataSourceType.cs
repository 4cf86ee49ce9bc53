namespace Teldetia.Client.Models
{
    /// <summary>
    /// Where a data list reads its rows: a dataset of the server, or an RSS feed.
    /// </summary>
    public enum DataSourceType { Dataset = 1, Rss }
}
