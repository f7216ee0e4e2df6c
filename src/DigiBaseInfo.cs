/*
 * Plain data holder pairing an optional BaseInfoDigimonModel reference with numeric fields of
 * mixed widths; it has no methods, so callers fill and read every field directly.
 */
namespace BinXmlConverter.Classes
{
    public class DigiBaseInfo
    {
        public BaseInfoDigimonModel? digimonModel;
        public int Id;
        public ushort Level;
        /// <summary>
        /// Exp is the only 64-bit field here; the others are int or ushort.
        /// </summary>
        public long Exp;
        public int Hp;
        public int Ds;
        public int At;
        public ushort De;
        public ushort Ev;
        public ushort Ct;
        public ushort Ht;
        public ushort Ms;
        public ushort Unknow1;
        public ushort Unknow2;
    }
}
