/*
 * Round-trips objects through DataContractSerializer XML, stored as UTF-8 bytes without a byte
 * order mark.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Mvvm
{
    public static class ObjectSerializer
    {
        public static byte[] Serialize<T>(T obj)
        {
            // PreserveObjectReferences keeps shared and circular references as single objects, and
            // Deserialize uses the same setting so it can read that markup.
            var serializer = new DataContractSerializer(typeof(T), new DataContractSerializerSettings { PreserveObjectReferences = true });
            using (var stream = new MemoryStream())
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                serializer.WriteObject(writer, obj);
                // The flush must come before ToArray, or XML still held in the writer's buffer
                // would be missing from the bytes.
                writer.Flush();
                return stream.ToArray();
            }
        }

        public static T Deserialize<T>(byte[] data)
        {
            var serializer = new DataContractSerializer(typeof(T), new DataContractSerializerSettings { PreserveObjectReferences = true });
            using (var stream = new MemoryStream(data))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
