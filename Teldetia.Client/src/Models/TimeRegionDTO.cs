namespace Teldetia.Client.Models
{
    /// <summary>
    /// A clock; format is one of the codes that the Time media reads ("a" to "d").
    /// </summary>
    public class TimeRegionDTO : TextStyleContent
    {
        public string format { get; set; }
        public double height { get; set; }
        public double width { get; set; }
        public double top { get; set; }
        public double left { get; set; }
    }
}
