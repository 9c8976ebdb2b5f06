/*
 * Rewrites the build's args.txt in place so that extra-content lines naming mp or sp pack folders
 * get either a plain -extracontent or a -Xextracontent prefix, depending on the single-player
 * flag. setArgs clears the line buffer and runs one read, transform and write pass. The file path
 * comes from ProjectConfig when an instance is built, so ProjectConfig.init must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace cutsceneFrameCapture
{
    class ArgsManager
    {
        private bool isSinglePlayer = false;
        private String argsFile =  String.Format("{0}/args.txt" ,ProjectConfig.g_Config.Project.DefaultBranch.Build);
        private List<String> argsContents;
        private String[] tokens; 
        public void setArgs(Boolean bSinglePlayer = false)
        {
            isSinglePlayer = bSinglePlayer;
            argsContents = new List<String>();
            updateArgs();
        }


        /// <summary>
        /// Only the text after the first '=' is kept, up to any second '='. With single-player set,
        /// "-extracontent=x:/mpPacks" becomes "-Xextracontent=x:/mpPacks" and spPacks lines get the
        /// plain prefix; the mapping flips otherwise. Because "-Xextracontent" also contains
        /// "extracontent", lines that were already mapped are mapped again. Other lines come back
        /// unchanged.
        /// </summary>
        private String parseArgs(String line){
            String temp = line;
            if (line.Contains("extracontent") && line.Contains("mpPacks"))
            {
                tokens = line.Split('=');
                if(isSinglePlayer)
                    temp = String.Format("-Xextracontent={0}", tokens[1]);
                else
                    temp = String.Format("-extracontent={0}", tokens[1]);
            }
            if (line.Contains("extracontent") && line.Contains("spPacks"))
            {
                tokens = line.Split('=');
                if (isSinglePlayer)
                    temp = String.Format("-extracontent={0}", tokens[1]);
                else
                    temp = String.Format("-Xextracontent={0}", tokens[1]);
            }
            return temp;
        }


        /// <summary>
        /// Returns false without writing when args.txt is missing; otherwise every line is buffered
        /// in order and the whole file is rewritten.
        /// </summary>
        private bool updateArgs()
        {
            bool bRes = false;
            if (File.Exists(argsFile))
            {
                string line;
                StreamReader file = new StreamReader(argsFile);
                while ((line = file.ReadLine()) != null)
                {
                    String temp = parseArgs(line);
                    argsContents.Add(temp);
                }
                file.Close();
                saveArgs();
                bRes = true;
            }
            return bRes;

        }



        private void saveArgs()
        {
            StreamWriter file = new StreamWriter(argsFile);
            foreach (string line in argsContents)
            {
                file.WriteLine(line);
            }
            file.Close();
        }
    }
}
