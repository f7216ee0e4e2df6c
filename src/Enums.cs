/*
 * Declares three enumerations: two model ID sets that count up from fixed starting values, and a
 * zero-based quest type list that ends at QT_TIME = 9.
 */
namespace BinXmlConverter.Classes;

public enum BaseInfoCharacterModel
{
    /// <summary>
    /// Each later member adds one, so Tohma is 80002 and End is 80018.
    /// </summary>
    Masaru = 80001,
    Tohma,
    Yoshino,
    Ikuto,
    Tai,
    Mimi,
    Yamato,
    Takeru,
    Hikari,
    Sora,
    Takato,
    Rika,
    Henry,
    Izzy,
    Joe,
    Jeri,
    Ryo,
    End
}

public enum BaseInfoDigimonModel
{
    Agumon = 31001,
    Lalamon,
    Goamon,
    Falcomon,
    End
}

public enum eQUEST_TYPE
{
    QT_SUB,
    QT_MAIN,
    QT_DAILY,
    QT_REPEAT,
    QT_EVENTREPEAT,
    QT_ACHIEVE,
    QT_JOINTPROGRESS,
    QT_TUTORIAL,
    QT_XANTI_JOINTPROGRESS,
    QT_TIME
}
