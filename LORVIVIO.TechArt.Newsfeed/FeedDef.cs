/*
 * Describes one newsfeed from an XML element: the name attribute, and the element text joined onto
 * the project root as a file path.
 */
using System.IO;
using System.Xml;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.TechArt.Newsfeed
{
    class FeedDef
    {
        public string Name { get; set; }
        public string url { get; set; }
        public FeedDef(XmlNode node)
        {
            Name = node.Attributes["name"].Value;
            url = Path.Combine(Config.g_Config.Project.Root, node.InnerText);
        }
    }
}
