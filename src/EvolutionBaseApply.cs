/*
 * Field container with three ints and a string; NameSize is a separate field and isn't computed
 * from EvolutionName here.
 */
using System;

namespace BinXmlConverter.Classes
{
    public class EvolutionBaseApply
    {
        // Integers
        public int EvolutionType;

        // String
        public string EvolutionName;

        // Integers
        public int EvolutionApplyValue;

        // Integers
        public int NameSize;
    }
}
