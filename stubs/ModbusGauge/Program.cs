// Stand-in for a Modbus gauge, used on machines that lack one: starts a SimulatedGauge on a loopback
// TCP port and on a new pseudo-terminal, prints both and serves until killed.
using System;
using System.IO;
using System.Threading;

namespace ModbusGauge
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [--port N] (TCP port on 127.0.0.1, default 5020; 0 picks one) [--unit N]
        /// (Modbus address, default 1) [--memory FILE] (raw memory image at address 0).
        /// </summary>
        public static int Main(string[] args)
        {
            SimulatedGauge gauge = new SimulatedGauge();
            int port = 5020;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--unit")
                {
                    gauge.Unit = byte.Parse(args[i + 1]);
                }
                else if (args[i] == "--memory")
                {
                    byte[] image = File.ReadAllBytes(args[i + 1]);
                    Array.Copy(image, gauge.Memory, Math.Min(image.Length, gauge.Memory.Length));
                }
            }

            gauge.StartTcp(port);
            gauge.StartRtu();
            Console.WriteLine("tcp 127.0.0.1 " + gauge.TcpPort + " unit " + gauge.Unit);
            Console.WriteLine("rtu " + gauge.PortPath + " unit " + gauge.Unit);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
