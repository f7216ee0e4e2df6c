/*
 * Converts a table of map lights between a binary file and an indented XML file, in both
 * directions. The data is an array of groups, each an ordered list of lights that are either
 * direction lights or point lights, and every light starts with a shared block of map ID, flags,
 * type, colours and power. ReadFromBinary and ImportFromXml each build a Group array, and
 * ExportToXml and WriteToBinary each write one out. A binary-to-XML-and-back round trip runs
 * through all four in that order. The paired binary read and write helpers must keep the same
 * field order and padding, or files written here will not read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class MapCharLightPackage
{
    /// <summary>
    /// Index is the group's position when read from binary, and the Index element's value when read
    /// from XML. WriteToBinary does not store it, since a group's place in the file gives its
    /// position.
    /// </summary>
    public sealed class Group
    {
        public int Index;
        public List<LightBase> Lights { get; } = new();
    }

    /// <summary>
    /// Fields shared by both light kinds. s_nType tags the kind: 0 for direction and 1 for point,
    /// as ReadFromBinary's switch expects. Each colour array holds three floats.
    /// </summary>
    public abstract class LightBase
    {
        public uint s_dwMapID;
        public bool s_bChar;
        public bool s_bShadow;
        public int s_nType;
        public bool s_bEnableLight;
        public float s_fPower;
        public float[] s_fDiffuse = new float[3];
        public float[] s_fAmbient = new float[3];
        public float[] s_fSpecular = new float[3];
    }

    public sealed class DirectionLight : LightBase
    {
        public float s_fScale;
        /// <summary>
        /// Row-major: the binary holds [0,0], [0,1], [0,2], [1,0] and so on, and XML Row i holds
        /// columns 0, 1 and 2 as X, Y and Z.
        /// </summary>
        public float[,] s_fRot = new float[3, 3];
        public float[] s_fPos = new float[3];
    }

    public sealed class PointLight : LightBase
    {
        public float s_C;
        public float s_L;
        public float s_Q;
        public float s_Range;
        public float[] s_Pos = new float[3];
    }

    /// <summary>
    /// The layout is an int group count, then for each group an int light count, then for each
    /// light an int record tag followed by that light's body.
    /// </summary>
    public static Group[] ReadFromBinary(string filePath)
    {
        using var reader = new BitReader(File.OpenRead(filePath));

        int groupCount = reader.ReadInt();
        // A negative group count makes this allocation throw. A negative light count on the next
        // read just leaves the group empty.
        var groups = new Group[groupCount];

        for (int i = 0; i < groupCount; i++)
        {
            var group = new Group { Index = i };

            int lightCount = reader.ReadInt();
            for (int j = 0; j < lightCount; j++)
            {
                // The tag picks the body parser: 0 reads a direction light, 1 reads a point light,
                // and anything else stops the read.
                int recordType = reader.ReadInt();

                LightBase light = recordType switch
                {
                    0 => ReadDirectionLight(reader),
                    1 => ReadPointLight(reader),
                    _ => throw new InvalidDataException($"Unknown MapCharLight record type {recordType} at group {i}, light {j}.")
                };

                // The common block repeats the type, and both copies must agree, so a record whose
                // body disagrees with its tag is rejected rather than added.
                if (light.s_nType != recordType)
                    throw new InvalidDataException($"MapCharLight type mismatch at group {i}, light {j}. Outer type={recordType}, inner type={light.s_nType}.");

                group.Lights.Add(light);
            }

            groups[i] = group;
        }

        return groups;
    }

    /// <summary>
    /// GroupCount and LightCount are written only for people reading the file. ImportFromXml
    /// ignores them and counts the elements it actually finds.
    /// </summary>
    public static void ExportToXml(Group[] groups, string filePath)
    {
        // filePath is made a full path first. For a bare file name the directory is empty and
        // CreateDirectory throws.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);

        // UTF8Encoding(false) writes no byte-order mark.
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };

        using var writer = XmlWriter.Create(filePath, settings);

        writer.WriteStartDocument();
        writer.WriteStartElement("MapCharLightTable");
        WriteElement(writer, "GroupCount", groups.Length);
        writer.WriteStartElement("Groups");

        foreach (var group in groups)
        {
            writer.WriteStartElement("Group");
            WriteElement(writer, "Index", group.Index);
            WriteElement(writer, "LightCount", group.Lights.Count);

            // The group-level MapID is copied from the first light and is ignored on import,
            // because each light keeps its own s_dwMapID in its common block. An empty group gets
            // no MapID element.
            if (group.Lights.Count > 0)
                WriteElement(writer, "MapID", group.Lights[0].s_dwMapID);

            writer.WriteStartElement("Lights");
            foreach (var light in group.Lights)
            {
                // With no default case, a light of any other LightBase subclass is left out of the
                // XML, whereas WriteToBinary throws on one.
                switch (light)
                {
                    case DirectionLight direction:
                        writer.WriteStartElement("DirectionLight");
                        WriteCommon(writer, direction);

                        writer.WriteStartElement("Rotation");
                        for (int row = 0; row < 3; row++)
                        {
                            writer.WriteStartElement("Row");
                            WriteElement(writer, "X", direction.s_fRot[row, 0]);
                            WriteElement(writer, "Y", direction.s_fRot[row, 1]);
                            WriteElement(writer, "Z", direction.s_fRot[row, 2]);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();

                        WriteVector(writer, "Position", direction.s_fPos);
                        WriteElement(writer, "s_fScale", direction.s_fScale);

                        writer.WriteEndElement();
                        break;

                    case PointLight point:
                        writer.WriteStartElement("PointLight");
                        WriteCommon(writer, point);

                        WriteVector(writer, "Position", point.s_Pos);
                        WriteElement(writer, "s_C", point.s_C);
                        WriteElement(writer, "s_L", point.s_L);
                        WriteElement(writer, "s_Q", point.s_Q);
                        WriteElement(writer, "s_Range", point.s_Range);

                        writer.WriteEndElement();
                        break;
                }
            }
            // Closes Lights, then the next end closes Group.
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        // Closes Groups and then the MapCharLightTable root.
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndDocument();
    }

    /// <summary>
    /// The root element's name is not checked; only its Groups child is required. Groups come back
    /// in document order, not sorted by Index.
    /// </summary>
    public static Group[] ImportFromXml(string filePath)
    {
        var document = XDocument.Load(filePath);
        var root = document.Root ?? throw new InvalidDataException("MapCharLight.xml is missing the root element.");
        var groupsNode = root.Element("Groups") ?? throw new InvalidDataException("MapCharLight.xml is missing the Groups element.");

        var groups = new List<Group>();

        foreach (var groupNode in groupsNode.Elements("Group"))
        {
            var group = new Group
            {
                Index = GetInt(groupNode, "Index")
            };

            // A group with no Lights element gets a throwaway empty element, so it imports as a
            // group with no lights.
            var lightsNode = groupNode.Element("Lights") ?? new XElement("Lights");

            // Every child element is taken, so any child other than the two light names ends the
            // import with an error.
            foreach (var lightNode in lightsNode.Elements())
            {
                // The kind is chosen from the element name, while s_nType is read separately from
                // its own child. The two must agree for WriteToBinary's output to read back.
                LightBase light = lightNode.Name.LocalName switch
                {
                    "DirectionLight" => ReadDirectionLightFromXml(lightNode),
                    "PointLight" => ReadPointLightFromXml(lightNode),
                    _ => throw new InvalidDataException($"Unknown MapCharLight XML light node '{lightNode.Name.LocalName}'.")
                };

                group.Lights.Add(light);
            }

            groups.Add(group);
        }

        return groups.ToArray();
    }

    /// <summary>
    /// Writes the same layout ReadFromBinary expects. FileMode.Create replaces any existing file.
    /// </summary>
    public static void WriteToBinary(Group[] groups, string filePath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);

        using var writer = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.Write));

        writer.Write(groups.Length);

        foreach (var group in groups)
        {
            writer.Write(group.Lights.Count);

            foreach (var light in group.Lights)
            {
                // The tag comes from s_nType, not from the object's class. ReadFromBinary uses it
                // to choose the parser and checks it against the copy inside the common block, so
                // a DirectionLight must carry 0 and a PointLight 1.
                writer.Write(light.s_nType);

                switch (light)
                {
                    case DirectionLight direction:
                        WriteDirectionLight(writer, direction);
                        break;
                    case PointLight point:
                        WritePointLight(writer, point);
                        break;
                    default:
                        throw new InvalidDataException("Unsupported MapCharLight light type.");
                }
            }
        }
    }

    /// <summary>
    /// After the common block come the nine rotation floats row by row, then three position floats,
    /// then the scale. By the writer's sizes that is 56 + 36 + 12 + 4 = 108 bytes per body.
    /// </summary>
    private static DirectionLight ReadDirectionLight(BitReader reader)
    {
        var light = new DirectionLight();
        ReadCommon(reader, light);

        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                light.s_fRot[i, j] = reader.ReadFloat();

        for (int i = 0; i < 3; i++)
            light.s_fPos[i] = reader.ReadFloat();

        light.s_fScale = reader.ReadFloat();
        return light;
    }

    /// <summary>
    /// After the common block come three position floats, then C, L, Q and range: 56 + 12 + 16 = 84
    /// bytes per body.
    /// </summary>
    private static PointLight ReadPointLight(BitReader reader)
    {
        var light = new PointLight();
        ReadCommon(reader, light);

        for (int i = 0; i < 3; i++)
            light.s_Pos[i] = reader.ReadFloat();

        light.s_C = reader.ReadFloat();
        light.s_L = reader.ReadFloat();
        light.s_Q = reader.ReadFloat();
        light.s_Range = reader.ReadFloat();
        return light;
    }

    /// <summary>
    /// Reads a 56-byte block. The map ID is at offset 0 and the two flag bytes at 4 and 5, with two
    /// pad bytes before the type at 8. The enable byte at 12 has three pad bytes after it, then
    /// nine colour floats from 16 and power at 52. The Skip counts must match the zero bytes
    /// WriteCommon emits.
    /// </summary>
    private static void ReadCommon(BitReader reader, LightBase light)
    {
        light.s_dwMapID = reader.ReadUInt();
        // Any nonzero byte counts as true, so a flag byte of 2 reads as true and is written back
        // as 1.
        light.s_bChar = reader.ReadByte() != 0;
        light.s_bShadow = reader.ReadByte() != 0;
        reader.Skip(2);
        light.s_nType = reader.ReadInt();
        light.s_bEnableLight = reader.ReadByte() != 0;
        reader.Skip(3);

        for (int i = 0; i < 3; i++)
            light.s_fDiffuse[i] = reader.ReadFloat();

        for (int i = 0; i < 3; i++)
            light.s_fAmbient[i] = reader.ReadFloat();

        for (int i = 0; i < 3; i++)
            light.s_fSpecular[i] = reader.ReadFloat();

        light.s_fPower = reader.ReadFloat();
    }

    private static void WriteDirectionLight(BinaryWriter writer, DirectionLight light)
    {
        WriteCommon(writer, light);

        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                writer.Write(light.s_fRot[i, j]);

        for (int i = 0; i < 3; i++)
            writer.Write(light.s_fPos[i]);

        writer.Write(light.s_fScale);
    }

    private static void WritePointLight(BinaryWriter writer, PointLight light)
    {
        WriteCommon(writer, light);

        for (int i = 0; i < 3; i++)
            writer.Write(light.s_Pos[i]);

        writer.Write(light.s_C);
        writer.Write(light.s_L);
        writer.Write(light.s_Q);
        writer.Write(light.s_Range);
    }

    /// <summary>
    /// Mirrors ReadCommon byte for byte: 4 + 1 + 1 + 2 + 4 + 1 + 3 + 36 + 4 = 56 bytes.
    /// </summary>
    private static void WriteCommon(BinaryWriter writer, LightBase light)
    {
        writer.Write(light.s_dwMapID);
        writer.Write((byte)(light.s_bChar ? 1 : 0));
        writer.Write((byte)(light.s_bShadow ? 1 : 0));
        // The ushort supplies the two zero bytes that ReadCommon passes over with Skip(2).
        writer.Write((ushort)0);
        writer.Write(light.s_nType);
        writer.Write((byte)(light.s_bEnableLight ? 1 : 0));
        // These three zero bytes match the Skip(3) after the enable flag.
        writer.Write((byte)0);
        writer.Write((byte)0);
        writer.Write((byte)0);

        for (int i = 0; i < 3; i++)
            writer.Write(light.s_fDiffuse[i]);

        for (int i = 0; i < 3; i++)
            writer.Write(light.s_fAmbient[i]);

        for (int i = 0; i < 3; i++)
            writer.Write(light.s_fSpecular[i]);

        writer.Write(light.s_fPower);
    }

    /// <summary>
    /// The XML form writes flags as 1 or 0, which GetBool reads back, and it carries no padding.
    /// </summary>
    private static void WriteCommon(XmlWriter writer, LightBase light)
    {
        WriteElement(writer, "s_dwMapID", light.s_dwMapID);
        WriteElement(writer, "s_bChar", light.s_bChar ? 1 : 0);
        WriteElement(writer, "s_bShadow", light.s_bShadow ? 1 : 0);
        WriteElement(writer, "s_nType", light.s_nType);
        WriteElement(writer, "s_bEnableLight", light.s_bEnableLight ? 1 : 0);
        WriteVector(writer, "s_fDiffuse", light.s_fDiffuse);
        WriteVector(writer, "s_fAmbient", light.s_fAmbient);
        WriteVector(writer, "s_fSpecular", light.s_fSpecular);
        WriteElement(writer, "s_fPower", light.s_fPower);
    }

    /// <summary>
    /// Rotation must be present with exactly three Row elements, and Position must be present. A
    /// missing X, Y or Z inside a row, or a missing s_fScale, becomes 0 through GetFloat.
    /// </summary>
    private static DirectionLight ReadDirectionLightFromXml(XElement element)
    {
        var light = new DirectionLight();
        ReadCommonFromXml(element, light);

        var rotation = element.Element("Rotation") ?? throw new InvalidDataException("DirectionLight is missing Rotation.");
        var rows = rotation.Elements("Row").ToArray();

        if (rows.Length != 3)
            throw new InvalidDataException("DirectionLight Rotation must contain exactly 3 rows.");

        for (int i = 0; i < 3; i++)
        {
            light.s_fRot[i, 0] = GetFloat(rows[i], "X");
            light.s_fRot[i, 1] = GetFloat(rows[i], "Y");
            light.s_fRot[i, 2] = GetFloat(rows[i], "Z");
        }

        // GetVector returns a new three-element array that replaces the default one.
        light.s_fPos = GetVector(element.Element("Position"), "DirectionLight.Position");
        light.s_fScale = GetFloat(element, "s_fScale");

        return light;
    }

    /// <summary>
    /// Position is required. Missing s_C, s_L, s_Q or s_Range elements read as 0.
    /// </summary>
    private static PointLight ReadPointLightFromXml(XElement element)
    {
        var light = new PointLight();
        ReadCommonFromXml(element, light);

        light.s_Pos = GetVector(element.Element("Position"), "PointLight.Position");
        light.s_C = GetFloat(element, "s_C");
        light.s_L = GetFloat(element, "s_L");
        light.s_Q = GetFloat(element, "s_Q");
        light.s_Range = GetFloat(element, "s_Range");

        return light;
    }

    /// <summary>
    /// Absent scalars default to 0 or false, but each of the three colour vectors must be present.
    /// </summary>
    private static void ReadCommonFromXml(XElement element, LightBase light)
    {
        light.s_dwMapID = GetUInt(element, "s_dwMapID");
        light.s_bChar = GetBool(element, "s_bChar");
        light.s_bShadow = GetBool(element, "s_bShadow");
        light.s_nType = GetInt(element, "s_nType");
        light.s_bEnableLight = GetBool(element, "s_bEnableLight");
        light.s_fDiffuse = GetVector(element.Element("s_fDiffuse"), "s_fDiffuse");
        light.s_fAmbient = GetVector(element.Element("s_fAmbient"), "s_fAmbient");
        light.s_fSpecular = GetVector(element.Element("s_fSpecular"), "s_fSpecular");
        light.s_fPower = GetFloat(element, "s_fPower");
    }

    /// <summary>
    /// Writes only indices 0 to 2, so an array shorter than three throws IndexOutOfRangeException.
    /// </summary>
    private static void WriteVector(XmlWriter writer, string elementName, float[] vector)
    {
        writer.WriteStartElement(elementName);
        WriteElement(writer, "X", vector[0]);
        WriteElement(writer, "Y", vector[1]);
        WriteElement(writer, "Z", vector[2]);
        writer.WriteEndElement();
    }

    /// <summary>
    /// The caller passes the looked-up child, so an absent vector arrives here as null and is
    /// reported under the given name. A missing component inside the vector reads as 0.
    /// </summary>
    private static float[] GetVector(XElement? element, string name)
    {
        if (element == null)
            throw new InvalidDataException($"MapCharLight XML is missing {name}.");

        return
        [
            GetFloat(element, "X"),
            GetFloat(element, "Y"),
            GetFloat(element, "Z")
        ];
    }

    // Floats use "R" so they parse back to the same bits; the default format keeps only 7 digits.
    private static void WriteElement(XmlWriter writer, string name, object value)
        => writer.WriteElementString(name, value is float number ? number.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);

    /// <summary>
    /// An absent element parses as "0". An element that is present but empty or non-numeric makes
    /// int.Parse throw.
    /// </summary>
    private static int GetInt(XElement parent, string name)
        => int.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Same rule as GetInt. Text such as "-1" throws, because uint.Parse rejects values below zero.
    /// </summary>
    private static uint GetUInt(XElement parent, string name)
        => uint.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    /// <summary>
    /// The invariant culture matches the "R" output, which always uses '.' as the decimal
    /// separator. Empty text throws, just as in GetInt.
    /// </summary>
    private static float GetFloat(XElement parent, string name)
        => float.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Only "1" or "true" in any case gives true. Anything else, including "0", "yes", empty text
    /// or an absent element, gives false, and this method never throws.
    /// </summary>
    private static bool GetBool(XElement parent, string name)
    {
        string value = parent.Element(name)?.Value ?? "0";
        return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
    }
}
