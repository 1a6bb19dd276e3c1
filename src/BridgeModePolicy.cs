using System;
namespace ObvaLin
{
    /// <summary>Bridge mode (ask|files|full): default ask for NEW pairings; existing installs keep full on upgrade.</summary>
    public static class BridgeModePolicy
    {
        /// <summary>Normalize to lower-case ask|files|full, else null.</summary>
        public static string Normalize(string value)
        {
            if (value == null) return null;
            // " Full " normalises to "full", and any other value, including an empty one, gives
            // null.
            string s = value.Trim().ToLowerInvariant();
            return (s == "ask" || s == "files" || s == "full") ? s : null;
        }

        /// <summary>Effective mode when the user has no explicit choice yet: NEW install → "ask"; upgrade (already paired) → "full".</summary>
        public static string Decide(string saved, bool alreadyPaired)
        {
            string n = Normalize(saved);
            // A valid saved choice always wins over the pairing default.
            if (n != null) return n;
            // A null or unrecognised saved value falls back on the pairing state.
            return alreadyPaired ? "full" : "ask";
        }
    }
}
