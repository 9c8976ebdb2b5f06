/*
 * Picks an example by the first argument, passes the remaining arguments to its Run and returns
 * its exit code; no argument or an unknown name prints usage and returns 2.
 */
using System;

namespace Examples
{
    /// <summary>
    /// Starts the example named by the first argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "";
            // With no arguments, rest is the empty args array itself, and name is the empty
            // string, which falls to the default case.
            string[] rest = args.Length > 0 ? args[1..] : args;
            switch (name)
            {
                case "compress": return CompressExample.Run(rest);
                case "rag": return RagExample.Run(rest);
                case "livemap": return LiveMapExample.Run(rest);
                default:
                    Console.WriteLine("usage: Examples compress IN OUT | rag | livemap 127.0.0.1:PORT");
                    return 2;
            }
        }
    }
}
