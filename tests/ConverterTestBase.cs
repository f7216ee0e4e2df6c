using BinXmlConverter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BinXmlConverter.Tests;

/// <summary>
/// The handlers read and write DATA, XML and BIN beside the executable, so each test starts with
/// the three roots empty under the test assembly's folder and runs one at a time.
/// </summary>
public abstract class ConverterTestBase
{
    protected ConverterTestBase()
    {
        foreach (var root in new[] { "DATA", "XML", "BIN" })
        {
            var path = Path.Combine(AppContext.BaseDirectory, root);
            if (Directory.Exists(path))
                Directory.Delete(path, recursive: true);
            Directory.CreateDirectory(path);
        }
    }

    protected static string DataFile(string fileName) => Path.Combine(AppContext.BaseDirectory, "DATA", fileName);

    protected static string XmlFile(string relativePath) => Path.Combine(AppContext.BaseDirectory, "XML", relativePath);

    protected static string BinFile(string fileName) => Path.Combine(AppContext.BaseDirectory, "BIN", fileName);

    /// <summary>Runs an action with the current directory set to a folder, so that relative paths land there.</summary>
    protected static void InDirectory(string directory, Action action)
    {
        var previous = Environment.CurrentDirectory;
        Environment.CurrentDirectory = directory;
        try
        {
            action();
        }
        finally
        {
            Environment.CurrentDirectory = previous;
        }
    }

    /// <summary>Runs a handler on a BinToXml built as the form builds it.</summary>
    protected static void RunBasic(string handlerName)
    {
        using var converter = new BinToXml(loadBinFileOnStartup: false);
        converter.InvokeLegacyAction(handlerName);
    }

    /// <summary>Runs a handler on a BinToXml2 built as the form builds it.</summary>
    protected static void RunAdvanced(string handlerName)
    {
        using var converter = new BinToXml2();
        converter.InvokeLegacyAction(handlerName);
    }
}
