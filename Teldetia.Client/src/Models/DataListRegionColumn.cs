namespace Teldetia.Client.Models
{
    /// <summary>
    /// One field of a data list's item: the data column it shows (a dataset column "A" + column
    /// number, or an RssItem field), as text or as a picture, placed in the item's box.
    /// </summary>
    public class DataListRegionColumn : TextStyleContent
    {
        public string name { get; set; }
        public bool isImage { get; set; }
        public double left { get; set; }
        public double top { get; set; }
        public double height { get; set; }
        public double width { get; set; }
    }
}
