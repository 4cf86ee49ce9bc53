using System.Collections.Generic;

namespace Teldetia.Client.Models
{
    /// <summary>
    /// A region that plays its contents in turn.
    /// </summary>
    public class ContentListRegionDTO
    {
        public double height { get; set; }
        public double width { get; set; }
        public double top { get; set; }
        public double left { get; set; }
        public List<ContentListRegionContent> contents { get; set; }
    }

    /// <summary>
    /// One item of a content list, shown for duration seconds. Path is the server path of an image
    /// or video (kept in the library under its file name), the address of a web page, or the text
    /// of a TextScroll item, which takes its font from the TextStyleContent fields.
    /// </summary>
    public class ContentListRegionContent : TextStyleContent
    {
        public string Path { get; set; }
        public ContentTypes contenttype { get; set; }
    }
}
