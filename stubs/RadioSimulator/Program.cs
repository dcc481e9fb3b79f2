// Stand-in for a ZigBee coordinator radio with logger nodes, used on machines that lack one: starts a
// SimulatedRadio on a new pseudo-terminal, prints its port path and serves until killed.
using System;
using System.Threading;

namespace RadioSimulator
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [--nodes N] (default 3). Each line read from standard input makes every node
        /// join again (a node identification frame each).
        /// </summary>
        public static int Main(string[] args)
        {
            int nodes = 3;
            int at = Array.IndexOf(args, "--nodes");
            if (at >= 0 && at + 1 < args.Length)
            {
                nodes = int.Parse(args[at + 1]);
            }

            SimulatedRadio radio = new SimulatedRadio(nodes);
            radio.Start();
            Console.WriteLine(radio.PortPath);
            Console.Out.Flush();
            while (Console.ReadLine() != null)
            {
                radio.Nodes.ForEach(radio.Announce);
            }

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
