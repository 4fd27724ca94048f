// Stand-in for the maker's Cosmos.Serialization libraries: JSON through Newtonsoft.Json, XML
// through XmlSerializer.
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Cosmos.Serialization
{
    public interface IObjectSerializer
    {
        T Deserialize<T>(string data);
    }

    public class NewtonsoftJsonSerializer : IObjectSerializer
    {
        public T Deserialize<T>(string data) => JsonConvert.DeserializeObject<T>(data);
    }
}

namespace Cosmos.Serialization.Newtonsoft
{
    public static class NewtonsoftJsonExtensions
    {
        public static T FromNewtonsoftJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

namespace Cosmos.Serialization.Xml
{
    public static class XmlExtensions
    {
        public static T FromXml<T>(this string xml)
        {
            using var reader = new StringReader(xml);
            return (T) new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
