/*
 * Checks the cutscene frame capture tool, partly by running it as a separate process on a sample
 * tree and reading its output and files, partly by calling its camera file parser, settings
 * manager, args rewriter and cutxml reader directly. The repository root is found by walking up
 * from the test binaries to FrontEnd.sln, and Copy gives a test a writable copy of a sample.
 * Several tests set the tools root variable, which is process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using cutsceneFrameCapture;
using LORVIVIO.Base.Configuration;
using Xunit;

namespace FrontEnd.Tests.cutsceneFrameCapture
{
    [Collection("game stand-in")]
    public class CaptureTests
    {
        /// <summary>
        /// Shared with the other test classes; if no ancestor folder holds FrontEnd.sln, the folder
        /// becomes null and Path.Combine throws.
        /// </summary>
        public static readonly string Repo = FindRepo();
        private static readonly string Sample = Path.Combine(Repo, "cutsceneFrameCapture", "sample");
        private const string Overrides = "Cut Scene Debug/Current Scene/Camera Editing/Camera Overrides/";

        private static string FindRepo()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "FrontEnd.sln")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }

        /// <summary>
        /// Recreates the source's folder layout under the target; File.Copy does not overwrite, so
        /// the target is expected to start empty.
        /// </summary>
        internal static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        [Fact]
        public void CaptureRunsOnTheSample()
        {
            string scratch = Directory.CreateTempSubdirectory().FullName;
            // The sample script runs the tool for intro_scene with the arguments "true 500 500";
            // SCRATCH gives it a fresh folder for its outputs.
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(Sample, "run.sh") + " intro_scene true 500 500");
            info.Environment["SCRATCH"] = scratch;
            info.Environment[ragClient.Client.PROXY_PORT_VARIABLE] = rag.StandIn.FreePort().ToString();
            info.RedirectStandardOutput = true;
            Process capture = Process.Start(info);
            // Output is read to the end before waiting, so the child cannot block on a full output
            // pipe.
            string output = capture.StandardOutput.ReadToEnd();
            capture.WaitForExit();

            // The tool's x: paths end up in a folder literally named "x:" under the scratch
            // folder.
            string frameOut = Path.Combine(scratch, "x:", "frameOut");
            Assert.Equal(6, Directory.GetFiles(Path.Combine(frameOut, "intro_scene"), "frame_*").Length);
            Assert.Contains("Warping Player to location 120.5 -45.25 11", File.ReadAllText(Path.Combine(frameOut, "intro_scene", "CaptureLog.ulog")));
            Assert.Contains("context=\"Complete\">intro_scene : frames 7", File.ReadAllText(Path.Combine(frameOut, "CaptureLog.ulog")));
            // This run's args.txt holds the same mpBeta line that setArgs(true) writes in
            // ArgsAreRewrittenForSinglePlayerOrNot.
            Assert.Contains("-Xextracontent=X:/dlcPacks/mpPacks/mpBeta", File.ReadAllText(Path.Combine(scratch, "project", "build", "dev", "args.txt")));
            Assert.Contains("SET Debug/Warp Player x y z h vx vy vz = 120.5 -45.25 11", output);
            // The intro_scene settings contribute the two Dof widgets; Override Cam belongs only
            // to the outro settings, so it must not be sent.
            Assert.Contains("SET " + Overrides + "Use Shallow Dof = True", output);
            Assert.Contains("SET " + Overrides + "Use Simple Dof = True", output);
            Assert.DoesNotContain("Override Cam", output);
            Assert.Contains("CAPTURE x:/framecap/intro_scene", output);
        }

        [Fact]
        public void CaptureEndsWhenTheGameDoesNotAnswer()
        {
            string tree = Directory.CreateTempSubdirectory().FullName;
            Copy(Sample, tree);
            // Port 0 lets the system pick a free port; the listener accepts connections but never
            // answers, so the tool cannot complete a connection to a game.
            System.Net.Sockets.TcpListener silentProxy = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silentProxy.Start();
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "cutsceneFrameCapture.dll") + " intro_scene true 0 0");
            info.WorkingDirectory = tree;
            info.Environment[ConfigFactory.TOOLSROOT_VARIABLE] = Path.Combine(tree, "tools");
            info.Environment["LORVIVIO_GAME_STANDIN"] = Path.Combine(tree, "missing.dll");
            info.Environment[ragClient.Client.PROXY_PORT_VARIABLE] = ((System.Net.IPEndPoint)silentProxy.LocalEndpoint).Port.ToString();
            info.RedirectStandardOutput = true;
            Process capture = Process.Start(info);
            string output = capture.StandardOutput.ReadToEnd();
            capture.WaitForExit();
            silentProxy.Stop();
            // The tool gives up, reports that it could not connect, and still exits with code 0.
            Assert.Equal(0, capture.ExitCode);
            Assert.Contains("Unable to connect to game after 0 seconds", output);
        }

        [Fact]
        public void CameraFileKeysLandOnTheirFrames()
        {
            string camFile = Path.GetTempFileName();
            // Each "Value[n]" line belongs to the track named above it, and n picks the frame:
            // rotation goes to frame 0, FOV to frame 1, translation to frame 2, giving three
            // frames.
            File.WriteAllLines(camFile, new[] { "Track 0 cameraRotation", "Value[0] 10 20 30", "Track 1 cameraTranslation", "Value[2] 1.5 2.5 3.5", "Track 2 cameraFOV", "Value[1] 45.5" });
            // The parsed frames are kept in a static list that the asserts read.
            cameraParser.readCamFile(camFile);
            Assert.Equal(3, cameraParser.camFramesList.Count);
            Assert.Equal(new[] { 10f, 20f, 30f }, cameraParser.camFramesList[0].CmRoationV3);
            Assert.Equal(45.5f, cameraParser.camFramesList[1].cameraFOV);
            Assert.Equal(new[] { 1.5f, 2.5f, 3.5f }, cameraParser.camFramesList[2].CMTransV3);
        }

        [Fact]
        public void NoArgumentsPrintTheUsage()
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "cutsceneFrameCapture.dll"));
            info.RedirectStandardOutput = true;
            Process capture = Process.Start(info);
            string output = capture.StandardOutput.ReadToEnd();
            capture.WaitForExit();
            Assert.StartsWith("args is missing", output);
            Assert.Contains("i.e: cutsceneFrameCapture.exe mud2_ext_p1_t03 true 40000", output);
        }

        [Fact]
        public void SettingsMatchTheCutsceneName()
        {
            Environment.SetEnvironmentVariable(ConfigFactory.TOOLSROOT_VARIABLE, Path.Combine(Sample, "tools"));
            // ProjectConfig.init runs after the tools root variable is set, since it reads its
            // configuration from there.
            ProjectConfig.init();
            Func<string, string[]> settings = name =>
            {
                SettingsManager manager = new SettingsManager();
                manager.Load(name);
                // A widget without a value is shown as "press".
                return manager.widgetList.Select(w => w.WidgetName.Split('/').Last() + "=" + (w.WidgetValue ?? "press")).ToArray();
            };
            // "INTRO_scene" gets the intro_scene settings, so names match regardless of case;
            // outro_scene and outro_scene_2 get different lists, so one name's settings do not
            // leak into the other's.
            Assert.Equal(new[] { "Use Shallow Dof=true", "Use Simple Dof=true", "Create PostFX widgets=press" }, settings("INTRO_scene"));
            Assert.Equal(new[] { "Use Shallow Dof=true", "Override Cam=true", "Override Cam Using Matrix=true" }, settings("outro_scene"));
            Assert.Equal(new[] { "Use Shallow Dof=true", "Override Cam=true" }, settings("outro_scene_2"));
        }

        [Fact]
        public void ArgsAreRewrittenForSinglePlayerOrNot()
        {
            string tree = Directory.CreateTempSubdirectory().FullName;
            Copy(Sample, tree);
            Environment.SetEnvironmentVariable(ConfigFactory.TOOLSROOT_VARIABLE, Path.Combine(tree, "tools"));
            ProjectConfig.init();
            string args = Path.Combine(tree, "project", "build", "dev", "args.txt");

            // setArgs(false) leaves mpBeta on and turns spIntro into -Xextracontent; setArgs(true)
            // swaps both back on the same file, while the -level line stays as it is.
            new ArgsManager().setArgs(false);
            Assert.Equal(new[] { "-level=rdr3", "-extracontent=X:/dlcPacks/mpPacks/mpBeta", "-Xextracontent=X:/dlcPacks/spPacks/spIntro" }, File.ReadAllLines(args));
            new ArgsManager().setArgs(true);
            Assert.Equal(new[] { "-level=rdr3", "-Xextracontent=X:/dlcPacks/mpPacks/mpBeta", "-extracontent=X:/dlcPacks/spPacks/spIntro" }, File.ReadAllLines(args));

            // readPos reads the start position straight from the sample's data.cutxml.
            Assert.Equal(new[] { 120.5f, -45.25f, 10f }, cutxml.readPos(Path.Combine(Sample, "cuts", "intro_scene", "data.cutxml")));
        }
    }
}
