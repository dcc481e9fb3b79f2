// Stand-in for a downhole tool on a serial line, used on machines that lack one: starts a
// SimulatedTool on a new pseudo-terminal, prints its port path and serves until killed.
using System;
using System.IO;
using System.Threading;

namespace ToolSimulator
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [--pmr] [--memory FILE] [--eeprom FILE] [--files DIR]. --memory loads a raw
        /// memory image at address 0, --eeprom the EEPROM, --files the recorder files (PMR mode).
        /// </summary>
        public static int Main(string[] args)
        {
            SimulatedTool tool = new SimulatedTool(Array.IndexOf(args, "--pmr") >= 0);
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--memory")
                {
                    byte[] image = File.ReadAllBytes(args[i + 1]);
                    tool.WriteMemory(0, image, 0, image.Length);
                }
                else if (args[i] == "--eeprom")
                {
                    byte[] image = File.ReadAllBytes(args[i + 1]);
                    Array.Copy(image, tool.Eeprom, Math.Min(image.Length, tool.Eeprom.Length));
                }
                else if (args[i] == "--files")
                {
                    foreach (string file in Directory.GetFiles(args[i + 1]))
                    {
                        string name = Path.GetFileName(file).PadRight(8).Substring(0, 8);
                        tool.RecorderFiles[name] = File.ReadAllBytes(file);
                    }
                }
            }

            tool.Start();
            Console.WriteLine(tool.PortPath);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
