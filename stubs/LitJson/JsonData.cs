// Stand-in for the LitJson library (not served by the registry): the members ragCore and
// ragWidgets call, handing on to System.Text.Json.
using System;
using System.Globalization;
using System.Text.Json.Nodes;

namespace LitJson
{
    /// <summary>
    /// A JSON value: an object with a string indexer, or a number, string or bool.
    /// </summary>
    public class JsonData
    {
        private readonly JsonNode m_Node;

        public JsonData()
        {
            m_Node = new JsonObject();
        }

        internal JsonData(JsonNode node)
        {
            m_Node = node;
        }

        public JsonData this[string name]
        {
            get
            {
                JsonNode node = m_Node[name];
                return node == null ? null : new JsonData(node);
            }
            set { m_Node[name] = value == null ? null : value.m_Node.DeepClone(); }
        }

        public string ToJson()
        {
            return m_Node.ToJsonString();
        }

        public override string ToString()
        {
            return ToJson();
        }

        public static implicit operator JsonData(double value) { return new JsonData(JsonValue.Create(value)); }
        public static implicit operator JsonData(int value) { return new JsonData(JsonValue.Create(value)); }
        public static implicit operator JsonData(string value) { return new JsonData(JsonValue.Create(value)); }
        public static implicit operator JsonData(bool value) { return new JsonData(JsonValue.Create(value)); }

        public static explicit operator double(JsonData data) { return double.Parse(data.m_Node.ToJsonString(), CultureInfo.InvariantCulture); }
        public static explicit operator int(JsonData data) { return int.Parse(data.m_Node.ToJsonString(), CultureInfo.InvariantCulture); }
        public static explicit operator string(JsonData data) { return data.m_Node.GetValue<string>(); }
        public static explicit operator bool(JsonData data) { return data.m_Node.GetValue<bool>(); }
    }

    /// <summary>
    /// Reads JSON text into a <see cref="JsonData"/>.
    /// </summary>
    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            return new JsonData(JsonNode.Parse(json));
        }
    }
}
