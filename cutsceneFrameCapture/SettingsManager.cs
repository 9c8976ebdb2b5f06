/*
 * Builds, for one cutscene name, an ordered list of widget name/value commands from a frame
 * capture config. The config is read as typed tunables through the metadata structure definitions.
 * Load resets the list and runs the parse, which walks each entry of the root's Cutscenes array.
 * Entries whose CutsceneName pattern matches the name add widgets from their map, or remove an
 * earlier one for dash-prefixed keys, so later entries can override earlier ones.
 */
namespace cutsceneFrameCapture
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Metadata.Model;
    using LORVIVIO.Base.Configuration;
    using LORVIVIO.Metadata.Data;


    internal class SettingsManager
    {
        /// <summary>
        /// Fallback path, used only when no config exists under the tools root.
        /// </summary>
        private string frameCapConfigFile = "X:/Automation/frameCapConfig.xml";
        private LORVIVIO.Metadata.Model.StructureDictionary structDict;
        private string mCutsceneName;

        /// <summary>
        /// Filled in file order by initSettingsManager; Load replaces it with a new list on each
        /// call, so it holds results for the last name only.
        /// </summary>
        public List<WidgetCmd> widgetList;

        private void initSettingsManager()
        {
            // First check which frameCapConfig file to use.
            string toolsFrameCapConfigFile = Path.Combine(ProjectConfig.g_Config.ToolsRoot, "techart", "etc", "automation", "frameCapConfig.xml");
            if (File.Exists(toolsFrameCapConfigFile))
            {
                frameCapConfigFile = toolsFrameCapConfigFile;
            }

            // If neither file exists nothing is parsed and widgetList stays empty.
            if (File.Exists(frameCapConfigFile))
            {
                // Load the frameCaptureConfig.xml file
                String definitionPath = ProjectConfig.branch.Metadata + "/definitions/";

                this.structDict = new LORVIVIO.Metadata.Model.StructureDictionary();
                this.structDict.Load(ProjectConfig.branch, definitionPath);

                // Without this definition the config can't be read as typed tunables, so the list
                // stays empty.
                if (this.structDict.ContainsKey("FrameDumpSettingsManager"))
                {
                    LORVIVIO.Metadata.Model.MetaFile file = new LORVIVIO.Metadata.Model.MetaFile(this.frameCapConfigFile, this.structDict);
                    LORVIVIO.Metadata.Data.StructureTunable rootSt = file.Members.First().Value as LORVIVIO.Metadata.Data.StructureTunable;
                    LORVIVIO.Metadata.Data.ArrayTunable ArrayItems = rootSt["Cutscenes"] as LORVIVIO.Metadata.Data.ArrayTunable;

                    foreach (var arrayItem in ArrayItems.Items)
                    {
                        LORVIVIO.Metadata.Data.StructureTunable item = (LORVIVIO.Metadata.Data.StructureTunable)arrayItem;
                        // Reset per entry; once set it stays true for the rest of that entry's
                        // members.
                        bool cutMatch = false;

                        foreach (KeyValuePair<string, ITunable> tun in item)
                        {
                            // Search for matching string tunable
                            if (tun.Value.GetType() == typeof(LORVIVIO.Metadata.Data.StringTunable))
                            {
                                LORVIVIO.Metadata.Data.StringTunable itemOut = item["CutsceneName"] as LORVIVIO.Metadata.Data.StringTunable;
                                if (itemOut.Value.ToLower() == "*")
                                {
                                    cutMatch = true;
                                }
                                else if (itemOut.Value.ToLower() == mCutsceneName.ToLower())
                                {
                                    cutMatch = true;
                                }
                                else if (itemOut.Value.ToLower().EndsWith("*"))
                                {
                                    // Only the text before the first asterisk is kept as a prefix:
                                    // pattern Intro_* gives intro_, so the name INTRO_02 (lowered
                                    // to intro_02) matches.
                                    string tmpString = itemOut.Value.ToLower();
                                    string baseName = tmpString.Split('*')[0];
                                    if (mCutsceneName.ToLower().StartsWith(baseName))
                                    {
                                        cutMatch = true;
                                    }
                                }
                            }

                            if (tun.Value.GetType() == typeof(LORVIVIO.Metadata.Data.MapTunable))
                            {
                                // Map members are applied only if a string member came before them
                                // in the entry's enumeration, since cutMatch is set there.
                                if (cutMatch)
                                {
                                    //contains a map, convert to factory item and insert
                                    LORVIVIO.Metadata.Data.MapTunable widgets = tun.Value as LORVIVIO.Metadata.Data.MapTunable;

                                    foreach (LORVIVIO.Metadata.Data.MapItemTunable val in widgets.Items)
                                    {
                                        if (val.Key.StartsWith("-"))
                                        {
                                            // The text between the first and second dash is the
                                            // name: -fade gives fade, -a-b gives a.
                                            string widgetKey = val.Key.Split('-')[1];

                                            // This widget should be removed
                                            int ind = widgetList.FindIndex(x => x.WidgetName == widgetKey);
                                            if (ind != -1)
                                            {
                                                widgetList.RemoveAt(ind);
                                            }
                                        }
                                        else
                                        {
                                            WidgetCmd tmpCmd = new WidgetCmd();
                                            tmpCmd.WidgetName = val.Key;
                                            tmpCmd.WidgetValue = (val.Value as LORVIVIO.Metadata.Data.StringTunable).Value;

                                            // Added without a duplicate check, so the same widget
                                            // name can appear more than once.
                                            widgetList.Add(tmpCmd);
                                        }
                                    }
                                }
                            } // end MapTunable
                        }
                    }
                }
            }
        }

        public bool Load(string cutsceneName)
        {
            this.mCutsceneName = cutsceneName;
            this.widgetList = new List<WidgetCmd>();
            this.initSettingsManager();
            // Returns true whenever it returns normally; a missing config or definition shows only
            // as an empty widgetList.
            return true;
        }
    } // End of SettingManager Class
}
