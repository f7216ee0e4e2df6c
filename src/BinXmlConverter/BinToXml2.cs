using BinXmlConverter.Classes;

namespace BinXmlConverter;

/// <summary>
/// The second converter: handlers for the packages whose profiles call _legacyAdvanced.
/// </summary>
public sealed class BinToXml2 : LegacyConverter
{
}
