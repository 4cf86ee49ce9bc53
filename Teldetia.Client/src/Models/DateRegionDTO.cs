namespace Teldetia.Client.Models
{
    /// <summary>
    /// Today's date; format is one of the codes that the Date media reads ("a" to "i").
    /// </summary>
    public class DateRegionDTO : TextStyleContent
    {
        public string format { get; set; }
        public double height { get; set; }
        public double width { get; set; }
        public double top { get; set; }
        public double left { get; set; }
    }
}
