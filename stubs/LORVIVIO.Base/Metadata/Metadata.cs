// Stand-in for the maker's metadata framework (LORVIVIO.Metadata): structure definitions read
// from *.psc files, and meta files read by those definitions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Metadata.Model
{
    /// <summary>
    /// The structure definitions (structdef elements), keyed by type.
    /// </summary>
    public class StructureDictionary : Dictionary<string, XElement>
    {
        /// <summary>
        /// Reads every *.psc file in the folder.
        /// </summary>
        public void Load(IBranch branch, string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.psc"))
            {
                foreach (XElement structdef in XDocument.Load(file).Root.Elements("structdef"))
                    this[(string)structdef.Attribute("type")] = structdef;
            }
        }
    }

    /// <summary>
    /// A file whose root element names a structure definition.
    /// </summary>
    public class MetaFile
    {
        public MetaFile(string path, StructureDictionary definitions)
        {
            XElement root = XDocument.Load(path).Root;
            Members = new Dictionary<string, ITunable>();
            Members[root.Name.LocalName] = ReadStructure(root, definitions[root.Name.LocalName], definitions);
        }

        /// <summary>
        /// The root's name and its structure.
        /// </summary>
        public Dictionary<string, ITunable> Members { get; private set; }

        private static StructureTunable ReadStructure(XElement element, XElement structdef, StructureDictionary definitions)
        {
            StructureTunable structure = new StructureTunable();
            foreach (XElement child in element.Elements())
            {
                XElement member = structdef.Elements().FirstOrDefault(m => (string)m.Attribute("name") == child.Name.LocalName);
                if (member != null)
                    structure.Add(child.Name.LocalName, Read(child, member, definitions));
            }
            return structure;
        }

        private static ITunable Read(XElement element, XElement member, StructureDictionary definitions)
        {
            switch (member.Name.LocalName)
            {
                case "array":
                    XElement itemDef = member.Elements().First();
                    return new ArrayTunable(element.Elements("Item").Select(item => Read(item, itemDef, definitions)).ToList());
                case "map":
                    XElement valueDef = member.Elements().First();
                    return new MapTunable(element.Elements("Item").Select(item => new MapItemTunable((string)item.Attribute("key"), Read(item, valueDef, definitions))).ToList());
                case "struct":
                    return ReadStructure(element, definitions[(string)member.Attribute("type")], definitions);
                default:
                    return new StringTunable(element.IsEmpty || element.Value.Length == 0 ? null : element.Value);
            }
        }
    }
}

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// A value read from a meta file.
    /// </summary>
    public interface ITunable
    {
    }

    /// <summary>
    /// A structure: its members by name, in document order.
    /// </summary>
    public class StructureTunable : ITunable, IEnumerable<KeyValuePair<string, ITunable>>
    {
        private readonly List<KeyValuePair<string, ITunable>> m_Members = new List<KeyValuePair<string, ITunable>>();

        public ITunable this[string name]
        {
            get { return m_Members.FirstOrDefault(m => m.Key == name).Value; }
        }

        internal void Add(string name, ITunable value)
        {
            m_Members.Add(new KeyValuePair<string, ITunable>(name, value));
        }

        public IEnumerator<KeyValuePair<string, ITunable>> GetEnumerator() { return m_Members.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ArrayTunable : ITunable
    {
        public ArrayTunable(List<ITunable> items) { Items = items; }
        public List<ITunable> Items { get; private set; }
    }

    public class MapTunable : ITunable
    {
        public MapTunable(List<MapItemTunable> items) { Items = items; }
        public List<MapItemTunable> Items { get; private set; }
    }

    public class MapItemTunable : ITunable
    {
        public MapItemTunable(string key, ITunable value) { Key = key; Value = value; }
        public string Key { get; private set; }
        public ITunable Value { get; private set; }
    }

    /// <summary>
    /// A string; null when the element has no text.
    /// </summary>
    public class StringTunable : ITunable
    {
        public StringTunable(string value) { Value = value; }
        public string Value { get; private set; }
    }
}
