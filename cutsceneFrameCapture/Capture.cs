/*
 * Drives one automated capture of a named cutscene. It launches the game, waits a fixed time and
 * connects through the widget client, then creates the renderer and cut scene widgets. It warps
 * the player to the position read from the scene's data.cutxml, applies the per-scene widget
 * settings and starts the scene with continuous frame capture on. Completion is found by polling
 * the file count in the capture folder until it stops growing; the folder is then moved under the
 * output root and a summary line is appended to a shared log. Control runs run, initCapture, Run,
 * init and playCapture, and the connection, client, paths and waits set early are read by every
 * later step, so the order matters.
 */
using LORVIVIO.Rag.Clients;
using LORVIVIO.TechArt.Remote;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace cutsceneFrameCapture
{
    class Capture
    {
        private Remote mConnection;
        private WidgetClient client;
        /// <summary>
        /// Per-scene log, written to CaptureLog.ulog inside the capture folder and recreated on
        /// each run.
        /// </summary>
        public static IUniversalLog _log;
        /// <summary>
        /// Summary log appended to CaptureLog.ulog in the output root, so it keeps one line per
        /// captured scene across runs.
        /// </summary>
        public static IUniversalLog g_log;
        private long CutsceneIndex = 0;
        private long CutsceneFrames = 0;
        private int framelist = 0;
        private String fName;
        private String capturePath;
        private bool simpleCapture = false;
        private bool useCameraFile = false;
        private Stopwatch sw;
        private float[] sceneOffset = new float[3];
        private float[] camTranslation = new float[4];
        private SettingsManager sm;
        /// <summary>
        /// playCapture watches captureRoot/fName for new frame files, and copyFolder moves that
        /// folder to outputRoot/fName.
        /// </summary>
        private string captureRoot = @"x:/framecap";
        private string outputRoot = @"x:/frameOut";
        private string inputAnimPath = @"x:/frameAnimIn";
        /// <summary>
        /// Milliseconds slept after launching the game before connecting; the third argument
        /// overrides it.
        /// </summary>
        private int loadGameWait = 41000;
        /// <summary>
        /// Milliseconds slept after the scene settings are applied, so the world can stream in; the
        /// fourth argument overrides it.
        /// </summary>
        private int streamWait = 18000;
        private ArgsManager argsManager;

        //widget paths
        private static string CutsceneSceneList = "Cut Scene Debug/Cut Scenes";
        /// <summary>
        /// Widget paths are slash-separated locations in the game's widget tree, passed as names to
        /// the client's press, exists and write calls.
        /// </summary>
        private static string CutsceneBankToggle = "Cut Scene Debug/Toggle Cut Scene Debug bank";
        private static string CutsceneSceneStartButton = "Cut Scene Debug/Start or End Selected Cut scene";
        private static string CutsceneStopSelectedCutScene = "Cut Scene Debug/Start or End Selected Cut scene";
        private static string CutscenePlaybackWidgetName = @"Cut Scene Debug/Current Scene/Play Back/Playback";
        private static string CutsceneCurrentFrameWidgetName = @"Cut Scene Debug/Current Scene/Play Back/Current Frame";
        private static string CutsceneLoopEndFrame = @"Cut Scene Debug/Current Scene/Play Back/Loop End Frame";
        private static string CameraOverridesWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Override Cam";
        private static string CameraPositionWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Cam Position";
        private static string CameraRotationWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Cam Rotation";
        private static string CameraFOVWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Cam FOV";
        private static string CameraDOFNearOutOfFocusWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Near Out Of Focus Dof Plane";
        private static string CameraDOFNearInFocusWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Near In Focus Dof Plane";
        private static string CameraDOFFarInFocusWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Far In Focus Dof Plane";
        private static string CameraDOFFarOutOfFocusWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Far Out Of Focus Dof Plane";
        private static string CameraShallowDofWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Use Shallow Dof";
        private static string CameraSimpleDofWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Use Simple Dof";
        private static string CameraMotionBlurWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Cam Motion Blur";
        private static string CameraCircleOfConfusionWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Circle of Confusion (Dof Plane Strength)";
        private static string CameraFocusWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Circle of Confusion (Dof Plane Strength)";
        private static string CameraCircleOfConfusionNightWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Circle of Confusion (Dof Plane Strength)";
        private static string RendererWidgetName = @"Renderer/Create Renderer widgets";
        private static string RendererPostFXWidgetName = @"Renderer/Post FX/Create PostFX widgets";
        private static string RendererEnableSaveToCutscenePath = @"Renderer/Post FX/Continuous Frame Capture/Use cutscene name for path";
        private static string RendererSingleFrameCapture = @"Renderer/Post FX/Continuous Frame Capture/Single Frame Capture";
        private static string RendererContinuousFrameCapture = @"Renderer/Post FX/Continuous Frame Capture/Continuous Frame Capture";
        private static string RendererWaitCutsceneStart = @"Renderer/Post FX/Continuous Frame Capture/Wait for cutscene start";
        private static string CameraWidgetName = @"Camera/Create camera widgets";
        private static string CameraEditingDataWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Override Data";
        private static string CutsceneDataWidgetName = @"Cut Scene Debug/Current Scene/Cutscene Data";
        private static string CameraOverrideUsingMatrixWidgetName = @"Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/Override Cam Using Matrix";
        /// <summary>
        /// Written with a space-separated "x y z" string built by warpPlayer.
        /// </summary>
        private static string warpPlayerName = @"Debug/Warp Player x y z h vx vy vz";
        /// <summary>
        /// Public static, true by default; the fifth argument overrides it, and it is passed to
        /// ArgsManager as the single-player flag.
        /// </summary>
        public static Boolean isDLC_SP = true;

        /// <summary>
        /// With no arguments only the usage text is printed and the game is not launched.
        /// </summary>
        public void run(String[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("args is missing");
                Console.WriteLine("Input: string:[Cutscene Name] Optional  Bool:[Run Simple Capture] string:[override loading wait]");
                Console.WriteLine("i.e: cutsceneFrameCapture.exe mud2_ext_p1_t03 true 40000");
            }
            else
            {
                initCapture(args);
            }
        }

        /// <summary>
        /// Arguments are positional: scene name, simple-capture flag, load wait, stream wait and
        /// single-player flag, e.g. "scene true 40000 20000 false" sets all five. bool.Parse and
        /// int.Parse throw on malformed values rather than keeping the defaults.
        /// </summary>
        private void initCapture(String[] args)
        {
            fName = args[0];
            capturePath = String.Format(@"{0}/{1}", captureRoot, fName);
            if (args.Length > 1)
            {
                simpleCapture = bool.Parse(args[1]);
            }
            if (args.Length > 2)
            {
                loadGameWait = int.Parse(args[2]);
            }
            if (args.Length > 3)
            {
                streamWait = int.Parse(args[3]);
            }
            if (args.Length > 4)
            {
                isDLC_SP = Boolean.Parse(args[4]);
            }
            // Must come before new ArgsManager(), whose field initializer builds the args.txt path
            // from ProjectConfig.g_Config.
            ProjectConfig.init();
            sm = new SettingsManager();
            sm.Load(fName);
            argsManager = new ArgsManager();
            // args.txt is rewritten here, before Run launches the game.
            argsManager.setArgs(isDLC_SP);
           Run();
           
        }

        private void runCaptureTask()
        {
            Task t = Task.Run(() => { Run(); });
            Task.WaitAll(t);
        }

        /// <summary>
        /// Deletes the files left in the capture folder by an earlier run, so the counts in
        /// playCapture reflect only this run.
        /// </summary>
        protected void Run()
        {
            sceneOffset = ReadOffset();
            // Only files are deleted; any subfolders stay in place.
            System.IO.Directory.CreateDirectory(capturePath);
            string[] files = System.IO.Directory.GetFiles(capturePath + "/");

            foreach (string filename in files)
            {
                File.Delete(filename);
            }
            System.IO.Directory.CreateDirectory(outputRoot);

            LogFactory.Initialize();
            _log = LogFactory.CreateUniversalLog(fName);
            // This log file sits in the capture folder, so it is counted along with the frames and
            // moves with them in copyFolder.
            UniversalLogFile logFile = new UniversalLogFile(String.Format("{0}/CaptureLog.ulog", capturePath), FileMode.Create, FlushMode.Always, _log);
            _log.Message(String.Format("{0}", fName));

            g_log = LogFactory.CreateUniversalLog("CaptureLog");
            UniversalLogFile G_logFile = new UniversalLogFile(String.Format("{0}/CaptureLog.ulog", outputRoot), FileMode.Append, FlushMode.Always, g_log);

            Console.WriteLine(String.Format("Running args {0} {1} {2} {3}", fName, simpleCapture, loadGameWait, streamWait));
            _log.Message(String.Format("Running args {0} {1} {2} {3}", fName, simpleCapture, loadGameWait, streamWait));
            _log.MessageCtx("Init", String.Format("Starting Capture for scene {0}", fName));


            // The fixed sleep is the only wait for the game to start. If the game has not loaded
            // by then, init cannot connect and the capture is skipped.
            game.launchGame();
            Thread.Sleep(loadGameWait);
            CutsceneIndex = 0;
            init();
            // init sets CutsceneIndex to -1 when it cannot connect; otherwise it stays 0 and the
            // capture goes ahead.
            if(CutsceneIndex !=-1)
            {
                getCapuredCurrentFames();
                playCapture();
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(String.Format("Cutscene {0} not found", fName));
                Console.ResetColor();
            }
            // mConnection is created in init before the connection attempt, so it exists here on
            // both paths.
            mConnection.Dispose();
            game.quitGame();
            
        }
        /// <summary>
        /// Returns the position parsed from the scene's data.cutxml, or {0, 0, 0} when that file is
        /// absent.
        /// </summary>
        private float[] ReadOffset()
        {
            string fPath = string.Format(@"X:/rdr3/assets/cuts/{0}/data.cutxml", fName);
            if (File.Exists(fPath))
            {
                return cutxml.readPos(fPath);
            }
            else
            {
                return new float[3];
            }
        }


        /// <summary>
        /// The debug bank toggle is pressed only when the scene list widget is missing, so a bank
        /// that is already present is not toggled again.
        /// </summary>
        private void init()
        {
            _log.Message(String.Format("Trying to connecting to game after {0} seconds",(loadGameWait/1000)));
            Console.WriteLine(String.Format("Trying to connecting to game after {0} seconds", (loadGameWait / 1000)));
            mConnection = new Remote(); 
            sw = new Stopwatch();
            bool connActive = mConnection.EnsureConnection();
            if (connActive)
            {
                
                client = mConnection.initClient();
                if (!client.WidgetExists(CutsceneSceneList))
                {                   
                    client.PressButton(CutsceneBankToggle);
                }
                client.SendSyncCommand(0);
                client.PressButton(RendererWidgetName);
                // The Post FX creation button and the capture-path option both sit under the
                // Renderer group. The renderer widgets are therefore created and given 7 seconds
                // before Post FX is pressed, and 1 more second before the option is written.
                System.Threading.Thread.Sleep(7000);
                client.PressButton(RendererPostFXWidgetName);
                Thread.Sleep(1000);
                client.WriteBoolWidget(RendererEnableSaveToCutscenePath, true);
                client.PressButton(CameraWidgetName);
            }
            else
            {
                // -1 is the value Run checks to skip playCapture.
                CutsceneIndex = -1;
                _log.ToolErrorCtx("Connect Error", String.Format("Unable to connect to game after {0} seconds, has it load?", loadGameWait));
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(String.Format("Unable to connect to game after {0} seconds, has it load?", loadGameWait));
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Selects the scene by writing fName into the cut scene list widget.
        /// </summary>
        private void setCutsceneIndex(long val)
        {
            
                client.WriteStringWidget(CutsceneSceneList, fName);
            
        }

        /// <summary>
        /// Moves the whole capture folder to outputRoot/fName. If that target already exists, a new
        /// GUID in its hyphenated form is appended straight onto the name, with no separator.
        /// </summary>
        private void copyFolder()
        {
            int CurrentFrameCnt = Directory.GetFiles(capturePath).Length;
            string rootFile = String.Format("{0}/{1}", outputRoot, fName);
            if (Directory.Exists(rootFile))
                rootFile = String.Concat(rootFile, Guid.NewGuid());
            _log.Message(String.Format("Copying captured scene to {0}", rootFile));
            Directory.Move(capturePath, rootFile);
        }

        private void warpPlayer()
        {
            // The z offset is raised by one, e.g. an offset of 10, 20, 5 is written as "10 20 6";
            // with no data.cutxml the string is "0 0 1".
            sceneOffset = ReadOffset();
            string ofs = String.Format("{0} {1} {2}", sceneOffset[0], sceneOffset[1], (sceneOffset[2] + 1));
            _log.Warning(String.Format("Warping Player to location {0}", ofs));
            client.WriteStringWidget(warpPlayerName, ofs);
        }

        /// <summary>
        /// The player is warped and the scene selected before the stream wait. Both capture toggles
        /// are set before the start button is pressed.
        /// </summary>
        private void playCapture()
        {
            warpPlayer();
            System.Threading.Thread.Sleep(1000);
            _log.Message(String.Format("Waiting for {0} seconds to stream world in", (streamWait / 1000)));
            setCutsceneIndex(CutsceneIndex);
            client.SendSyncCommand(0);
            loadcustomeSettings();
            System.Threading.Thread.Sleep(streamWait);
            client.WriteBoolWidget(RendererWaitCutsceneStart, true);
            client.WriteBoolWidget(RendererContinuousFrameCapture, true);
            client.PressButton(CutsceneSceneStartButton);

            // Baseline count taken right after the start press; the 10-second sleep gives the
            // capture time to begin writing.
            int CurrentFrameCnt = Directory.GetFiles(capturePath).Length;
            System.Threading.Thread.Sleep(10000);

            // Each pass compares the count with a snapshot taken two seconds earlier, so the loop
            // ends after the first 2-second window with no new files; e.g. a snapshot of 95
            // followed by 95 stops it. If nothing new is written in the first 10 seconds, the loop
            // never runs.
            while (Directory.GetFiles(capturePath).Length > CurrentFrameCnt)
            {
                System.Threading.Thread.Sleep(2000);
                CurrentFrameCnt = Directory.GetFiles(capturePath).Length;
                System.Threading.Thread.Sleep(2000);
            }
                _log.MessageCtx("Complete", String.Format("Finished Capture\t{0} : frames {1}", fName, CurrentFrameCnt));

            copyFolder();
            // The logged time is computed from the wait settings, not measured: with 18000 and
            // 41000 it is (10 + 18 - 1) + 41 = 68.
            g_log.MessageCtx("Complete", String.Format("{0} : frames {1} : time {2}", fName, CurrentFrameCnt , ((10 +(streamWait/1000)-1) +(loadGameWait/1000) )));
        }

        private void getCapuredCurrentFames()
        {
            // The count includes every file in the folder, such as the scene log.
            framelist = Directory.GetFiles(capturePath).Length;
        }

        /// <summary>
        /// Applies each loaded widget setting whose widget exists and silently skips the rest. A
        /// null value presses the widget as a button, and "true" or "false" in any letter case is
        /// written as a bool.
        /// </summary>
        private void loadcustomeSettings()
        {
            foreach (WidgetCmd wc in sm.widgetList)
            {
                if (client.WidgetExists(wc.WidgetName))
                {
                    if (wc.WidgetValue == null)
                    {
                        client.PressButton(wc.WidgetName);
                        client.SendSyncCommand(0);
                    }
                        //setting bool widget
                    else if (wc.WidgetValue.ToLower() == "true" || wc.WidgetValue.ToLower() == "false")
                    {
                        bool val;
                        // TryParse ignores case, so "TRUE" writes true.
                        bool.TryParse(wc.WidgetValue, out val);
                        client.WriteBoolWidget(wc.WidgetName, val);
                        client.SendSyncCommand(0);
                    }
                        //setting string / int widget
                    else
                    {
                        if (wc.WidgetValue.GetType() == typeof(string))
                        {
                            client.WriteStringWidget(wc.WidgetName, wc.WidgetValue);
                            client.SendSyncCommand(0);
                        }
                        else
                        {
                            int val;
                            int.TryParse(wc.WidgetValue, out val);
                            if (val.GetType() == typeof(int))
                            {
                                client.WriteIntWidget(wc.WidgetName, val);
                                client.SendSyncCommand(0);
                            }
                            
                        }
                    }

                }
                

            }
            

        }







    }
}
