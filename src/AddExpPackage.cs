using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

/// <summary>
/// Converts the fixed-record added-experience table. Binary layout: a little-endian Int32 count,
/// then that many Int32 experience values, the width of PaneltyInfo's s_nExp. The record
/// holds only what the package name implies, the experience added.
/// </summary>
public static class AddExpPackage
{
    public sealed class AddExpEntry
    {
        public int Exp { get; set; }
    }

    /// <summary>
    /// A negative count fails at the array allocation, and a short file throws EndOfStreamException.
    /// </summary>
    public static AddExpEntry[] ReadFromBinary(string inputFile)
    {
        using BinaryReader reader = new(File.Open(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read));

        AddExpEntry[] entries = new AddExpEntry[reader.ReadInt32()];
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i] = new AddExpEntry { Exp = reader.ReadInt32() };
        }

        return entries;
    }

    public static void ExportToXml(string outputFile, AddExpEntry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        XElement root = new("AddExpTable",
            entries.Select(entry => new XElement("AddExp",
                new XElement("Exp", entry.Exp.ToString(CultureInfo.InvariantCulture)))));

        SaveXml(outputFile, root);
    }

    /// <summary>
    /// An AddExp without an Exp child is read as 0; a non-numeric or out-of-range value throws.
    /// </summary>
    public static AddExpEntry[] ImportFromXml(string inputFile)
    {
        return XDocument.Load(inputFile).Root?
                   .Elements("AddExp")
                   .Select(element => new AddExpEntry
                   {
                       Exp = int.Parse(element.Element("Exp")?.Value ?? "0", CultureInfo.InvariantCulture)
                   })
                   .ToArray() ??
               [];
    }

    public static void WriteToBinary(string outputFile, AddExpEntry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFile))!);
        using BinaryWriter writer = new(File.Open(outputFile, FileMode.Create, FileAccess.Write, FileShare.None));

        writer.Write(entries.Length);
        foreach (AddExpEntry entry in entries)
        {
            writer.Write(entry.Exp);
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
