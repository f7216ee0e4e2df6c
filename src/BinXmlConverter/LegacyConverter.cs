using System.Reflection;
using System.Runtime.ExceptionServices;

namespace BinXmlConverter;

/// <summary>
/// What BinToXml and BinToXml2 share: the form runs their handlers by name, and every handler is a
/// parameterless instance method declared on the converter itself. BIN -> XML handlers read
/// DATA/&lt;package&gt; and write under XML/; XML -> BIN handlers write BIN/&lt;package&gt;. All three roots
/// sit beside the executable, as the form expects.
/// </summary>
public abstract class LegacyConverter : IDisposable
{
    protected static string DataFile(string fileName) => Path.Combine(AppContext.BaseDirectory, "DATA", fileName);

    protected static string XmlFile(string relativePath) => Path.Combine(AppContext.BaseDirectory, "XML", relativePath);

    protected static string BinFile(string fileName) => Path.Combine(AppContext.BaseDirectory, "BIN", fileName);

    /// <summary>
    /// Runs the handler of that name. An exception from the handler is rethrown as itself, so the
    /// form's log and dialog show its own message.
    /// </summary>
    public void InvokeLegacyAction(string name)
    {
        var handler = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null)
            ?? throw new ArgumentException($"Unknown legacy action: {name}", nameof(name));

        try
        {
            handler.Invoke(this, null);
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }
    }

    /// <summary>
    /// Handlers open and close their files themselves, so nothing is held between calls.
    /// </summary>
    public void Dispose()
    {
    }
}
