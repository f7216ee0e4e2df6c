/*
 * Converts a cash-shop binary file to two XML files and back, using an in-memory tree of nested
 * classes. ReadFromBinary parses the whole file into a CashShopPackageData, which holds shop
 * tables nested as table, main category, subcategory, product group, product and package item,
 * plus a list of web-data tables. ExportToXml writes the shop tables and the web tables to
 * separate XML files. ImportFromXml rebuilds the same tree from those two files. WriteToBinary
 * serializes the tree in the exact field order ReadFromBinary expects. Every string passes through
 * SanitizeXmlString on each of the four legs, so characters XML cannot hold never reach either
 * format.
 */
namespace BinXmlConverter.Classes;

using System.Globalization;
using System.Text;
using System.Xml.Linq;

public static class CashShopPackage {
    /// <summary>
    /// Byte width of each product's start and end time field. Written values keep at most 63 ASCII
    /// bytes, so a zero byte always ends the field.
    /// </summary>
    private const int FixedDateLength = 64;

    /// <summary>
    /// Parses the file depth-first. Each count is an int32 read just before the items it counts,
    /// and each record is read completely, children included, before its next sibling. Multi-byte
    /// values are little-endian, as BinaryReader reads them. A negative count throws
    /// InvalidDataException, and a zero count gives an empty list. Running out of bytes throws
    /// EndOfStreamException, either from BinaryReader itself or from the string helpers below.
    /// </summary>
    public static CashShopPackageData ReadFromBinary(string inputPath) {
        // The file is opened read-only with FileShare.Read, so other readers may hold it at the
        // same time. The using declaration closes it whether the method returns or throws.
        using var reader = new BinaryReader(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read));
        var tableCount = reader.ReadInt32();
        if (tableCount < 0) {
            throw new InvalidDataException("CashShop table count cannot be negative.");
        }

        // The array is sized from the header count and each slot is filled in turn, so a table's
        // index in the result matches its position in the file.
        var tables = new CashShopTableEntry[tableCount];
        for (var tableIndex = 0; tableIndex < tableCount; tableIndex++) {
            var table = new CashShopTableEntry {
                TableType = reader.ReadInt32()
            };

            var mainCount = reader.ReadInt32();
            if (mainCount < 0) {
                throw new InvalidDataException("CashShop main category count cannot be negative.");
            }

            for (var mainIndex = 0; mainIndex < mainCount; mainIndex++) {
                // Main category record: an int32 key, then a UTF-16 name prefixed by its length,
                // then the subcategory count.
                var main = new MainCategoryEntry {
                    Key = reader.ReadInt32(),
                    wsCategoryName = ReadUnicodeValue(reader)
                };

                var subCount = reader.ReadInt32();
                if (subCount < 0) {
                    throw new InvalidDataException("CashShop subcategory count cannot be negative.");
                }

                for (var subIndex = 0; subIndex < subCount; subIndex++) {
                    // Subcategory records use the same key-and-name layout as main categories.
                    var sub = new SubCategoryEntry {
                        Key = reader.ReadInt32(),
                        wsCategoryName = ReadUnicodeValue(reader)
                    };

                    var groupCount = reader.ReadInt32();
                    if (groupCount < 0) {
                        throw new InvalidDataException("CashShop product-group count cannot be negative.");
                    }

                    for (var groupIndex = 0; groupIndex < groupCount; groupIndex++) {
                        // Group IDs are read as unsigned 32-bit values, so their text in the XML
                        // may exceed int.MaxValue.
                        var group = new ProductGroupEntry {
                            dwItemGroupID = reader.ReadUInt32()
                        };

                        var productCount = reader.ReadInt32();
                        if (productCount < 0) {
                            throw new InvalidDataException("CashShop product count cannot be negative.");
                        }

                        for (var productIndex = 0; productIndex < productCount; productIndex++) {
                            // Product record, in this order: two length-prefixed UTF-16 strings, a
                            // one-byte boolean, a uint32, two 64-byte zero-padded ASCII fields,
                            // nine int32 fields, then the package-item count. Object initializers
                            // run in textual order, so reordering these assignments changes which
                            // bytes land in which property.
                            var product = new ProductEntry {
                                wsName = ReadUnicodeValue(reader),
                                wsComment = ReadUnicodeValue(reader),
                                bActive = reader.ReadBoolean(),
                                dwProductID = reader.ReadUInt32(),
                                szStartTime = ReadFixedAsciiString(reader, FixedDateLength),
                                szEndTime = ReadFixedAsciiString(reader, FixedDateLength),
                                nPurchaseCashType = reader.ReadInt32(),
                                nStandardSellingPrice = reader.ReadInt32(),
                                nRealSellingPrice = reader.ReadInt32(),
                                nSalePersent = reader.ReadInt32(),
                                nIconID = reader.ReadInt32(),
                                nMaskType = reader.ReadInt32(),
                                nDispType = reader.ReadInt32(),
                                nDispCount = reader.ReadInt32()
                            };

                            var packageCount = reader.ReadInt32();
                            if (packageCount < 0) {
                                throw new InvalidDataException("CashShop package-item count cannot be negative.");
                            }

                            for (var packageIndex = 0; packageIndex < packageCount; packageIndex++) {
                                // Each package item takes eight bytes: a uint32 followed by an
                                // int32.
                                product.packageItems.Add(new PackageItemEntry {
                                    s_nItemID = reader.ReadUInt32(),
                                    s_nItemCnt = reader.ReadInt32()
                                });
                            }

                            group.Products.Add(product);
                        }

                        sub.ProductGroups.Add(group);
                    }

                    main.SubCategories.Add(sub);
                }

                table.MainCategories.Add(main);
            }

            tables[tableIndex] = table;
        }

