/*
 * Converts a scene table between a packed binary file and a pair of XML files, in both directions.
 * ReadFromBinary decodes the binary into SceneInfoEntry objects, each with its list of
 * SceneActionEntry records, plus a separate array of SceneTargetEntry records. ExportToXml writes
 * the scenes to one XML file and the targets to another. ImportFromXml rebuilds the same objects
 * from those two files, and WriteToBinary lays them out again in the order and sizes
 * ReadFromBinary reads. Fixed-width text fields are zero-padded on write and cut at the first null
 * on read, and decoded strings lose any characters XML cannot hold.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BinXmlConverter.Classes;

public static class ScenePackage
{
    /// <summary>
    /// Each scene begins with a fixed 212-byte block that is read and written as one array. The
    /// offsets below place the fields inside it. Bytes that no field covers (5, 134 to 135, and 209
    /// to 211) are ignored on read and left zero on write.
    /// </summary>
    private const int SceneInfoSize = 212;
    private const int SceneInfoUseOffset = 4;
    /// <summary>
    /// The title spans TitleCharCount UTF-16 characters, which is 128 bytes, so it covers bytes 6
    /// to 133 of the block.
    /// </summary>
    private const int SceneInfoTitleOffset = 6;
    /// <summary>
    /// Every action has exactly this many target slots in both formats, so one action record is 4 +
    /// 5×4 + 4 + 2048 + 64 + 64 = 2204 bytes.
    /// </summary>
    private const int MaxSceneTargets = 5;
    private const int TitleCharCount = 64;
    private const int SceneInfoMapOffset = 136;
    private const int SceneInfoRegionOffset = 140;
    private const int SceneInfoSkipOffset = 144;
    /// <summary>
    /// The music name starts right after the one-byte skip flag and holds 64 ASCII bytes, ending at
    /// byte 208.
    /// </summary>
    private const int SceneInfoMusicOffset = 145;
    private const int MusicByteCount = 64;
    private const int TalkCharCount = 1024;
    private const int EffectByteCount = 64;
    private const int SoundByteCount = 64;
    /// <summary>
    /// Target names are 32 UTF-16 characters, so each target record is 4 + 4 + 4 + 4 + 64 = 80
    /// bytes.
    /// </summary>
    private const int TargetNameCharCount = 32;

    /// <summary>
    /// One scene: the fields decoded from its 212-byte block, plus the actions stored after it.
    /// </summary>
    public sealed class SceneInfoEntry
    {
        public uint s_dwSceneID { get; set; }
        public bool s_bUse { get; set; }
        public string s_szTitle { get; set; } = string.Empty;
        public int s_nMap { get; set; }
        public int s_nResion { get; set; }
        public bool s_bSkip { get; set; }
        public string s_szMusic { get; set; } = string.Empty;
        /// <summary>
        /// WriteToBinary writes this list's Count as the action count, so the list alone decides
        /// how many action records follow the block.
        /// </summary>
        public List<SceneActionEntry> Actions { get; } = [];
    }

    public sealed class SceneActionEntry
    {
        public uint s_dwMainTarget { get; set; }
        /// <summary>
        /// This array is get-only and always five long. Both readers fill its slots in place, and
        /// any slot that an XML action does not name stays 0.
        /// </summary>
        public uint[] s_dwTarget { get; } = new uint[MaxSceneTargets];
        public uint s_dwAni { get; set; }
        public string s_szTalk { get; set; } = string.Empty;
        public string s_szEffect { get; set; } = string.Empty;
        public string s_szSound { get; set; } = string.Empty;
    }

    /// <summary>
    /// One entry of the target table, which is stored after all scenes. It is read, exported and
    /// written separately from the scenes.
    /// </summary>
    public sealed class SceneTargetEntry
    {
        public uint s_dwUID { get; set; }
        public uint s_dwModelID { get; set; }
        public float s_fDist { get; set; }
        public float s_fHeight { get; set; }
        public string s_szName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Reads the whole file in one pass: a scene count, then for each scene its 212-byte block, an
    /// action count and that many 2204-byte actions, then a target count and that many 80-byte
    /// targets. A negative count, a short block or field, or bytes left over at the end each raise
    /// an exception, so a layout that only partly matches is rejected rather than misread.
    /// </summary>
    public static (SceneInfoEntry[] Scenes, SceneTargetEntry[] Targets) ReadFromBinary(string filePath)
    {
        using var reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));

        // The counts are signed 32-bit values, and only negative ones are refused before the array
        // is sized.
        var sceneCount = reader.ReadInt32();
        if (sceneCount < 0)
            throw new InvalidDataException($"Scene count is invalid: {sceneCount}.");

        var scenes = new SceneInfoEntry[sceneCount];
        for (var sceneIndex = 0; sceneIndex < sceneCount; sceneIndex++)
        {
            // ReadBytes returns fewer bytes instead of throwing at end of stream, hence the
            // explicit length check.
            var infoBytes = reader.ReadBytes(SceneInfoSize);
            if (infoBytes.Length != SceneInfoSize)
                throw new EndOfStreamException("Unable to read the expected SceneInfo block.");

            // For example, s_nMap is bytes 136 to 139 of the block, and s_bSkip is the single byte
            // at 144, where any nonzero value counts as true.
            var scene = new SceneInfoEntry
            {
                s_dwSceneID = BitConverter.ToUInt32(infoBytes, 0),
                s_bUse = infoBytes[SceneInfoUseOffset] != 0,
                s_szTitle = ReadFixedUnicode(infoBytes, SceneInfoTitleOffset, TitleCharCount),
                s_nMap = BitConverter.ToInt32(infoBytes, SceneInfoMapOffset),
                s_nResion = BitConverter.ToInt32(infoBytes, SceneInfoRegionOffset),
                s_bSkip = infoBytes[SceneInfoSkipOffset] != 0,
                s_szMusic = ReadFixedAscii(infoBytes, SceneInfoMusicOffset, MusicByteCount)
            };

            // The action count sits right after the block, outside it, so each scene's actions
            // come immediately after that scene's own block.
            var actionCount = reader.ReadInt32();
            if (actionCount < 0)
                throw new InvalidDataException($"Scene {scene.s_dwSceneID} has invalid action count {actionCount}.");

            for (var actionIndex = 0; actionIndex < actionCount; actionIndex++)
            {
                var action = new SceneActionEntry
                {
                    s_dwMainTarget = reader.ReadUInt32()
                };

                // All five target slots are always present in the file, even when they are unused.
                for (var targetIndex = 0; targetIndex < MaxSceneTargets; targetIndex++)
                    action.s_dwTarget[targetIndex] = reader.ReadUInt32();

                action.s_dwAni = reader.ReadUInt32();
                // Talk text occupies 1024 UTF-16 characters (2048 bytes). Effect and sound are
                // 64-byte ASCII fields, where bytes above 127 decode as '?'.
                action.s_szTalk = ReadFixedUnicode(reader, TalkCharCount);
                action.s_szEffect = ReadFixedAscii(reader, EffectByteCount);
                action.s_szSound = ReadFixedAscii(reader, SoundByteCount);
                scene.Actions.Add(action);
            }

            scenes[sceneIndex] = scene;
        }

        // The target table follows the last scene's actions, so it can only be reached by reading
        // every scene first.
        var targetCount = reader.ReadInt32();
        if (targetCount < 0)
            throw new InvalidDataException($"Scene target count is invalid: {targetCount}.");

        var targets = new SceneTargetEntry[targetCount];
        for (var targetIndex = 0; targetIndex < targetCount; targetIndex++)
        {
            targets[targetIndex] = new SceneTargetEntry
            {
                s_dwUID = reader.ReadUInt32(),
                s_dwModelID = reader.ReadUInt32(),
                s_fDist = reader.ReadSingle(),
                s_fHeight = reader.ReadSingle(),
                s_szName = ReadFixedUnicode(reader, TargetNameCharCount)
            };
        }

        // Leftover bytes mean the layout above does not match the file, so the read fails rather
        // than dropping the tail.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
            throw new InvalidDataException($"Scene.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");

        return (scenes, targets);
    }

    /// <summary>
    /// Writes two separate documents: scenes with their actions go to sceneXmlPath and targets go
    /// to targetXmlPath. Any missing parent directories are created first. ImportFromXml does not
    /// read the Count elements.
    /// </summary>
    public static void ExportToXml(string sceneXmlPath, string targetXmlPath, SceneInfoEntry[] scenes, SceneTargetEntry[] targets)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sceneXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetXmlPath))!);

        using (var writer = CreateWriter(sceneXmlPath))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("SceneDataTable");
            writer.WriteElementString("Count", scenes.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteStartElement("Scenes");

            foreach (var scene in scenes)
            {
                writer.WriteStartElement("SceneData");
                WriteElement(writer, "s_dwSceneID", scene.s_dwSceneID);
                // Booleans are written as 1 or 0. ReadBool accepts these, and also "true" in any
                // case.
                WriteElement(writer, "s_bUse", scene.s_bUse ? 1 : 0);
                WriteStringElement(writer, "s_szTitle", scene.s_szTitle);
                WriteElement(writer, "s_nMap", scene.s_nMap);
                WriteElement(writer, "s_nResion", scene.s_nResion);
                WriteElement(writer, "s_bSkip", scene.s_bSkip ? 1 : 0);
                WriteStringElement(writer, "s_szMusic", scene.s_szMusic);
                writer.WriteStartElement("Actions");

                foreach (var action in scene.Actions)
                {
                    writer.WriteStartElement("Action");
                    WriteElement(writer, "s_dwMainTarget", action.s_dwMainTarget);
                    writer.WriteStartElement("Targets");
                    // All five slots are written, each with a 1-based Index attribute; the third
                    // slot, for example, becomes a Target element with Index 3. ImportFromXml maps
                    // Index back to slot Index - 1.
                    for (var targetIndex = 0; targetIndex < MaxSceneTargets; targetIndex++)
                    {
                        writer.WriteStartElement("Target");
                        writer.WriteAttributeString("Index", (targetIndex + 1).ToString(CultureInfo.InvariantCulture));
                        writer.WriteString(action.s_dwTarget[targetIndex].ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    WriteElement(writer, "s_dwAni", action.s_dwAni);
                    WriteStringElement(writer, "s_szTalk", action.s_szTalk);
                    WriteStringElement(writer, "s_szEffect", action.s_szEffect);
                    WriteStringElement(writer, "s_szSound", action.s_szSound);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        // The target file is opened only after the scene file is closed, so if the scene write
        // throws, the target file is not touched.
        using (var writer = CreateWriter(targetXmlPath))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("SceneTargetTable");
            writer.WriteElementString("Count", targets.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteStartElement("Targets");

            foreach (var target in targets)
            {
                writer.WriteStartElement("SceneTarget");
                WriteElement(writer, "s_dwUID", target.s_dwUID);
                WriteElement(writer, "s_dwModelID", target.s_dwModelID);
                WriteElement(writer, "s_fDist", target.s_fDist);
                WriteElement(writer, "s_fHeight", target.s_fHeight);
                WriteStringElement(writer, "s_szName", target.s_szName);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
    }

    /// <summary>
    /// Rebuilds scenes and targets from the two files that ExportToXml writes. A missing scalar
    /// element falls back to 0, false or an empty string. An element that is present but not a
    /// valid number makes Parse throw. The number of SceneData and SceneTarget elements decides the
    /// array lengths.
    /// </summary>
    public static (SceneInfoEntry[] Scenes, SceneTargetEntry[] Targets) ImportFromXml(string sceneXmlPath, string targetXmlPath)
    {
        var sceneDocument = XDocument.Load(sceneXmlPath);
        // Only the presence of a root and of its Scenes child is checked; the root's name is not.
        var sceneRoot = sceneDocument.Root ?? throw new InvalidDataException("SceneData.xml is missing the root element.");
        var scenesElement = sceneRoot.Element("Scenes") ?? throw new InvalidDataException("SceneData.xml is missing the Scenes element.");
        var scenes = new List<SceneInfoEntry>();

        foreach (var sceneElement in scenesElement.Elements("SceneData"))
        {
            var scene = new SceneInfoEntry
            {
                s_dwSceneID = ReadUInt(sceneElement, "s_dwSceneID"),
                s_bUse = ReadBool(sceneElement, "s_bUse"),
                s_szTitle = ReadString(sceneElement, "s_szTitle"),
                s_nMap = ReadInt(sceneElement, "s_nMap"),
                s_nResion = ReadInt(sceneElement, "s_nResion"),
                s_bSkip = ReadBool(sceneElement, "s_bSkip"),
                s_szMusic = ReadString(sceneElement, "s_szMusic")
            };

            // A scene with no Actions element gets an empty action list.
            var actionsElement = sceneElement.Element("Actions");
            if (actionsElement is not null)
            {
                foreach (var actionElement in actionsElement.Elements("Action"))
                {
                    var action = new SceneActionEntry
                    {
                        s_dwMainTarget = ReadUInt(actionElement, "s_dwMainTarget"),
                        s_dwAni = ReadUInt(actionElement, "s_dwAni"),
                        s_szTalk = ReadString(actionElement, "s_szTalk"),
                        s_szEffect = ReadString(actionElement, "s_szEffect"),
                        s_szSound = ReadString(actionElement, "s_szSound")
                    };

                    var actionTargetsElement = actionElement.Element("Targets");
                    // Targets are matched by their Index attribute, not by position, so they may
                    // appear in any order.
                    foreach (var targetElement in actionTargetsElement?.Elements("Target") ?? Enumerable.Empty<XElement>())
                    {
                        var index = ReadIntAttribute(targetElement, "Index");
                        // Indexes outside 1 to 5 are skipped, including a missing attribute, which
                        // reads as 0. When two elements share an index, the later one wins.
                        if (index < 1 || index > MaxSceneTargets)
                            continue;

                        // Empty or whitespace-only text gives 0 through ParseUInt.
                        action.s_dwTarget[index - 1] = ParseUInt(targetElement.Value);
                    }

                    scene.Actions.Add(action);
                }
            }

            scenes.Add(scene);
        }

        // The target file is loaded only after every scene has parsed, so a bad scene file fails
        // before the target file is opened.
        var targetDocument = XDocument.Load(targetXmlPath);
        var targetRoot = targetDocument.Root ?? throw new InvalidDataException("SceneTargets.xml is missing the root element.");
        var targetsElement = targetRoot.Element("Targets") ?? throw new InvalidDataException("SceneTargets.xml is missing the Targets element.");
        var targets = new List<SceneTargetEntry>();

        foreach (var targetElement in targetsElement.Elements("SceneTarget"))
        {
            targets.Add(new SceneTargetEntry
            {
                s_dwUID = ReadUInt(targetElement, "s_dwUID"),
                s_dwModelID = ReadUInt(targetElement, "s_dwModelID"),
                s_fDist = ReadFloat(targetElement, "s_fDist"),
                s_fHeight = ReadFloat(targetElement, "s_fHeight"),
                s_szName = ReadString(targetElement, "s_szName")
            });
        }

        return (scenes.ToArray(), targets.ToArray());
    }

    /// <summary>
    /// Writes the binary in exactly the order and sizes that ReadFromBinary reads. FileMode.Create
    /// truncates an existing file, and strings longer than their field are cut to fit.
    /// </summary>
    public static void WriteToBinary(string filePath, SceneInfoEntry[] scenes, SceneTargetEntry[] targets)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);

        using var writer = new BinaryWriter(File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
        writer.Write(scenes.Length);

        foreach (var scene in scenes)
        {
            // A fresh, zeroed buffer for each scene means that unused bytes and the tail of each
            // text field are always written as zero.
            var infoBytes = new byte[SceneInfoSize];
            Array.Copy(BitConverter.GetBytes(scene.s_dwSceneID), 0, infoBytes, 0, sizeof(uint));
            infoBytes[SceneInfoUseOffset] = (byte)(scene.s_bUse ? 1 : 0);
            // For example, a title "Intro" fills 10 bytes from offset 6 and leaves bytes 16 to 133
            // zero, which TrimAtNull later cuts off.
            WriteFixedUnicode(infoBytes, SceneInfoTitleOffset, scene.s_szTitle, TitleCharCount);
            Array.Copy(BitConverter.GetBytes(scene.s_nMap), 0, infoBytes, SceneInfoMapOffset, sizeof(int));
            Array.Copy(BitConverter.GetBytes(scene.s_nResion), 0, infoBytes, SceneInfoRegionOffset, sizeof(int));
            infoBytes[SceneInfoSkipOffset] = (byte)(scene.s_bSkip ? 1 : 0);
            WriteFixedAscii(infoBytes, SceneInfoMusicOffset, scene.s_szMusic, MusicByteCount);

            writer.Write(infoBytes);
            // The count comes from the list, so it always matches the number of records written
            // right after it.
            writer.Write(scene.Actions.Count);
            foreach (var action in scene.Actions)
            {
                writer.Write(action.s_dwMainTarget);
                for (var targetIndex = 0; targetIndex < MaxSceneTargets; targetIndex++)
                    writer.Write(action.s_dwTarget[targetIndex]);
                writer.Write(action.s_dwAni);
                WriteFixedUnicode(writer, action.s_szTalk, TalkCharCount);
                WriteFixedAscii(writer, action.s_szEffect, EffectByteCount);
                WriteFixedAscii(writer, action.s_szSound, SoundByteCount);
            }
        }

        writer.Write(targets.Length);
        foreach (var target in targets)
        {
            writer.Write(target.s_dwUID);
            writer.Write(target.s_dwModelID);
            writer.Write(target.s_fDist);
            writer.Write(target.s_fHeight);
            WriteFixedUnicode(writer, target.s_szName, TargetNameCharCount);
        }
    }

    /// <summary>
    /// Shared by both exports: indented output, encoded as UTF-8 without a byte order mark.
    /// </summary>
    private static XmlWriter CreateWriter(string path)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };

        return XmlWriter.Create(path, settings);
    }

    /// <summary>
    /// Reads a field of charCount UTF-16 characters and advances the stream by charCount × 2 bytes,
    /// whatever the length of the text. The result ends at the first null and has non-XML
    /// characters removed.
    /// </summary>
    private static string ReadFixedUnicode(BinaryReader reader, int charCount)
    {
        var bytes = reader.ReadBytes(charCount * sizeof(char));
        if (bytes.Length != charCount * sizeof(char))
            throw new EndOfStreamException("Unable to read the expected Unicode fixed-length field.");

        return SanitizeXmlString(TrimAtNull(Encoding.Unicode.GetString(bytes)));
    }

    /// <summary>
    /// Decodes the same way from the block already read. No length check is needed, because the
    /// block has all 212 bytes and the offsets keep each field inside it.
    /// </summary>
    private static string ReadFixedUnicode(byte[] buffer, int offset, int charCount)
    {
        var bytes = new byte[charCount * sizeof(char)];
        Array.Copy(buffer, offset, bytes, 0, bytes.Length);
        return SanitizeXmlString(TrimAtNull(Encoding.Unicode.GetString(bytes)));
    }

    /// <summary>
    /// Uses one byte per character, and the stream always advances by byteCount bytes.
    /// </summary>
    private static string ReadFixedAscii(BinaryReader reader, int byteCount)
    {
        var bytes = reader.ReadBytes(byteCount);
        if (bytes.Length != byteCount)
            throw new EndOfStreamException("Unable to read the expected ASCII fixed-length field.");

        return SanitizeXmlString(TrimAtNull(Encoding.ASCII.GetString(bytes)));
    }

    private static string ReadFixedAscii(byte[] buffer, int offset, int byteCount)
    {
        var bytes = new byte[byteCount];
        Array.Copy(buffer, offset, bytes, 0, bytes.Length);
        return SanitizeXmlString(TrimAtNull(Encoding.ASCII.GetString(bytes)));
    }

    /// <summary>
    /// Encodes at most charCount characters and leaves the rest zero, so the field is always
    /// charCount × 2 bytes. A value of exactly charCount characters is stored with no null, and
    /// TrimAtNull returns it whole. Null is treated as empty.
    /// </summary>
    private static void WriteFixedUnicode(BinaryWriter writer, string value, int charCount)
    {
        var bytes = new byte[charCount * sizeof(char)];
        Encoding.Unicode.GetBytes(value ?? string.Empty, 0, Math.Min((value ?? string.Empty).Length, charCount), bytes, 0);
        writer.Write(bytes);
    }

    /// <summary>
    /// ASCII counterpart of the method above. Characters outside ASCII are stored as '?', and
    /// longer values are truncated to byteCount.
    /// </summary>
    private static void WriteFixedAscii(BinaryWriter writer, string value, int byteCount)
    {
        var bytes = new byte[byteCount];
        Encoding.ASCII.GetBytes(value ?? string.Empty, 0, Math.Min((value ?? string.Empty).Length, byteCount), bytes, 0);
        writer.Write(bytes);
    }

    /// <summary>
    /// Works like the stream overload but writes into the block at offset, overwriting the whole
    /// field including its zero tail.
    /// </summary>
    private static void WriteFixedUnicode(byte[] buffer, int offset, string value, int charCount)
    {
        var bytes = new byte[charCount * sizeof(char)];
        Encoding.Unicode.GetBytes(value ?? string.Empty, 0, Math.Min((value ?? string.Empty).Length, charCount), bytes, 0);
        Array.Copy(bytes, 0, buffer, offset, bytes.Length);
    }

    private static void WriteFixedAscii(byte[] buffer, int offset, string value, int byteCount)
    {
        var bytes = new byte[byteCount];
        Encoding.ASCII.GetBytes(value ?? string.Empty, 0, Math.Min((value ?? string.Empty).Length, byteCount), bytes, 0);
        Array.Copy(bytes, 0, buffer, offset, bytes.Length);
    }

    /// <summary>
    /// Cuts a fixed-width field at its first null. A field with no null, such as one filled
    /// completely, is returned unchanged.
    /// </summary>
    private static string TrimAtNull(string value)
    {
        var nullIndex = value.IndexOf('\0');
        return nullIndex >= 0 ? value[..nullIndex] : value;
    }

    /// <summary>
    /// Removes characters that XML cannot hold, such as control characters below 0x20 other than
    /// tab, line feed and carriage return. Null or empty input gives an empty string.
    /// </summary>
    private static string SanitizeXmlString(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var builder = new StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            // IsXmlChar rejects each surrogate half on its own, so a valid pair is let through
            // here; unpaired halves are dropped along with control characters.
            var ch = value[i];
            if (XmlConvert.IsXmlChar(ch) || char.IsSurrogatePair(value, i) || (i > 0 && char.IsSurrogatePair(value, i - 1)))
                builder.Append(ch);
        }

        return builder.ToString();
    }

    private static void WriteElement(XmlWriter writer, string name, object value)
    {
        // InvariantCulture keeps floats written with '.', and "R" with every digit they need, so
        // that float.Parse on import reads them back exactly under any locale.
        writer.WriteElementString(name, value is float single ? single.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
    }

    /// <summary>
    /// Writes the value as escaped element text; a null value produces an empty element.
    /// </summary>
    private static void WriteStringElement(XmlWriter writer, string name, string value)
    {
        writer.WriteStartElement(name);
        writer.WriteString(value ?? string.Empty);
        writer.WriteEndElement();
    }

    private static string ReadString(XElement parent, string name)
        => parent.Element(name)?.Value ?? string.Empty;

    /// <summary>
    /// ReadInt, ReadUInt and ReadFloat treat a missing element as "0". An element that is present
    /// but empty still reaches Parse, which throws.
    /// </summary>
    private static int ReadInt(XElement parent, string name)
        => int.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    /// <summary>
    /// A missing attribute reads as 0, which the Index range check then skips.
    /// </summary>
    private static int ReadIntAttribute(XElement element, string name)
        => int.Parse(element.Attribute(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    private static uint ReadUInt(XElement parent, string name)
        => uint.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    private static uint ParseUInt(string value)
        => uint.Parse(string.IsNullOrWhiteSpace(value) ? "0" : value, CultureInfo.InvariantCulture);

    private static float ReadFloat(XElement parent, string name)
        => float.Parse(parent.Element(name)?.Value ?? "0", CultureInfo.InvariantCulture);

    /// <summary>
    /// True only for "1" or "true" in any case. A missing element, "0", "false" and any other text
    /// all give false.
    /// </summary>
    private static bool ReadBool(XElement parent, string name)
    {
        var value = parent.Element(name)?.Value ?? "0";
        return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
    }
}
