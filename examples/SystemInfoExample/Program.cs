/*
 * Prints sixteen machine identifiers, one per line, each read by its own SystemInfo call and
 * written after a label padded to a common width so the values line up in one column.
 */
using System;
using SharedLibs.ProductKey.Helper;

namespace Examples.SystemInfoPrinter
{
    /// <summary>
    /// Prints each machine identifier SystemInfo gives.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // No call here is guarded, so an exception from any getter ends Main and the
            // identifiers after it are not printed. Each result goes in through {0}, so a returned
            // string, even an empty one, prints as it stands, and a null result prints as an empty
            // field after its label.
            Console.WriteLine("BIOS version          : {0}", SystemInfo.GetBIOSVersion());
            Console.WriteLine("BIOS serial number    : {0}", SystemInfo.GetBIOSSerialNumber());
            Console.WriteLine("Processor ID          : {0}", SystemInfo.GetProcessorID());
            Console.WriteLine("Disk volume serial    : {0}", SystemInfo.GetDiskVolumeSerialNumber());
            Console.WriteLine("Disk signature        : {0}", SystemInfo.GetDiskSignature());
            Console.WriteLine("OS serial number      : {0}", SystemInfo.GetOSSerialNumber());
            Console.WriteLine("Base board product    : {0}", SystemInfo.GetBaseBoardProduct());
            Console.WriteLine("Base board maker      : {0}", SystemInfo.GetBaseBoardManufacturer());
            Console.WriteLine("Video controller      : {0}", SystemInfo.GetVideoControllerCaption());
            Console.WriteLine("Fixed disk serial     : {0}", SystemInfo.GetPhysicalMediaSerialNumber());
            Console.WriteLine("MAC address           : {0}", SystemInfo.GetMacAddress());
            Console.WriteLine("UUID                  : {0}", SystemInfo.GetUUID());
            Console.WriteLine("Ethernet GUID         : {0}", SystemInfo.GetEthernetGUID());
            Console.WriteLine("Memory serial numbers : {0}", SystemInfo.GetMemorySerialNumbers());
            Console.WriteLine("Device ID             : {0}", SystemInfo.GetDeviceID());
            Console.WriteLine("Machine ID            : {0}", SystemInfo.GetMachineID());
        }
    }
}
