/*
 * Starts and stops the game build as external processes through static members. launchGame first
 * kills leftover processes, then picks a batch folder and file by branch name and runs the batch
 * without a window. The started Process is kept in a static field. quitGame runs the same kill
 * routine, which matches processes by name prefix.
 */
namespace cutsceneFrameCapture
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using LORVIVIO.Base.Configuration;
    using LORVIVIO.Base.Logging;

    class game
    {
        public static IConfig _config = ConfigFactory.CreateConfig();
        static string gameBat = "game_win64_bankrelease.bat";
        static Process[] prs;
        public static Process process;
        public static string batPath;

        static public void quitGame()
        {
            killGameProcesses();
        }

        /// <summary>
        /// The dev_ng branch also gets its SysTrayRfs and rag processes killed.
        /// </summary>
        static private void killGameProcesses()
        {
            killProcess("game_win64_");
            killProcess("xbWatson");

            if (ProjectConfig.branch.Name == "dev_ng")
            {
                killProcess("SysTrayRfs");
                killProcess("rag");
            }
        }

        static private void killProcess(string pName)
        {
            // kill any lurking games
            prs = Process.GetProcesses();
            foreach (Process pr in prs)
            {
                // Prefix match, so game_win64_ stops every process whose name starts with it.
                if (pr.ProcessName.StartsWith(pName))
                {
                    try

                    {
                        // Exceptions from Kill, such as for a process that already exited or can't
                        // be accessed, are swallowed so the loop continues.
                        pr.Kill();
                    }
                    catch
                    {
                    }
                } //end if
                pr.Dispose();
            } // end foreach
        } // end killProcess

        static public void launchGame()
        {
            killGameProcesses();
            // For other branch names, batPath and gameBat keep their earlier values: null and the
            // win64 batch on a first call.
            if (ProjectConfig.branch.Name == "dev")
            {
                batPath = ProjectConfig.g_Config.Project.Branches["titleupdate"].Build;
                gameBat = "game_xenon_bankrelease.bat";
            }
            else if (ProjectConfig.branch.Name == "dev_ng")
            {
                batPath = Path.Combine(ProjectConfig.g_Config.Project.Root, "titleupdate", "dev_ng");
                gameBat = "game_win64_bankrelease.bat";
            }

            process = new System.Diagnostics.Process();
            // The folder and file are joined with a slash, for example
            // root/titleupdate/dev_ng/game_win64_bankrelease.bat on dev_ng.
            ProcessStartInfo startInfo = new ProcessStartInfo(string.Format("{0}/{1}", batPath, gameBat));
            startInfo.CreateNoWindow = true;
            process.StartInfo = startInfo;
            process.Start();
        }

        private bool isGameRunning(string pName)
        {
            bool isRunning = false;
            prs = Process.GetProcesses();
            foreach (Process pr in prs)
            {
                // Exact name match, unlike the prefix match used when killing.
                if (pr.ProcessName == pName)
                {
                    isRunning = true;
                }
            }
            return isRunning;
        }
    }
}
