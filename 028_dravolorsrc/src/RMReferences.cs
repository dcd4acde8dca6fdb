/*
 * Holds shared static references used across the mod: a logging helper that tags each message with
 * the mod's name, and two public static string arrays of identifiers that can be read without
 * creating an instance.
 */
using System.Diagnostics;

namespace dravolor.src;

public class RMReferences
{
    // The config folder's name and the version that the spell config file is stamped with.
    public static string modid = "dravolor";
    public static string mod_version = "4.0.0";

    //LOGGER HEADER
    public static void Logger(string stringIn)
    {
        // Debug.Print is compiled in only when the DEBUG symbol is defined, so in release builds
        // these calls are removed and nothing is logged.
        Debug.Print("[Valnetix Magic] : " + stringIn);
    }


    //LOGGER HEADER- END

    //ALPHA TESTER
    public static string[] ALPHATESTERS = new string[] { "1PsiiyBZFWZe+tebp+/k2f2+", "r3ABZyGA2iUB0NQRNamQPssn", "T+0YeRqKKrY351F8B/SymqjY", "Zmu9Skyn73JcoQkE3zIgu7XG", "r3ip4r7Rw4vWVHXkYMxusBtj", "dMVGc9yKw6pECVEuyHNiDu42", "n6vs2prB/xBnvrN10YVKkO+S", "TC1UdIiiRj8REMzXD73dP/vV", "Wb4cHKG5j8wt5cqtqO1ts4dY", "qiVNBhA1fksBvEKDJru1URms", "4LQTt5wmWWyRk9pxLqyKhM72" };
    /// <summary>
    /// Every entry of ALPHATESTERS also appears in this array, so a lookup here alone already
    /// covers all alpha testers.
    /// </summary>
    public static string[] SUPPORTERS = new string[] { "1PsiiyBZFWZe+tebp+/k2f2+", "r3ABZyGA2iUB0NQRNamQPssn", "T+0YeRqKKrY351F8B/SymqjY", "Zmu9Skyn73JcoQkE3zIgu7XG", "r3ip4r7Rw4vWVHXkYMxusBtj", "/m7+I2snO2GJVx1fo7eg5wr4r", "WX805LUnv30h53224UZHZXne", "KST4/C6tv2oViKyUSNQofA3V", "bu10C+u+6Q8smgORASFgpTWp", "dMVGc9yKw6pECVEuyHNiDu42", "n6vs2prB/xBnvrN10YVKkO+S", "TC1UdIiiRj8REMzXD73dP/vV", "dKaBlacLx6DKE1UB26xk/MKd", "86rY9Ybd4z+XdaroZyYHSmQP", "mJK31jUEW5ww06KlFT1ZccBB", "XQ54sIMLeiQKb6olVvDlvVsX", "Wb4cHKG5j8wt5cqtqO1ts4dY", "UeZXJIBLHmdVWuN9fyD60r1Z", "R+RkPNyLM7DiaehE1smRCBax", "uHXYwROJYgguHHsEwTT9jxxp", "PUYq1R/chdtDRSxa4gaiSh5q", "I8qs6HlkNoJl2L5Jxa7KdBvH", "1RHwPz3848cq8Mbnc0BHrs5e", "oD3nzLk+0/64in1DLZzHMafF", "HKJ9Urpo++MODMlcU/oziCbU", "h8xAnpU6om40Th4PB73sPfWb", "DBsjaDt0Mygr7vvuTztCCQ+8", "K46m3rWi+5a0P2N+dsAkWuNT", "QCbv97nFXFWIyC3qkKq2e0TD", "wQ6eo7wdFhbCWbxN5iUp0JST", "s/pY91BOogAAYr8H7QQNk1a+", "1DB2p9KilCMOImau4S6DWa5m", "qiVNBhA1fksBvEKDJru1URms", "4LQTt5wmWWyRk9pxLqyKhM72" };

}
