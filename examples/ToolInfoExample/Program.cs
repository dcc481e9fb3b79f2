/*
 * Identifies the tool on one serial port and prints its details. Main opens a SerialCommunicator
 * on the given name and runs HLGetToolID on it. It then runs the information command that the
 * factory picks from the tool's ID and sub ID, and prints the fields of whichever of three block
 * types that command turns out to be. Both commands share the one open communicator, and the
 * finally block closes it whatever they throw.
 */
using System;
using Mercury.Lib.HighLevel.Command;
using Mercury.Lib.HighLevel.Tool;
using Mercury.Lib.LowLevel.Communicator;

namespace Examples.ToolInfo
{
    /// <summary>
    /// Opens a tool on the serial port given (or AUTO), identifies it, prints its name and its
    /// information block, and closes the port.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exit codes are 2 for wrong usage, 1 when Open fails, and 0 after printing.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ToolInfoExample <serial port | AUTO>");
                return 2;
            }

            SerialCommunicator communicator = new SerialCommunicator();
            if (!communicator.Open(args[0], 'H'))
            {
                Console.Error.WriteLine("No tool answers on {0}", args[0]);
                return 1;
            }

            // An exception from either Execute still leaves Main, but only after the finally block
            // has closed the port, so 0 is returned only when both commands complete.
            try
            {
                HLGetToolID id = new HLGetToolID();
                id.Execute(communicator);
                Console.WriteLine("Tool            : {0} (ID 0x{1:X2}, sub ID 0x{2:X2})", ToolCharacteristics.GetToolNameFromID(id.ToolID, id.SubToolID), id.ToolID, id.SubToolID);
                // The firmware year is an offset from 2000, so a FirmwareYear of 26 prints year
                // 2026.
                Console.WriteLine("Firmware        : year {0}, week {1}", 2000 + id.FirmwareYear, id.FirmwareWeek);
                Console.WriteLine("Memories        : {0} of type {1}", id.NumberOfMemories, id.MemoryType);

                // The factory's choice depends on the ID pair read above, so this must run after
                // HLGetToolID.Execute.
                IHLCommand information = HLGetToolInformationFactory.GetHLCommand(id.ToolID, id.SubToolID);
                information.Execute(communicator);
                // Each as cast yields null when the command is not of that type. The chain below
                // prints the first match and prints nothing further when none matches.
                HLGetToolInformation block = information as HLGetToolInformation;
                HLGetIFlashToolInformation iflash = information as HLGetIFlashToolInformation;
                HLGetQSITToolInformation qsit = information as HLGetQSITToolInformation;
                if (block != null)
                {
                    Console.WriteLine("Serial number   : {0}", block.SerialNumber);
                    Console.WriteLine("Max. pressure   : {0} {1}", block.MaximumCalibrationPressure, block.PressureUnit);
                    Console.WriteLine("Max. temperature: {0} {1}", block.MaximumCalibrationTemperature, block.TemperatureUnit);
                    Console.WriteLine("Calibrated      : {0:yyyy-MM-dd}", block.CalibrationDate);
                    Console.WriteLine("Programmed      : {0:yyyy-MM-dd}", block.ProgrammedDate);
                    Console.WriteLine("Company         : {0}", block.CompanyName);
                    Console.WriteLine("Location        : {0}", block.Location);
                    Console.WriteLine("Notes           : {0}", block.Notes);
                }
                else if (iflash != null)
                {
                    Console.WriteLine("Serial number   : {0}", iflash.SerialNumber);
                    Console.WriteLine("Max. pressure   : {0} {1}", iflash.MaximumCalibrationPressure, iflash.PressureUnit);
                    Console.WriteLine("Max. temperature: {0} {1}", iflash.MaximumCalibrationTemperature, iflash.TemperatureUnit);
                    Console.WriteLine("Calibrated      : {0:yyyy-MM-dd}", iflash.CalibrationDate);
                    Console.WriteLine("Notes           : {0}", iflash.Notes);
                }
                else if (qsit != null)
                {
                    Console.WriteLine("Serial number   : {0}", qsit.SerialNumber);
                    Console.WriteLine("Valve size      : {0}", qsit.ValveSize);
                    Console.WriteLine("Current limit   : {0}", qsit.MaximumCurrentLimit);
                    Console.WriteLine("Notes           : {0}", qsit.Notes);
                }
            }
            finally
            {
                communicator.Close();
            }

            return 0;
        }
    }
}