        // The web-data section follows straight after the last shop table, with no marker between
        // them. Its layout is an int32 table count, then for each table an int32 type and an entry
        // count.
        var webTableCount = reader.ReadInt32();
        if (webTableCount < 0) {
            throw new InvalidDataException("CashShop web table count cannot be negative.");
        }

        var webDataTables = new WebDataTableEntry[webTableCount];
        for (var tableIndex = 0; tableIndex < webTableCount; tableIndex++) {
            var table = new WebDataTableEntry {
                TableType = reader.ReadInt32()
            };

            var entryCount = reader.ReadInt32();
            if (entryCount < 0) {
                throw new InvalidDataException("CashShop web entry count cannot be negative.");
            }

            for (var entryIndex = 0; entryIndex < entryCount; entryIndex++) {
                // Both entry strings are ASCII with an int32 byte-count prefix, unlike the UTF-16
                // category and product names.
                table.Entries.Add(new WebDataEntry {
                    sWebImageFile = ReadAsciiValue(reader),
                    sWebLinkUrl = ReadAsciiValue(reader)
                });
            }

            webDataTables[tableIndex] = table;
        }

        // Bytes left after the web section are treated as an error instead of being ignored. For
        // example, a 10-byte tail reports "Remaining bytes: 10".
        if (reader.BaseStream.Position != reader.BaseStream.Length) {
            throw new InvalidDataException(
                $"CashShop.bin was not fully consumed. Remaining bytes: {reader.BaseStream.Length - reader.BaseStream.Position}.");
        }

