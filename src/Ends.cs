using System;
using UnityEngine;

/// <summary>
/// The game's endings, and which of them the player has reached, kept in PlayerPrefs.
/// </summary>
public class Ends
{
    public enum EndType
    {
        SLIME_TUYOI,
        SLIME_POISON,
        NISE_SEIKEN,
        WAKARERO,
        ROLICON,
        SWORD_TATE,
        HELM_KEN,
        DARK_ELF,
        HOUTI,
        HENTAI,
        OSAWARI,
        RAMIA_NIKKI,
        MAOU,
        MAID_KOWAI,
        KITANAI_KEN,
        YOKUBUKAI,
        CHOTTO_YOKUBUKAI,
        OMITOOSHI,
        NANPA,
        JAMA,
        OROCHI_SIHAI,
        METUBOU,
        kUKKORO,
        MONBAN_KONOMI,
        MONBAN_KEKKON,
        WAIBAN,
        USO,
        HIKIKOMORI,
        NORMAL,
        TRUE
    }

    static string Key(EndType type)
    {
        return "End_" + type;
    }

    public bool IsReached(EndType type)
    {
        return PlayerPrefs.GetInt(Key(type), 0) == 1;
    }

    /// <summary>
    /// Records the end as reached; App.SaveEnd saves it.
    /// </summary>
    public void SetReached(EndType type)
    {
        PlayerPrefs.SetInt(Key(type), 1);
    }

    /// <summary>
    /// The new opening opens once every end but TRUE has been reached.
    /// </summary>
    public bool AllowNewOp()
    {
        foreach (EndType type in Enum.GetValues(typeof(EndType)))
        {
            if (type != EndType.TRUE && !IsReached(type)) return false;
        }
        return true;
    }
}
