/*
 * Entry point: creates a Capture and hands it the command-line arguments.
 */
namespace cutsceneFrameCapture
{
    internal class Program
    {
        static void Main(string[] args)
        {
            Capture capper = new Capture();
            capper.run(args);
        }

    }
}
