using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the model metadata package (Model.dat). Binary layout: a little-endian Int32 count,
/// then that many UInt32 model IDs. The record holds only what the class name implies, the
/// model's ID.
/// </summary>
public static class ModelInfo
{
    public sealed class ModelEntry
    {
        public uint ModelId { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws EndOfStreamException.
    /// </summary>
    public static ModelEntry[] ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        ModelEntry[] models = new ModelEntry[reader.ReadInt32()];
        for (int i = 0; i < models.Length; i++)
        {
            models[i] = new ModelEntry { ModelId = reader.ReadUInt32() };
        }

        return models;
    }

    public static void ExportToXml(string outputFile, ModelEntry[] models)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        XElement root = new("ModelInfoTable",
            models.Select(model => new XElement("ModelInfo",
                new XElement("ModelId", model.ModelId.ToString(CultureInfo.InvariantCulture)))));

        SaveXml(outputFile, root);
    }

    /// <summary>
    /// A ModelInfo without a ModelId child is read as ID 0; a non-numeric or out-of-range value
    /// throws.
    /// </summary>
    public static ModelEntry[] ImportFromXml(string inputFile)
    {
        return XDocument.Load(inputFile).Root?
                   .Elements("ModelInfo")
                   .Select(element => new ModelEntry
                   {
                       ModelId = uint.Parse(element.Element("ModelId")?.Value ?? "0", CultureInfo.InvariantCulture)
                   })
                   .ToArray() ??
               [];
    }

    public static void WriteToBinary(string outputFile, ModelEntry[] models)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(models.Length);
        foreach (ModelEntry model in models)
        {
            writer.Write(model.ModelId);
        }
    }

    private static void SaveXml(string path, XElement root)
    {
        XmlWriterSettings settings = new()
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };
        using XmlWriter writer = XmlWriter.Create(path, settings);
        root.Save(writer);
    }
}
