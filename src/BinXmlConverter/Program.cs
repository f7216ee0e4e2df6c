/*
 * Runs the converter form's message loop on a single-threaded apartment thread.
 */
namespace BinXmlConverter;

internal static class Program
{
    [STAThread]
    private static void Main() => Application.Run(new ConverterSuiteForm());
}
