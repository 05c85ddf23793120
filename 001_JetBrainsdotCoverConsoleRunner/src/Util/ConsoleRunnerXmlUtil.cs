/*
 * Serializes objects to and from XML: file methods use XmlSerializer, while WriteEntityToString
 * uses DataContractSerializer in memory.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using JetBrains.Annotations;
using System.Runtime.Serialization;

namespace JetBrains.dotCover.ConsoleRunner.Util
{
  public static class ConsoleRunnerXmlUtil
  {
    public static T ReadEntity<T>([NotNull] string fileName)
    {
      if (fileName == null) throw new ArgumentNullException("fileName");

      var serializer = new XmlSerializer(typeof(T));
      // Deserialization errors propagate to the caller, and GetIndexFiles relies on them to reject
      // unreadable descriptors.
      using (var reader = new StreamReader(fileName))
        return (T)serializer.Deserialize(reader);
    }

    public static void WriteEntity<T>([NotNull] string fileName, T result)
    {
      if (fileName == null) throw new ArgumentNullException("fileName");

      var serializer = new XmlSerializer(typeof(T));
      // StreamWriter replaces any existing file content.
      using (var writer = new StreamWriter(fileName))
        serializer.Serialize(writer, result);
    }

    public static string WriteEntityToString<T>(T entity)
    {
      byte[] buffer;
      // The object is written to a byte buffer, then decoded back to text by StreamReader, which
      // detects the encoding from the bytes.
      var  ser = new DataContractSerializer(typeof(T));
      using (MemoryStream stream = new MemoryStream())
      {
        ser.WriteObject(stream, entity);
        stream.Flush();
        buffer = stream.ToArray();
      }

      using (MemoryStream stream = new MemoryStream(buffer))
      using(StreamReader reader = new StreamReader(stream))
      {
        return reader.ReadToEnd();
      }
    }
  }
}
