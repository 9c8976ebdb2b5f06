/*
 * Parses a text export of camera animation tracks into a per-frame list of camera values. A line
 * starting "Track" sets the current track from its last whitespace-separated word. Each later line
 * starting "Value" carries a bracketed frame index and one or three numbers, which are stored on
 * that frame's camFrameInfo. The list is a static property rebuilt on every readCamFile call and
 * grows on demand to the highest frame seen, so frames never mentioned keep default values.
 * camFrameInfo holds translation and rotation as separate floats exposed through three-element
 * array properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;


namespace cutsceneFrameCapture
{
    class cameraParser
    {
        /// <summary>
        /// One member per recognised track name; None marks an unknown track or no track yet, and
        /// its values are ignored.
        /// </summary>
        private enum trackType
        {
            None,
            Translation,
            Rotation,
            FOV,
            DOF,
            Strength,
            ShallowDOF,
            MotionBlur,
            NearOutOfFocusPlane,
            NearInFocusPlane,
            FarOutOfFocusPlane,
            FarInFocusPlane,
            SimpleDOF,
            CoC,
            Focus
        }
        private static string[] camInfo;
        /// <summary>
        /// Indexed by frame number; replaced with a new list on each readCamFile call.
        /// </summary>
        public static List<camFrameInfo> camFramesList { get; set; }

        /// <summary>
        /// Reads every line and then parses it; errors from File.ReadAllLines reach the caller.
        /// </summary>
        public static void readCamFile(string camFile)
        {
            camInfo = ReadFile(camFile);
            parseInfo();
        }

        private static string[] ReadFile(string mFile)
        {
            return System.IO.File.ReadAllLines(mFile);
        }
        private static void parseInfo()
        {
            // Splitting on single spaces and tabs turns consecutive delimiters into empty tokens.
            // Value fields must therefore be separated by exactly one space or tab for tlines[1]
            // to tlines[3] to hold the numbers.
            char[] array_delimit = { ' ', '\t' };
            char[] bracket_delimit = { '[', ']' };
            camFramesList = new List<camFrameInfo>();
            trackType currentTrack = trackType.None;
            foreach (string nline in camInfo)
            {

                string[] tlines = nline.Split(array_delimit);
                // Matching is case-sensitive and uses only the last token, e.g. "Track 3
                // cameraFOV" selects FOV. Any other name selects None, so its values are skipped
                // until the next known track.
                if (nline.StartsWith("Track")) {

                    switch (tlines[(tlines.Length - 1)]){
                        case "cameraTranslation":
                            currentTrack = trackType.Translation;
                            break;
                        case "cameraRotation":
                            currentTrack = trackType.Rotation;
                            break;
                        case "cameraFOV":
                            currentTrack = trackType.FOV;
                            break;
                        case "cameraDOF":
                            currentTrack = trackType.DOF;
                            break;
                        case "cameraDOFStrength":
                            currentTrack = trackType.Strength;
                            break;
                        case "cameraShallowDOF":
                            currentTrack = trackType.ShallowDOF;
                            break;
                        case "cameraMotionBlur":
                            currentTrack = trackType.MotionBlur;
                            break;
                        case "cameraDepthOfFieldNearOutOfFocusPlane":
                            currentTrack = trackType.NearOutOfFocusPlane;
                            break;
                        case "cameraDepthOfFieldNearInFocusPlane":
                            currentTrack = trackType.NearInFocusPlane;
                            break;
                        case "cameraDepthOfFieldFarOutOfFocusPlane":
                            currentTrack = trackType.FarOutOfFocusPlane;
                            break;
                        case "cameraDepthOfFieldFarInFocusPlane":
                            currentTrack = trackType.FarInFocusPlane;
                            break;
                        case "cameraSimpleDOF":
                            currentTrack = trackType.SimpleDOF;
                            break;
                        case "cameraCoC":
                            currentTrack = trackType.CoC;
                            break;
                        case "cameraFocus":
                            currentTrack = trackType.Focus;
                            break;
                        default:
                            currentTrack = trackType.None;
                            break;
                    }
                }
                if (nline.StartsWith("Value"))
                {
                    // The first token carries the frame in brackets, e.g. "Value[12]" splits into
                    // "Value", "12" and "", giving frame 12.
                    string[] bline = tlines[0].Split(bracket_delimit);
                    
                    // int.Parse throws on a non-numeric index, even under an unknown track.
                    int frame = int.Parse(bline[1]);
                    // Pads with default frames until the index exists, e.g. with 5 entries, frame
                    // 7 adds indices 5, 6 and 7. Nothing is added under None, so unknown tracks
                    // never grow the list.
                    while (currentTrack != trackType.None && camFramesList.Count <= frame)
                        camFramesList.Add(new camFrameInfo());
                    
                    if (currentTrack == trackType.Translation) {
                        camFrameInfo track = camFramesList[frame];
                        // The invariant culture makes '.' the decimal separator whatever the
                        // machine's locale.
                        float x = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                        float y = float.Parse(tlines[2], CultureInfo.InvariantCulture);
                        float z = float.Parse(tlines[3], CultureInfo.InvariantCulture);
                        // camFrameInfo is a class, so assigning through track updates the entry in
                        // the list.
                        track.CMTransV3 = new float[]{ x, y, z };
                        
                    }

                    else if (currentTrack == trackType.Rotation)
                    {
                        float roationX = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                        float roationY  = float.Parse(tlines[2], CultureInfo.InvariantCulture);
                        float roationZ  = float.Parse(tlines[3], CultureInfo.InvariantCulture);
                        camFramesList[frame].CmRoationV3 = new float[] { roationX, roationY, roationZ };
                    }

                    else if (currentTrack == trackType.FOV)
                    {
                        // Single-value tracks read only the first number after the frame token;
                        // any further tokens are ignored.
                        camFramesList[frame].cameraFOV = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.DOF)
                    {
                        float dofX = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                        float dofY = float.Parse(tlines[2], CultureInfo.InvariantCulture);
                        float dofZ = float.Parse(tlines[3], CultureInfo.InvariantCulture);
                        // The three DOF numbers are stored as given, in a new array for each
                        // frame.
                        camFramesList[frame].cameraDOF = new float[] { dofX, dofY, dofZ };
                    }

                    else if (currentTrack == trackType.Strength)
                    {
                        camFramesList[frame].cameraDOFStrength = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.ShallowDOF)
                    {
                        camFramesList[frame].cameraShallowDOF = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                   else if (currentTrack == trackType.MotionBlur)
                    {
                        camFramesList[frame].cameraMotionBlur = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.NearOutOfFocusPlane)
                    {
                        camFramesList[frame].cameraDepthOfFieldNearOutOfFocusPlane = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.NearInFocusPlane)
                    {
                        camFramesList[frame].cameraDepthOfFieldNearInFocusPlane = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.FarOutOfFocusPlane)
                    {
                        camFramesList[frame].cameraDepthOfFieldFarOutOfFocusPlane = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.FarInFocusPlane)
                    {
                        camFramesList[frame].cameraDepthOfFieldFarInFocusPlane = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.SimpleDOF)
                    {
                        camFramesList[frame].cameraSimpleDOF = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.CoC)
                    {
                        camFramesList[frame].cameraCoC = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }

                    else if (currentTrack == trackType.Focus)
                    {
                        camFramesList[frame].cameraFocus = float.Parse(tlines[1], CultureInfo.InvariantCulture);
                    }
                    
                }
            }

        }
    }

    /// <summary>
    /// Translation, rotation and scalar values default to zero, while cameraDOF stays null until a
    /// DOF value is parsed for the frame.
    /// </summary>
    public class camFrameInfo
    {
        public float X = 0.0f;
        public float Y = 0.0f;
        public float Z = 0.0f;
        public float rX = 0.0f;
        public float rY = 0.0f;
        public float rZ = 0.0f;
        public float cameraFOV { get; set; }
        public float[] cameraDOF { get; set; }
        public float cameraDOFStrength { get; set; }
        public float cameraShallowDOF { get; set; }
        public float cameraMotionBlur { get; set; }
        public float cameraDepthOfFieldNearOutOfFocusPlane { get; set; }
        public float cameraDepthOfFieldNearInFocusPlane { get; set; }
        public float cameraDepthOfFieldFarOutOfFocusPlane { get; set; }
        public float cameraDepthOfFieldFarInFocusPlane { get; set; }
        public float cameraSimpleDOF { get; set; }
        public float cameraCoC { get; set; }
        public float cameraFocus { get; set; }

        /// <summary>
        /// The getter builds a new array on each call, so editing the returned array does not
        /// change X, Y or Z.
        /// </summary>
        public float[] CMTransV3
        {
            get
            {
                return  new float[] { X, Y, Z };
            }
            set
            {
                // Arrays of any length other than three are ignored and leave the current values.
                if (value.Length == 3)
                {
                    X = value[0];
                    Y = value[1];
                    Z = value[2];
                }
            }
        }

        /// <summary>
        /// Follows the same copy and length rules as CMTransV3, applied to rX, rY and rZ.
        /// </summary>
        public float[] CmRoationV3
        {
            get
            {
                return new float[] { rX, rY, rZ};
            }
            set
            {
                if (value.Length == 3)
                {
                    rX = value[0];
                    rY = value[1];
                    rZ = value[2];
                }
            }
        }




    }



}
