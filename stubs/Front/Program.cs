// Stand-in POS front: started with mono, it loads the plugin and reads commands from the console.
using System;

namespace FrontStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var front = new Front(args.Length > 0 ? args[0] : "data", Console.In, Console.Out);
            front.Start();
            front.Run();
        }
    }
}
