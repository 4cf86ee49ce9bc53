namespace Teldetia.Client.Models
{
    /// <summary>
    /// The kinds of item of a content list. Url is a web page; TextScroll is a line of text that
    /// scrolls across the region.
    /// </summary>
    public enum ContentTypes { Image = 1, Video, Url, TextScroll }
}