        return new CashShopPackageData {
            Tables = tables,
            WebDataTables = webDataTables
        };
    }

    /// <summary>
    /// Both XML trees are built fully in memory and saved only at the end. An exception while
    /// building therefore leaves no file written, although the two directories may already have
    /// been created. Numbers are formatted with invariant culture so ImportFromXml's invariant
    /// parsing reads them back. Strings are sanitized because the XmlWriter's default character
    /// checking throws on characters that XML cannot contain.
    /// </summary>
    public static void ExportToXml(string tablesXmlPath, string webDataXmlPath, CashShopPackageData package) {
        // Parent directories for both outputs are created up front. CreateDirectory does nothing
        // when a directory already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tablesXmlPath))!);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(webDataXmlPath))!);

        var tablesRoot = new XElement("CashShopTables");
        foreach (var table in package.Tables) {
            // Each level adds its scalar children first and its container last, using the element
            // names ImportFromXml looks up. Import finds children by name, so their order within
            // an element does not matter there.
            var tableElement = new XElement("CashShopTable", new XElement("TableType", table.TableType.ToString(CultureInfo.InvariantCulture)));
            // Container elements are always added, even when they have no children, because
            // ImportFromXml throws if a container is missing.
            var mainContainer = new XElement("MainCategories");

            foreach (var main in table.MainCategories) {
                var mainElement = new XElement("MainCategory",
                    new XElement("Key", main.Key.ToString(CultureInfo.InvariantCulture)),
                    new XElement("wsCategoryName", SanitizeXmlString(main.wsCategoryName)));
                var subContainer = new XElement("SubCategories");

                foreach (var sub in main.SubCategories) {
                    var subElement = new XElement("SubCategory",
                        new XElement("Key", sub.Key.ToString(CultureInfo.InvariantCulture)),
                        new XElement("wsCategoryName", SanitizeXmlString(sub.wsCategoryName)));
                    var groupContainer = new XElement("ProductGroups");

                    foreach (var group in sub.ProductGroups) {
                        var groupElement = new XElement("ProductGroup",
                            new XElement("dwItemGroupID", group.dwItemGroupID.ToString(CultureInfo.InvariantCulture)));
                        var productContainer = new XElement("Products");

                        foreach (var product in group.Products) {
                            // bActive is passed as a bool, which XElement writes as lowercase true
                            // or false. ReadBool parses that text back.
                            var productElement = new XElement("Product",
                                new XElement("wsName", SanitizeXmlString(product.wsName)),
                                new XElement("wsComment", SanitizeXmlString(product.wsComment)),
                                new XElement("bActive", product.bActive),
                                new XElement("dwProductID", product.dwProductID.ToString(CultureInfo.InvariantCulture)),
                                new XElement("szStartTime", SanitizeXmlString(product.szStartTime)),
                                new XElement("szEndTime", SanitizeXmlString(product.szEndTime)),
                                new XElement("nPurchaseCashType", product.nPurchaseCashType.ToString(CultureInfo.InvariantCulture)),
                                new XElement("nStandardSellingPrice", product.nStandardSellingPrice.ToString(CultureInfo.InvariantCulture)),
                                new XElement("nRealSellingPrice", product.nRealSellingPrice.ToString(CultureInfo.InvariantCulture)),
                                new XElement("nSalePersent", product.nSalePersent.ToString(CultureInfo.InvariantCulture)),
                                new XElement("nIconID", product.nIconID.ToString(CultureInfo.InvariantCulture)),
                                new XElement("nMaskType", product.nMaskType.ToString(CultureInfo.InvariantCulture)),
                                new XElement("nDispType", product.nDispType.ToString(CultureInfo.InvariantCulture)),
                                new XElement("nDispCount", product.nDispCount.ToString(CultureInfo.InvariantCulture)));
                            var packageContainer = new XElement("PackageItems");

                            foreach (var packageItem in product.packageItems) {
                                packageContainer.Add(new XElement("PackageItem",
                                    new XElement("s_nItemID", packageItem.s_nItemID.ToString(CultureInfo.InvariantCulture)),
                                    new XElement("s_nItemCnt", packageItem.s_nItemCnt.ToString(CultureInfo.InvariantCulture))));
                            }

                            productElement.Add(packageContainer);
                            productContainer.Add(productElement);
                        }

                        groupElement.Add(productContainer);
                        groupContainer.Add(groupElement);
                    }

                    subElement.Add(groupContainer);
                    subContainer.Add(subElement);
                }

                mainElement.Add(subContainer);
                mainContainer.Add(mainElement);
            }

            tableElement.Add(mainContainer);
            tablesRoot.Add(tableElement);
        }

        // Web tables go under a separate root in the second file, in the same order as
        // package.WebDataTables.
        var webRoot = new XElement("CashShopWebDataTables");
        foreach (var webTable in package.WebDataTables) {
            var tableElement = new XElement("WebDataTable",
                new XElement("TableType", webTable.TableType.ToString(CultureInfo.InvariantCulture)));
            var entries = new XElement("Entries");

            foreach (var entry in webTable.Entries) {
                entries.Add(new XElement("WebDataEntry",
                    new XElement("sWebImageFile", SanitizeXmlString(entry.sWebImageFile)),
                    new XElement("sWebLinkUrl", SanitizeXmlString(entry.sWebLinkUrl))));
            }

            tableElement.Add(entries);
            webRoot.Add(tableElement);
        }

        // The shop file is saved before the web file. If the second save fails, the first file is
        // already on disk.
        SaveXml(tablesXmlPath, tablesRoot);
        SaveXml(webDataXmlPath, webRoot);
    }

    /// <summary>
    /// Reverses ExportToXml: both files are loaded fully, then the shop tree and the web tree are
    /// rebuilt in document order. Only elements with the expected names are read and any others are
    /// ignored. The root elements' own names are not checked, so a root with no CashShopTable
    /// children yields an empty array. A missing container or field throws
    /// InvalidOperationException, and malformed numbers or booleans throw the parser's
    /// FormatException or OverflowException.
    /// </summary>
    public static CashShopPackageData ImportFromXml(string tablesXmlPath, string webDataXmlPath) {
        var tablesRoot = XElement.Load(tablesXmlPath);
        var webRoot = XElement.Load(webDataXmlPath);

        // Select is lazy, so ToArray is what actually runs the lambda for each table, and any
        // exception from inside it surfaces there.
        var tables = tablesRoot.Elements("CashShopTable")
            .Select(tableElement => {
                var table = new CashShopTableEntry {
                    TableType = ReadInt(tableElement, "TableType")
                };

                // A missing container throws, but an empty one is accepted and gives an empty
                // list.
                var mainContainer = tableElement.Element("MainCategories") ?? throw new InvalidOperationException("Missing MainCategories element.");
                foreach (var mainElement in mainContainer.Elements("MainCategory")) {
                    var main = new MainCategoryEntry {
                        Key = ReadInt(mainElement, "Key"),
                        wsCategoryName = ReadString(mainElement, "wsCategoryName")
                    };

                    var subContainer = mainElement.Element("SubCategories") ?? throw new InvalidOperationException("Missing SubCategories element.");
                    foreach (var subElement in subContainer.Elements("SubCategory")) {
                        var sub = new SubCategoryEntry {
                            Key = ReadInt(subElement, "Key"),
                            wsCategoryName = ReadString(subElement, "wsCategoryName")
                        };

                        var groupContainer = subElement.Element("ProductGroups") ?? throw new InvalidOperationException("Missing ProductGroups element.");
                        foreach (var groupElement in groupContainer.Elements("ProductGroup")) {
                            var group = new ProductGroupEntry {
                                dwItemGroupID = ReadUInt(groupElement, "dwItemGroupID")
                            };

                            var productContainer = groupElement.Element("Products") ?? throw new InvalidOperationException("Missing Products element.");
                            foreach (var productElement in productContainer.Elements("Product")) {
                                // Start and end times come back as plain strings whose length is
                                // not checked here. WriteFixedAsciiString later cuts anything past
                                // 63 bytes.
                                var product = new ProductEntry {
                                    wsName = ReadString(productElement, "wsName"),
                                    wsComment = ReadString(productElement, "wsComment"),
                                    bActive = ReadBool(productElement, "bActive"),
                                    dwProductID = ReadUInt(productElement, "dwProductID"),
                                    szStartTime = ReadString(productElement, "szStartTime"),
                                    szEndTime = ReadString(productElement, "szEndTime"),
                                    nPurchaseCashType = ReadInt(productElement, "nPurchaseCashType"),
                                    nStandardSellingPrice = ReadInt(productElement, "nStandardSellingPrice"),
                                    nRealSellingPrice = ReadInt(productElement, "nRealSellingPrice"),
                                    nSalePersent = ReadInt(productElement, "nSalePersent"),
                                    nIconID = ReadInt(productElement, "nIconID"),
                                    nMaskType = ReadInt(productElement, "nMaskType"),
                                    nDispType = ReadInt(productElement, "nDispType"),
                                    nDispCount = ReadInt(productElement, "nDispCount")
                                };

                                var packageContainer = productElement.Element("PackageItems") ?? throw new InvalidOperationException("Missing PackageItems element.");
                                foreach (var packageElement in packageContainer.Elements("PackageItem")) {
                                    product.packageItems.Add(new PackageItemEntry {
                                        s_nItemID = ReadUInt(packageElement, "s_nItemID"),
                                        s_nItemCnt = ReadInt(packageElement, "s_nItemCnt")
                                    });
                                }

                                group.Products.Add(product);
                            }

                            sub.ProductGroups.Add(group);
                        }

                        main.SubCategories.Add(sub);
                    }

                    table.MainCategories.Add(main);
                }

                return table;
            })
            .ToArray();

        // Built the same way as the shop tables: a lazy Select over the WebDataTable children, run
        // by ToArray.
        var webDataTables = webRoot.Elements("WebDataTable")
            .Select(tableElement => {
                var table = new WebDataTableEntry {
                    TableType = ReadInt(tableElement, "TableType")
                };

                var entriesElement = tableElement.Element("Entries") ?? throw new InvalidOperationException("Missing Entries element.");
                foreach (var entry in entriesElement.Elements("WebDataEntry")) {
                    table.Entries.Add(new WebDataEntry {
                        sWebImageFile = ReadString(entry, "sWebImageFile"),
                        sWebLinkUrl = ReadString(entry, "sWebLinkUrl")
                    });
                }

                return table;
            })
            .ToArray();

        return new CashShopPackageData {
            Tables = tables,
            WebDataTables = webDataTables
        };
    }

    /// <summary>
    /// Serializes the tree in exactly the order ReadFromBinary consumes it. Each count comes from
    /// the current list or array length, written just before its items, so counts always agree with
    /// the data that follows. FileMode.Create replaces any existing file. Nothing is written after
    /// the web section, because ReadFromBinary rejects trailing bytes.
    /// </summary>
    public static void WriteToBinary(string outputPath, CashShopPackageData package) {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath))!);

        using var writer = new BinaryWriter(File.Open(outputPath, FileMode.Create, FileAccess.Write, FileShare.None));
        // Write(int) emits a four-byte little-endian value, matching ReadInt32.
        writer.Write(package.Tables.Length);

        foreach (var table in package.Tables) {
            writer.Write(table.TableType);
            writer.Write(table.MainCategories.Count);

            foreach (var main in table.MainCategories) {
                writer.Write(main.Key);
                WriteUnicodeValue(writer, main.wsCategoryName);
                writer.Write(main.SubCategories.Count);

                foreach (var sub in main.SubCategories) {
                    writer.Write(sub.Key);
                    WriteUnicodeValue(writer, sub.wsCategoryName);
                    writer.Write(sub.ProductGroups.Count);

                    foreach (var group in sub.ProductGroups) {
                        writer.Write(group.dwItemGroupID);
                        writer.Write(group.Products.Count);

                        foreach (var product in group.Products) {
                            WriteUnicodeValue(writer, product.wsName);
                            WriteUnicodeValue(writer, product.wsComment);
                            // Write(bool) emits one byte, 1 for true and 0 for false, which
                            // ReadBoolean reads back.
                            writer.Write(product.bActive);
                            writer.Write(product.dwProductID);
                            // Each time field always takes exactly 64 bytes, whatever the string's
                            // length.
                            WriteFixedAsciiString(writer, product.szStartTime, FixedDateLength);
                            WriteFixedAsciiString(writer, product.szEndTime, FixedDateLength);
                            writer.Write(product.nPurchaseCashType);
                            writer.Write(product.nStandardSellingPrice);
                            writer.Write(product.nRealSellingPrice);
                            writer.Write(product.nSalePersent);
                            writer.Write(product.nIconID);
                            writer.Write(product.nMaskType);
                            writer.Write(product.nDispType);
                            writer.Write(product.nDispCount);
                            writer.Write(product.packageItems.Count);

                            foreach (var packageItem in product.packageItems) {
                                writer.Write(packageItem.s_nItemID);
                                writer.Write(packageItem.s_nItemCnt);
                            }
                        }
                    }
                }
            }
        }

        // The web section starts right after the last product's package items.
        writer.Write(package.WebDataTables.Length);
        foreach (var webTable in package.WebDataTables) {
            writer.Write(webTable.TableType);
            writer.Write(webTable.Entries.Count);

            foreach (var entry in webTable.Entries) {
                WriteAsciiValue(writer, entry.sWebImageFile);
                WriteAsciiValue(writer, entry.sWebLinkUrl);
            }
        }
    }

    /// <summary>
    /// The int32 prefix counts UTF-16 code units, not bytes, so a prefix of 5 reads 10 bytes.
    /// ReadBytes returns fewer bytes at end of stream instead of throwing, which is why the length
    /// is checked explicitly. The decoded text is then sanitized, so the result can be shorter than
    /// the prefix: a prefix of 3 covering A, U+0001 and B returns AB.
    /// </summary>
    private static string ReadUnicodeValue(BinaryReader reader) {
        var length = reader.ReadInt32();
        if (length < 0) {
            throw new InvalidDataException("Unicode string length cannot be negative.");
        }

        var bytes = reader.ReadBytes(length * sizeof(char));
        if (bytes.Length != length * sizeof(char)) {
            throw new EndOfStreamException("Unable to read CashShop Unicode string.");
        }

        return SanitizeXmlString(Encoding.Unicode.GetString(bytes));
    }

    /// <summary>
    /// Here the prefix is a byte count, and each byte becomes one character. Encoding.ASCII turns
    /// bytes above 0x7F into '?'.
    /// </summary>
    private static string ReadAsciiValue(BinaryReader reader) {
        var length = reader.ReadInt32();
        if (length < 0) {
            throw new InvalidDataException("ASCII string length cannot be negative.");
        }

        var bytes = reader.ReadBytes(length);
        if (bytes.Length != length) {
            throw new EndOfStreamException("Unable to read CashShop ASCII string.");
        }

        return SanitizeXmlString(Encoding.ASCII.GetString(bytes));
    }

    /// <summary>
    /// Always consumes exactly byteCount bytes, then keeps only the bytes before the first zero. If
    /// there is no zero byte, the whole field is used. For a 64-byte field holding ABC followed by
    /// a zero, the result is ABC and the remaining 60 bytes are discarded.
    /// </summary>
    private static string ReadFixedAsciiString(BinaryReader reader, int byteCount) {
        var bytes = reader.ReadBytes(byteCount);
        if (bytes.Length != byteCount) {
            throw new EndOfStreamException("Unable to read CashShop fixed ASCII string.");
        }

        var terminatorIndex = Array.IndexOf(bytes, (byte)0);
        var stringLength = terminatorIndex >= 0 ? terminatorIndex : bytes.Length;
        return SanitizeXmlString(Encoding.ASCII.GetString(bytes, 0, stringLength));
    }

    /// <summary>
    /// Writes the sanitized string's char count as the prefix, then the raw UTF-16LE bytes with no
    /// further prefix. BinaryWriter.Write(string) is not used because it would write its own
    /// 7-bit-encoded byte length. Sanitizing first leaves only paired surrogates, so the byte count
    /// is exactly twice the prefix.
    /// </summary>
    private static void WriteUnicodeValue(BinaryWriter writer, string value) {
        var sanitized = SanitizeXmlString(value);
        writer.Write(sanitized.Length);
        writer.Write(Encoding.Unicode.GetBytes(sanitized));
    }

    /// <summary>
    /// The prefix is taken from the encoded byte array rather than from the string, so it always
    /// matches the bytes written. Non-ASCII characters are encoded as '?'.
    /// </summary>
    private static void WriteAsciiValue(BinaryWriter writer, string value) {
        var sanitized = SanitizeXmlString(value);
        var bytes = Encoding.ASCII.GetBytes(sanitized);
        writer.Write(bytes.Length);
        writer.Write(bytes);
    }

    /// <summary>
    /// Truncates to byteCount - 1 bytes and then zero-pads to byteCount, so the field always ends
    /// with at least one zero byte. With 64, a 10-byte value becomes those 10 bytes plus 54 zeros,
    /// and a 70-byte value is cut to 63 bytes plus one zero. A 64-character value read from a field
    /// with no zero byte therefore comes back as 63 characters.
    /// </summary>
    private static void WriteFixedAsciiString(BinaryWriter writer, string value, int byteCount) {
        var sanitized = SanitizeXmlString(value);
        var bytes = Encoding.ASCII.GetBytes(sanitized);
        if (bytes.Length > byteCount - 1) {
            Array.Resize(ref bytes, byteCount - 1);
        }

        Array.Resize(ref bytes, byteCount);
        writer.Write(bytes);
    }

    /// <summary>
    /// Creates or overwrites the file at path, writing indented UTF-8 with no byte-order mark.
    /// Disposing the writer at the end of the method flushes it and closes the file.
    /// </summary>
    private static void SaveXml(string path, XElement root) {
        var settings = new System.Xml.XmlWriterSettings {
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };

        using var writer = System.Xml.XmlWriter.Create(path, settings);
        root.Save(writer);
    }

    /// <summary>
    /// XmlConvert.IsXmlChar checks single UTF-16 code units, so both halves of a valid surrogate
    /// pair are let through beside it and only unpaired ones are removed. A null value becomes an
    /// empty string.
    /// </summary>
    private static string SanitizeXmlString(string value) =>
        new string((value ?? string.Empty).Where((c, i) => System.Xml.XmlConvert.IsXmlChar(c) || char.IsSurrogatePair(value!, i) || (i > 0 && char.IsSurrogatePair(value!, i - 1))).ToArray());

    /// <summary>
    /// A missing element throws an exception that names it. An element that is present but empty
    /// returns an empty string.
    /// </summary>
    private static string ReadString(XElement parent, string name) {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return SanitizeXmlString(element.Value);
    }

    /// <summary>
    /// Parsing uses invariant culture to match ExportToXml. Surrounding whitespace and a leading
    /// sign are accepted, and values outside the int range throw OverflowException.
    /// </summary>
    private static int ReadInt(XElement parent, string name) {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return int.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Same as ReadInt but for uint32 fields, so text such as 4294967295 parses while -1 throws
    /// OverflowException.
    /// </summary>
    private static uint ReadUInt(XElement parent, string name) {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return uint.Parse(element.Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// bool.Parse accepts true or false in any letter case, with surrounding whitespace, so the
    /// exporter's lowercase text reads back. Text such as 1 or 0 throws FormatException.
    /// </summary>
    private static bool ReadBool(XElement parent, string name) {
        var element = parent.Element(name) ?? throw new InvalidOperationException($"Missing '{name}' element.");
        return bool.Parse(element.Value);
    }

    /// <summary>
    /// These data classes mirror the binary nesting one-to-one. Collection properties are get-only
    /// lists created empty, so readers add to them rather than replacing them.
    /// </summary>
    public sealed class PackageItemEntry {
        public uint s_nItemID { get; set; }
        public int s_nItemCnt { get; set; }
    }

    /// <summary>
    /// String properties default to empty, so an object built in code never hands null to the
    /// writers. SanitizeXmlString would also turn a null into an empty string.
    /// </summary>
    public sealed class ProductEntry {
        public string wsName { get; set; } = string.Empty;
        public string wsComment { get; set; } = string.Empty;
        public bool bActive { get; set; }
        public uint dwProductID { get; set; }
        public string szStartTime { get; set; } = string.Empty;
        public string szEndTime { get; set; } = string.Empty;
        public int nPurchaseCashType { get; set; }
        public int nStandardSellingPrice { get; set; }
        public int nRealSellingPrice { get; set; }
        public int nSalePersent { get; set; }
        public int nIconID { get; set; }
        public int nMaskType { get; set; }
        public int nDispType { get; set; }
        public int nDispCount { get; set; }
        public List<PackageItemEntry> packageItems { get; } = [];
    }

    public sealed class ProductGroupEntry {
        public uint dwItemGroupID { get; set; }
        public List<ProductEntry> Products { get; } = [];
    }

    public sealed class SubCategoryEntry {
        public int Key { get; set; }
        public string wsCategoryName { get; set; } = string.Empty;
        public List<ProductGroupEntry> ProductGroups { get; } = [];
    }

    public sealed class MainCategoryEntry {
        public int Key { get; set; }
        public string wsCategoryName { get; set; } = string.Empty;
        public List<SubCategoryEntry> SubCategories { get; } = [];
    }

    public sealed class CashShopTableEntry {
        public int TableType { get; set; }
        public List<MainCategoryEntry> MainCategories { get; } = [];
    }

    public sealed class WebDataEntry {
        public string sWebImageFile { get; set; } = string.Empty;
        public string sWebLinkUrl { get; set; } = string.Empty;
    }

    public sealed class WebDataTableEntry {
        public int TableType { get; set; }
        public List<WebDataEntry> Entries { get; } = [];
    }

    /// <summary>
    /// Both arrays are init-only and default to empty. A package built without them makes
    /// WriteToBinary write zero counts for both sections.
    /// </summary>
    public sealed class CashShopPackageData {
        public CashShopTableEntry[] Tables { get; init; } = [];
        public WebDataTableEntry[] WebDataTables { get; init; } = [];
    }
}
