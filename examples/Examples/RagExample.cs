/*
 * Opens a RemoteConnection to a running game and, once connected, works through each widget kind.
 * For bool, string, int, float, combo, vector and data widgets it prints the value, writes a new
 * one and reads it back. It then presses a button, sends a VCR command and a console command,
 * checks whether a widget exists and ends with SendSyncCommand. It returns 1 when no game is
 * connected and 0 otherwise.
 */
using System;
using System.IO;
using LORVIVIO.TechArt.RemoteConnection;

namespace Examples
{
    /// <summary>
    /// rag: reads and writes a running game's widgets through RemoteConnection.
    /// </summary>
    public static class RagExample
    {
        /// <summary>
        /// The trailing slash lets widget names be appended directly, e.g. Overrides + "Cam FOV"
        /// gives the full path to the camera field of view.
        /// </summary>
        private const string Overrides = "Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/";

        public static int Run(string[] args)
        {
            // The using block disposes the connection on both exits, including the early return 1.
            using (RemoteConnection game = new RemoteConnection())
            {
                if (!game.IsConnected())
                {
                    // The port printed is read from ragClient.Client, not from the game
                    // connection.
                    Console.WriteLine("no game answered on the RAG proxy port ({0})", ragClient.Client.ProxyPort);
                    return 1;
                }
                // Each widget is read, written and read again, so a write the game ignores shows
                // up as an unchanged second value.
                Console.WriteLine("toggle  {0}", game.ReadBoolWidget(Overrides + "Override Cam"));
                game.WriteBoolWidget(Overrides + "Override Cam", true);
                Console.WriteLine("     -> {0}", game.ReadBoolWidget(Overrides + "Override Cam"));

                Console.WriteLine("text    '{0}'", game.ReadStringWidget("Cut Scene Debug/Cut Scenes"));
                game.WriteStringWidget("Cut Scene Debug/Cut Scenes", "intro_scene");
                Console.WriteLine("     -> '{0}'", game.ReadStringWidget("Cut Scene Debug/Cut Scenes"));

                Console.WriteLine("int     {0}", game.ReadIntWidget("Cut Scene Debug/Current Scene/Play Back/Current Frame"));
                game.WriteIntWidget("Cut Scene Debug/Current Scene/Play Back/Current Frame", 42);
                Console.WriteLine("     -> {0}", game.ReadIntWidget("Cut Scene Debug/Current Scene/Play Back/Current Frame"));

                Console.WriteLine("float   {0}", game.ReadFloatWidget(Overrides + "Cam FOV"));
                game.WriteFloatWidget(Overrides + "Cam FOV", 60f);
                Console.WriteLine("     -> {0}", game.ReadFloatWidget(Overrides + "Cam FOV"));

                // ReadComboListWidget supplies the items printed beside the current selection.
                Console.WriteLine("combo   {0} of [{1}]", game.ReadComboSelectedWidget("Example/Quality"), String.Join(", ", game.ReadComboListWidget("Example/Quality")));
                game.WriteComboSelectedWidget("Example/Quality", 2);
                Console.WriteLine("     -> {0}", game.ReadComboSelectedWidget("Example/Quality"));

                // The vector is handled as a float array, joined by spaces for printing and
                // written back as three elements.
                Console.WriteLine("vector  {0}", String.Join(" ", game.ReadVector3Widget(Overrides + "Cam Position")));
                game.WriteVector3Widget(Overrides + "Cam Position", new float[] { 1f, 2f, 3f });
                Console.WriteLine("     -> {0}", String.Join(" ", game.ReadVector3Widget(Overrides + "Cam Position")));

                // ReadDataWidget hands the stream back through an out parameter, and the same
                // variable is reused for the second read, so the two lengths printed are before
                // and after writing four bytes.
                Stream data;
                game.ReadDataWidget("Cut Scene Debug/Current Scene/Cutscene Data", out data);
                Console.WriteLine("data    {0} bytes", data.Length);
                game.WriteDataWidget("Cut Scene Debug/Current Scene/Cutscene Data", new MemoryStream(new byte[] { 1, 2, 3, 4 }));
                game.ReadDataWidget("Cut Scene Debug/Current Scene/Cutscene Data", out data);
                Console.WriteLine("     -> {0} bytes", data.Length);

                Console.WriteLine("button  pressed: {0}", game.PressButton("Renderer/Create Renderer widgets"));
                Console.WriteLine("vcr     play: {0}", game.SendVCRCommand("Cut Scene Debug/Current Scene/Play Back/Playback", "play"));
                // This console command goes through ragClient.Client.Context.Console instead of
                // the game connection, with the widget path wrapped in escaped quotes.
                Console.WriteLine("console {0}", ragClient.Client.Context.Console.SendCommand("widget \"Example/Quality\" -help"));
                Console.WriteLine("exists  'Missing/Widget': {0}", game.WidgetExists("Missing/Widget"));
                // SendSyncCommand is the last call before the using block disposes the connection.
                game.SendSyncCommand();
            }
            return 0;
        }
    }
}
