using System;

namespace DataAccess
{
    /// <summary>
    /// A biallelic genotype call as APT writes it in calls files: -1 no call, 0 AA, 1 AB, 2 BB.
    /// </summary>
    public enum AptCall
    {
        NoCall = -1,
        AA = 0,
        AB = 1,
        BB = 2
    }

    public static class AptCallConverter
    {
        /// <summary>
        /// The text of a numeric call code: AA, AB, BB or NoCall; a code that is no AptCall is
        /// written as its number.
        /// </summary>
        public static string Convert(int code)
        {
            return Enum.IsDefined(typeof(AptCall), code) ? ((AptCall)code).ToString() : code.ToString(Utils.EnglishCulture);
        }

        /// <summary>
        /// Parses a call given as its APT code ("-1", "0", "1", "2") or its name ("AA", "AB",
        /// "BB", "NoCall", ignoring case). Anything else gives false.
        /// </summary>
        public static bool TryParse(string text, out AptCall call)
        {
            call = AptCall.NoCall;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            int code;
            if (int.TryParse(text, System.Globalization.NumberStyles.Integer, Utils.EnglishCulture, out code))
            {
                if (!Enum.IsDefined(typeof(AptCall), code))
                    return false;
                call = (AptCall)code;
                return true;
            }
            foreach (AptCall item in Enum.GetValues(typeof(AptCall)))
            {
                if (text.Equals(item.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    call = item;
                    return true;
                }
            }
            return false;
        }
    }
}
