/*
 * Reads hardware and OS identifiers from WMI and from HKEY_LOCAL_MACHINE and returns each one as a
 * string. Each public getter passes a Win32_ class suffix and a property name to one of the
 * RunQuery helpers. Those helpers build a WQL "Select *" query, walk the results and return the
 * first non-null value as text, or an empty string when no instance has one. RunQueryAll instead
 * collects every non-null value. GetDeviceID and GetMachineID read fixed registry values through
 * GetRegistryValue, drop empty and duplicate entries and keep the first. The class holds no state,
 * so the getters can be called in any order.
 */
using System;
using System.Management;

using System.Security.Principal;
using System.Security.Cryptography;

using Microsoft.Win32;




using System.Collections.Generic;
using System.Linq;


namespace SharedLibs.ProductKey.Helper
{
    public static class SystemInfo
    {
          
        
        
        public static string GetBIOSVersion()
        {
            return RunQuery("BIOS", "Version");
        }
        
        public static string GetBIOSSerialNumber()
        {
            return RunQuery("BIOS", "SerialNumber");
        }
        
        public static string GetProcessorID()
        {
            return RunQuery("Processor", "ProcessorId");
        }
        
        
        public static string GetDiskVolumeSerialNumber()
        {
            return RunQuery("LogicalDisk", "VolumeSerialNumber");
        }
        
        public static string GetDiskSignature()
        {
            return RunQuery("DiskDrive", "Signature");
        }
        
        public static string GetOSSerialNumber()
        {
            return RunQuery("OperatingSystem", "SerialNumber");
        }
        
        public static string GetBaseBoardProduct()
        {
            return RunQuery("BaseBoard", "Product");
        }
        
        public static string GetBaseBoardManufacturer()
        {
            return RunQuery("BaseBoard", "Manufacturer");
        }
        
        public static string GetVideoControllerCaption()
        {
            return RunQuery("VideoController", "Caption");
        }
        
        public static string GetPhysicalMediaSerialNumber()
        {            
            // Only disks whose MediaType equals this exact text are searched. The serial number of
            // the first matching disk that has one is returned.
            return RunQuery("DiskDrive", "SerialNumber", @"MediaType ='Fixed hard disk media'");
        }
        
        
        public static string GetMacAddress()
        {
            // Adapter configurations with no MACAddress are skipped by RunQuery's null check. The
            // result is the first one WMI enumerates that has an address.
            return RunQuery("NetworkAdapterConfiguration", "MACAddress");
        }        

        
        
        
        public static string GetUUID()
        {
            return RunQuery("ComputerSystemProduct", "uuid");
        }      
         
        
        public static string GetEthernetGUID()
        {
            // The ServiceName filter narrows the query to adapters using that service. The result
            // is empty when no adapter matches.
            return RunQuery("NetworkAdapter", "GUID", "ServiceName ='e1dexpress'");
        }
        
        
        public static string GetMemorySerialNumbers()
        {
            // RunQueryAll returns an array even when nothing matches, so checking the length is
            // enough. For example, modules reporting "A1" and "B2" give "A1 B2".
            string[] serialNumbers = RunQueryAll("PhysicalMemory", "SerialNumber");
            if(serialNumbers.Length != 0){
                return string.Join(" ", serialNumbers);
            }
            return string.Empty;
        }
        
        public static string GetDeviceID()
        {     
                 
             
            // All three locations are read, and the first distinct non-empty value found becomes
            // the result.
            var registryKeys = new Dictionary<string, string>
            {
                {@"SOFTWARE\Microsoft\SQMClient", "MachineId"},
                {@"SOFTWARE\Microsoft\Windows\CurrentVersion\OneSettings\WSD\SetupPlatform\QueryParameters", "deviceid"},
                {@"SOFTWARE\Microsoft\Windows\CurrentVersion\OneSettings\WSD\UpdateAgent\QueryParameters", "deviceid"}
            };
            
            List<string> values = new List<string>();
            
            foreach (var product in registryKeys)
            {
                string value = GetRegistryValue(product.Key, product.Value);
                if (!string.IsNullOrEmpty(value))
                    values.Add(value);
                
            }
            
            
            // Distinct keeps the first occurrence of each value in its original order, so
            // values[0] is still the first value that was found.
            values = values.Distinct().ToList();
            string returnValue = string.Empty;
            if (values.Count > 0)
                returnValue = new Guid(values[0]).ToString("D");
            return  returnValue;
                     
        }
        
        
        
        public static string GetMachineID()
        {     
            
          
            
            var registryKeys = new Dictionary<string, string>
            {
                {@"SOFTWARE\Microsoft\Cryptography", "MachineGuid"}
            };
            
            List<string> values = new List<string>();
            
            foreach (var product in registryKeys)
            {
                string value = GetRegistryValue(product.Key, product.Value);
                if (!string.IsNullOrEmpty(value))
                    values.Add(value);
                
            }            
            values = values.Distinct().ToList();
            // The value is returned exactly as stored, without the Guid reformatting that
            // GetDeviceID applies.
            return  values.Count > 0 ? values[0] : string.Empty;
                     
        }
        
        
        
        
        
		
          	
        
         
        
        private static string RunQuery(string TableName, string MethodName, string Condition)
        {
            // Condition is appended to the WQL text unchanged, after "where".
            var moSearcher = new ManagementObjectSearcher("Select * from Win32_" + TableName +" where " + Condition);

            foreach (ManagementObject wmi_HD in moSearcher.Get())
            {
                try
                {
                    // Instances without the property are skipped. The first non-null value ends
                    // the loop, and any later instances are ignored.
                    if (wmi_HD[MethodName] == null)
                        continue;
                    return wmi_HD[MethodName].ToString();
                    //Only get the first one
                }
                catch(Exception e)
                {
                    // An error while reading the property reaches the caller and stops the search.
                    throw e;
                }
            }
            // This is reached when the query returns no instances or when every instance has a
            // null value.
            return string.Empty;
        }
        
        private static string RunQuery(string TableName, string MethodName)
        {
            var moSearcher = new ManagementObjectSearcher("Select * from Win32_" + TableName);
            
            foreach (ManagementObject wmi_HD in moSearcher.Get())
            {                
                try
                {
                    if (wmi_HD[MethodName] == null)
                        continue;
                    return wmi_HD[MethodName].ToString();
                    //Only get the first one
                }
                catch(Exception e)
                {
                    throw e;
                }
            }
            return string.Empty;
        }
        
        private static string[] RunQueryAll(string TableName, string MethodName)
        {
            var arrayValues = new List<string>();
            var moSearcher = new ManagementObjectSearcher("Select * from Win32_" + TableName);
            
            foreach (ManagementObject wmi_HD in moSearcher.Get())
            {                
                try
                {
                    // Unlike RunQuery, an error on one instance is swallowed here, so the array
                    // holds only the values that were read without error.
                    if (wmi_HD[MethodName] == null)
                        continue;
                    arrayValues.Add(wmi_HD[MethodName].ToString());
                    
                }
                catch(Exception)
                {
                    //Ignore
                }
            }
            return arrayValues.ToArray();
        }
        
        
        
        
        private static string GetRegistryValue(string path, string key)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path))
            {
                // OpenSubKey gives null for a missing path, and GetValue gives null for a missing
                // name. Both cases return an empty string, so callers cannot tell a missing value
                // from an empty one.
                object value = registryKey == null ? null : registryKey.GetValue(key);
                return value == null ? string.Empty : value.ToString();
            }
        }
        
        
        
        
        
        
        
        
 
        
    }
}
