using System;
using System.IO;
using ToolSimulator;

namespace Tests
{
    /// <summary>
    /// Starts the simulated tool (stubs/ToolSimulator) in this process on a new pseudo-terminal.
    /// The test run preloads stubs/ptyshim (tests/Tests.csproj writes the run settings), so Mono's
    /// SerialPort opens the returned tool's PortPath like a serial port.
    /// </summary>
    public static class SimulatedToolHelper
    {
        public static SimulatedTool Start(bool recorderMode = false, SimulatedTool tool = null)
        {
            string preload = Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "";
            if (!preload.Contains("libptyshim.so") || !File.Exists(preload))
            {
                throw new InvalidOperationException("LD_PRELOAD must name stubs/ptyshim/bin/libptyshim.so; got '" + preload + "'");
            }

            tool = tool ?? new SimulatedTool(recorderMode);
            tool.Start();
            return tool;
        }
    }
}
