/*
 * Plain data classes holding a playlist template's size, background and lists of regions grouped
 * by kind, plus an empty base type for region content, a text style that extends it, and a data
 * grid column description. None of them has logic or constructors, so every list property stays
 * null until a caller assigns one.
 */
using System.Collections.Generic;

namespace Teldetia.Client.Models
{
    public class PlaylistTemplateDTO
    {
        public double width { get; set; }
        public double height { get; set; }
        public string BGcolor { get; set; }
        /// <summary>
        /// Nullable, so a template can have no background id at all.
        /// </summary>
        public int? BackgroundID { get; set; }
        public string BackgroundImage { get; set; }
        public List<DataGridRegionDTO> DataGridRegions { get; set; }
        public List<DataListRegionDTO> DataListRegions { get; set; }
        public List<DateRegionDTO> DateRegions { get; set; }
        public List<TextRegionDTO> TextRegions { get; set; }
        public List<TimeRegionDTO> TimeRegions { get; set; }
        public List<ContentListRegionDTO> ContentListRegions { get; set; }
        public long PlayerTimeStamp { get; set; }
    }
    /// <summary>
    /// Has no members and only serves as a shared base type that subclasses such as
    /// TextStyleContent extend.
    /// </summary>
    public class RegionContent
    {
    }

    public class TextStyleContent : RegionContent
    {
        public string Fname { get; set; }
        public double Fsize { get; set; }
        public FontStyle Fstyle { get; set; }
        public FontType FontType { get; set; }
        public FontLineStyle Lstyle { get; set; }
        public string Fcolor { get; set; }
        public double duration { get; set; }
    }

    public class DataGridColumn
    {
        public int datasetId { get; set; }
        public double key { get; set; }
        public string name { get; set; }
        public double columnWidth { get; set; }
    }
}
