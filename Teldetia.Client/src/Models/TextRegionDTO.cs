/*
 * Holds a text region's id, text, position and size as auto-properties, added to the inherited
 * TextStyleContent members.
 */
namespace Teldetia.Client.Models
{
    public class TextRegionDTO : TextStyleContent
    {
        public int TextRegionId { get; set; }
        public string Text { get; set; }
        public double height { get; set; }
        public double width { get; set; }
        public double top { get; set; }
        public double left { get; set; }
    }
}
