using System;
using System.IO;
using System.Management;
using Teldetia.Client.Models;

namespace Teldetia.Client
{
    public static class Helper
    {
        /// <summary>
        /// This machine's hardware key: an MD5 of the processor id and the serial number of the
        /// volume of the given drive letter (the system drive when empty). Where WMI can't be read,
        /// the machine name stands for the missing parts, so the key is the same on every run.
        /// </summary>
        public static string getUniqueID(string drive)
        {
            if (string.IsNullOrEmpty(drive))
                drive = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\', ':', '/');
            string processorId = ReadWmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
            string volumeSerial = ReadWmi("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = '" + drive + ":'", "VolumeSerialNumber");
            if (processorId == "" && volumeSerial == "")
                processorId = Environment.MachineName;
            return Hashes.MD5(processorId + volumeSerial);
        }

        public static PlayerSystemInfo GetSystemInfo()
        {
            return new PlayerSystemInfo
            {
                OsVersion = Environment.OSVersion.ToString(),
                DotNetVersion = Environment.Version.ToString(),
                MachineName = Environment.MachineName,
                UserName = Environment.UserName,
                DomainName = Environment.UserDomainName,
                SystemDirectory = Environment.SystemDirectory,
                ApplicationDirectory = AppDomain.CurrentDomain.BaseDirectory,
                NoOfProcessor = Environment.ProcessorCount,
                ProcessorName = ReadWmi("SELECT Name FROM Win32_Processor", "Name"),
                ProcessorId = ReadWmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId"),
                HDDSerialNo = ReadWmi("SELECT SerialNumber FROM Win32_DiskDrive", "SerialNumber"),
                MACAddress = ReadWmi("SELECT MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True", "MACAddress"),
                MotherBoardMaker = ReadWmi("SELECT Manufacturer FROM Win32_BaseBoard", "Manufacturer"),
                Motherboard_Product_Id = ReadWmi("SELECT Product FROM Win32_BaseBoard", "Product")
            };
        }

        /// <summary>
        /// The WPF font family name of a FontType.
        /// </summary>
        public static string GetFontName(FontType fontType)
        {
            switch (fontType)
            {
                case FontType.Calibri:
                    return "Calibri";
                case FontType.CourierNew:
                    return "Courier New";
                case FontType.Georgia:
                    return "Georgia";
                case FontType.Tahoma:
                    return "Tahoma";
                case FontType.TimesNewRoman:
                    return "Times New Roman";
                case FontType.Verdana:
                    return "Verdana";
                default:
                    return "Arial";
            }
        }

        /// <summary>
        /// The first non-empty value of a property that a WMI query returns; "" where there is none
        /// or WMI can't be read.
        /// </summary>
        private static string ReadWmi(string query, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        object value = item[property];
                        if (value != null && value.ToString().Trim() != "")
                            return value.ToString().Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
