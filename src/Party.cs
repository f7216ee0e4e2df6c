/*
 * Holds a single float field, distc, and nothing else.
 */
namespace BinXmlConverter.Classes
{
    public class Party
    {
        public float distc;

    }
}
