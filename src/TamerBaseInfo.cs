namespace BinXmlConverter.Classes
{
    /// <summary>
    /// Tamer counterpart of DigiBaseInfo: the same fields in the same order, with the model taken
    /// from BaseInfoCharacterModel and without the two unknown ushorts of the digimon row.
    /// </summary>
    public class TamerBaseInfo
    {
        public BaseInfoCharacterModel? characterModel;
        public int Id;
        public ushort Level;
        public long Exp;
        public int Hp;
        public int Ds;
        public int At;
        public ushort De;
        public ushort Ev;
        public ushort Ct;
        public ushort Ht;
        public ushort Ms;
    }
}
