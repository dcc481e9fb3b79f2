using System;
using System.IO;
using Microsoft.Win32;
using SharedLibs.ProductKey.Helper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joins the collection that runs one test at a time, because these tests change environment
    /// variables, PATH and registry values.
    /// </summary>
    [Collection("Dialogs and machine identifiers")]
    public class ProductKeyHelperTests
    {
        [Fact]
        public void SystemInfoGetterReturnsThisMachinesValue()
        {
            // The OS serial number is the machine id with its trailing whitespace trimmed.
            Assert.Equal(File.ReadAllText("/etc/machine-id").Trim(), SystemInfo.GetOSSerialNumber());
        }

        [Fact]
        public void WhereClauseSkipsRemovableDisks()
        {
            string root = Path.Combine(Path.GetTempPath(), "wmi-root-" + Guid.NewGuid().ToString("N"));
            // sda is removable with serial R1, sdb is fixed with serial F1; getting F1 back shows
            // the removable disk is passed over.
            foreach (var disk in new[] { new[] { "sda", "1", "R1" }, new[] { "sdb", "0", "F1" } })
            {
                Directory.CreateDirectory(Path.Combine(root, "sys/block", disk[0], "device"));
                File.WriteAllText(Path.Combine(root, "sys/block", disk[0], "removable"), disk[1] + "\n");
                File.WriteAllText(Path.Combine(root, "sys/block", disk[0], "serial"), disk[2]);
            }
            Environment.SetEnvironmentVariable("MANAGEMENT_STANDIN_ROOT", root);
            try
            {
                Assert.Equal("F1", SystemInfo.GetPhysicalMediaSerialNumber());
            }
            finally
            {
                Environment.SetEnvironmentVariable("MANAGEMENT_STANDIN_ROOT", null);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void MachineIdIsReadFromLocalMachine()
        {
            string value = Guid.NewGuid().ToString();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                key.SetValue("MachineGuid", value);
                try
                {
                    Assert.Equal(value, SystemInfo.GetMachineID());
                }
                finally
                {
                    key.DeleteValue("MachineGuid");
                }
            }
            // Once the value is deleted, the getter returns an empty string.
            Assert.Equal("", SystemInfo.GetMachineID());
        }

        [Fact]
        public void DeviceIdIsTheFirstRegistryValueAsGuid()
        {
            Guid first = Guid.NewGuid();
            const string setup = @"SOFTWARE\Microsoft\Windows\CurrentVersion\OneSettings\WSD\SetupPlatform\QueryParameters";
            const string update = @"SOFTWARE\Microsoft\Windows\CurrentVersion\OneSettings\WSD\UpdateAgent\QueryParameters";
            using (RegistryKey setupKey = Registry.LocalMachine.CreateSubKey(setup))
            using (RegistryKey updateKey = Registry.LocalMachine.CreateSubKey(update))
            {
                // The setup key holds the GUID braced and in upper case, and the update key holds
                // a different GUID.
                setupKey.SetValue("deviceid", first.ToString("B").ToUpperInvariant());
                updateKey.SetValue("deviceid", Guid.NewGuid().ToString());
                try
                {
                    // The result is the setup key's GUID, rewritten in lower-case D format.
                    Assert.Equal(first.ToString("D"), SystemInfo.GetDeviceID());
                }
                finally
                {
                    setupKey.DeleteValue("deviceid");
                    updateKey.DeleteValue("deviceid");
                }
            }
        }

        [Fact]
        public void LocateFileInExplorerSelectsTheFile()
        {
            string[] arguments = ExplorerStandIn.ArgumentsOf(() => SystemProcess.LocateFileInExplorer("/tmp/a report.txt"));

            Assert.Equal(new[] { "/select,/tmp/a report.txt" }, arguments);
        }
    }
}
