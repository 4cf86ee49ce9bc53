using System;
using System.Collections.Generic;

namespace Teldetia.Client.Models
{
    /// <summary>
    /// What a region and its media are built from. A struct, so that each region keeps its own copy
    /// of the value that MainWindow fills in for every region.
    /// </summary>
    public struct RegionOptions
    {
        public string regionId;
        public int scheduleId;
        public int layoutId;
        public DateTime LayoutModifiedDate;
        public IEnumerable<RegionContent> RegionContent;

        public int width;
        public int height;
        public int top;
        public int left;
        public int originalWidth;
        public int originalHeight;
        public int backgroundLeft;
        public int backgroundTop;
        public string backgroundColor;
        public double scaleFactor;

        // What a media shows: a file or address, a text, a date or time format.
        public string uri;
        public string text;
        public string format;

        // Font of text media.
        public double font_size;
        public string font_family;
        public string font_color;
        public FontStyle Fstyle;
        public FontLineStyle Lstyle;
        public FontAlignment TextAlignment;

        // Data grids and lists: dataset, lines a page, seconds a page.
        public int datasetid;
        public int line;
        public int Pdurtion;
        public double RowHeight;
        public Dictionary<string, string> columns;
        public List<DataListRegionColumn> listitems;
        public int orientation;
        public double ListHeight;
        public double ListWidth;
        public int DataListUpdateInterval;
    }
}
