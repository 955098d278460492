using System;
using System.IO;
using Xml = System.Xml.Serialization;

/// <summary>
/// Static helpers that deserialize XML from a stream or a string, and serialize an object to a
/// tab-indented .xml file.
/// </summary>
public static class XMLHelpers
{
    /// <summary>
    /// DTDs are ignored, and with no resolver no external resource is fetched while reading.
    /// </summary>
    private static System.Xml.XmlReaderSettings CreateSafeReaderSettings()
    {
        return new System.Xml.XmlReaderSettings
        {
            DtdProcessing = System.Xml.DtdProcessing.Ignore,
            XmlResolver = null
        };
    }

    public static T LoadXMLData<T>(Stream stream)
        where T : new()
    {
        Xml.XmlSerializer serializer = new Xml.XmlSerializer(typeof(T));

        var sr = new StreamReader(stream);

        T data = (T)serializer.Deserialize(System.Xml.XmlReader.Create(sr, CreateSafeReaderSettings()));

        return data;
    }

    public static T LoadXMLData<T>(string fileContent)
        where T : new()
    {
        Xml.XmlSerializer serializer = new Xml.XmlSerializer(typeof(T));
        // The new instance is replaced by the deserialized object.
        T data = new T();
        using (var reader = new StringReader(fileContent))
        {
            data =  (T)serializer.Deserialize(System.Xml.XmlReader.Create(reader, CreateSafeReaderSettings()));
        }

        return data;
    }

    public static void SaveXMLData<T>(T data, string fileName)
    {
        System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
        settings.IndentChars = "\t";
        settings.Indent = true;

        // The check ignores case: "Track" becomes "Track.xml", while "Track.XML" is kept.
        fileName = fileName.ToLower().EndsWith(".xml") ? fileName : fileName + ".xml";

        Xml.XmlSerializer serializer = new Xml.XmlSerializer(typeof(T));
        // false means an existing file is overwritten.
        using (var sw = new StreamWriter(fileName, false))
        {
            System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(sw, settings);
            serializer.Serialize(xw, data);
        }
    }
}
