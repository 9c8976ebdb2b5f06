/*
 * Reads the x, y and z attributes of the first vOffset element in a cutscene XML file and returns
 * them as a three-float array.
 */
namespace cutsceneFrameCapture
{
    using System.Xml;


    class cutxml
    {
        static public float[] readPos(string path)
        {
            XmlDocument cutXML = new XmlDocument();
            // Stops external resources such as DTDs from being fetched while the file loads.
            cutXML.XmlResolver = null;
            cutXML.Load(path);

            XmlNode cameraTrans = cutXML.SelectSingleNode("descendant::vOffset");
            string cutx = cameraTrans.Attributes["x"].InnerText;
            string cuty = cameraTrans.Attributes["y"].Value;
            string cutz = cameraTrans.Attributes["z"].Value;

            return new float[] { float.Parse(cutx), float.Parse(cuty), float.Parse(cutz) };
        }
    }
}
