using System.Text;

namespace BinXmlConverter.Classes;

/// <summary>
/// Reads the little-endian values a BinaryWriter writes. A read past the end of the stream throws
/// EndOfStreamException, so a short file fails here instead of yielding partial values.
/// </summary>
public sealed class BitReader : IDisposable
{
    private readonly BinaryReader _reader;

    public BitReader(Stream stream)
    {
        _reader = new BinaryReader(stream);
    }

    public byte ReadByte() => _reader.ReadByte();

    public short ReadShort() => _reader.ReadInt16();

    public ushort ReadUShort() => _reader.ReadUInt16();

    public int ReadInt() => _reader.ReadInt32();

    public uint ReadUInt() => _reader.ReadUInt32();

    public float ReadFloat() => _reader.ReadSingle();

    /// <summary>
    /// Unlike BinaryReader.ReadBytes, a count past the end of the stream throws rather than
    /// returning fewer bytes.
    /// </summary>
    public byte[] ReadBytes(int count)
    {
        var bytes = _reader.ReadBytes(count);
        if (bytes.Length != count)
            throw new EndOfStreamException($"Expected {count} bytes but only {bytes.Length} remain.");
        return bytes;
    }

    public void Skip(int count) => ReadBytes(count);

    /// <summary>
    /// Reads a byte-count prefix of prefixSize bytes (only the 4-byte Int32 prefix its callers use),
    /// then that many bytes decoded with encoding. With trimNulls, trailing NUL characters are dropped.
    /// </summary>
    public string ReadString(int prefixSize, bool trimNulls, Encoding encoding)
    {
        int length = prefixSize == 4
            ? ReadInt()
            : throw new ArgumentOutOfRangeException(nameof(prefixSize), prefixSize, "Only a 4-byte prefix is read.");
        var value = encoding.GetString(ReadBytes(length));
        return trimNulls ? value.TrimEnd('\0') : value;
    }

    public void Dispose() => _reader.Dispose();
}
