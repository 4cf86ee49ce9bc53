namespace Teldetia.Client.Models
{
    /// <summary>
    /// One item of a feed; a data list's RSS columns name these fields.
    /// </summary>
    public class RssItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string PubDate { get; set; }
        public string Image { get; set; }
    }
}
