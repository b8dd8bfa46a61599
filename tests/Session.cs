using System;
using System.IO;
using AcadHost;
using Xunit;

// The tests share Console and the host's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Session
    {
        // Types the lines into a new host on its sample drawing and returns what it printed.
        public static string Run(params string[] lines)
        {
            return Run(new Host(), lines);
        }

        // Types the lines into the host and returns what it printed.
        public static string Run(Host host, params string[] lines)
        {
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            try { host.Run(); }
            finally { Console.SetOut(stdout); }
            return output.ToString();
        }
    }
}
