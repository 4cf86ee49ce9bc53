/*
 * A plain data holder for operating-system, user, machine and hardware identification values. It
 * has only auto-properties, so nothing here fills or checks them. Every property stays null, or 0
 * for NoOfProcessor, until a caller sets it.
 */
namespace Teldetia.Client
{   
    public class PlayerSystemInfo
    {
        public string OsVersion { get; set; }
        public string DotNetVersion { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string DomainName { get; set; }
        public string SystemDirectory { get; set; }
        public string ApplicationDirectory { get; set; }
        public int NoOfProcessor { get; set; }
        public string ProcessorName { get; set; }
        public string ProcessorId { get; set; }
        public string HDDSerialNo { get; set; }
        public string MACAddress { get; set; }
        public string MotherBoardMaker { get; set; }
        public string Motherboard_Product_Id { get; set; }
    }
}
