/*
 * Checks an RSA signature over a release description made of a version, a SHA-256 hex digest, a
 * byte size and a setup file name. Each field must first pass a strict format check. The fields
 * are then joined into one fixed, newline-separated text, and its UTF-8 bytes are verified with
 * SHA-256 against the decoded signature. The short Verify overload supplies the embedded key, and
 * the long one does the checking. Both return false instead of throwing.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
namespace ObvaLin
{
    public static class ReleaseSignature
    {
        private const string PublicModulusBase64 = "s8L7OmEKHtk7K3Wr2aF8nWaONYraWlk+V8g5FpSXTOo1bcf/m91KqXYCZN/EFnAqh/dqBi6Kl36HTYXbKul4xnmcm1jPodMzGVgFX9NUrirr1deZEBb6driMMPpLsmU7Y82zya8uTP3JUSs2dDeZx6PN37USONl0njaltcvKFwbqm3Z6pQ2FJTzOM4LKMLJIlzJyIoju0BEtVspWICWoWjYiw2DSHr2h15oZWU3XKjD95S+pRfM69BIvDAt6gspu/gRE3jTYofE5IAjZfYkqogDx6D1z9gGBXMRyFSo6KaSSfTlP+aILjxWGieKmz6nR7/HCjoTqQebLLaUvo41MDaVS534E0+ZTIdQAroexktFZQ4l8+4UJtzPNT27Yc5/81xUnEF9FJFeXvfhiAYyzz7ilgdPTbDBqGgZiwKP0GOrig4I78leCk1H9roqxm91byRxm7vIZlzefwdLMk5nGRZI6zsz1n5hnxQMleUdtxdw52cPA2VS+qCHS6b891m2d";
        private const string PublicExponentBase64 = "AQAB";
        private static readonly Regex VersionRe = new Regex("^\\d+(\\.\\d+){1,3}$", RegexOptions.CultureInvariant);
        /// <summary>
        /// Only lower-case hex matches, so an upper-case digest is rejected rather than normalized.
        /// </summary>
        private static readonly Regex Sha256Re = new Regex("^[a-f0-9]{64}$", RegexOptions.CultureInvariant);
        private static readonly Regex SetupNameRe = new Regex("^[A-Za-z0-9][A-Za-z0-9._-]{0,127}\\.exe$", RegexOptions.CultureInvariant);

        public static bool IsValidVersion(string v)
        {
            return !String.IsNullOrEmpty(v) && VersionRe.IsMatch(v);
        }

        public static bool IsValidSetupName(string name)
        {
            // The pattern allows at most 128 characters before ".exe" and lets dots repeat, so
            // ".." is refused by the separate check.
            return !String.IsNullOrEmpty(name) && SetupNameRe.IsMatch(name) && name.IndexOf("..", StringComparison.Ordinal) < 0;
        }

        public static string CanonicalManifest(string version, string sha256Hex, long size, string setupFileName)
        {
            // The signer must produce this exact text byte for byte, with no trailing newline; a
            // size of 1024 always renders as "size=1024", whatever the culture.
            return "ASAR-WIN-RELEASE-V1\nversion=" + version + "\nsha256=" + sha256Hex + "\nsize=" + size.ToString(CultureInfo.InvariantCulture) + "\nsetup=" + setupFileName;
        }

        /// <summary>Verification with the embedded public key.</summary>
        public static bool Verify(string version, string sha256Hex, long size, string setupFileName, string sigBase64)
        {
            try
            {
                // A decode failure of the embedded key also ends in the catch and yields false.
                return Verify(version, sha256Hex, size, setupFileName, sigBase64, Convert.FromBase64String(PublicModulusBase64), Convert.FromBase64String(PublicExponentBase64));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Verification with a caller-supplied public key.</summary>
        public static bool Verify(string version, string sha256Hex, long size, string setupFileName, string sigBase64, byte[] modulus, byte[] exponent)
        {
            try
            {
                if (!IsValidVersion(version)) return false;
                if (String.IsNullOrEmpty(sha256Hex) || !Sha256Re.IsMatch(sha256Hex)) return false;
                if (size <= 0) return false;
                if (!IsValidSetupName(setupFileName)) return false;
                if (String.IsNullOrEmpty(sigBase64) || sigBase64.Length > 2048) return false;
                if (modulus == null || exponent == null) return false;

                byte[] sig = Convert.FromBase64String(sigBase64);
                // The signature must be exactly as long as the modulus in bytes.
                if (sig.Length != modulus.Length) return false;

                byte[] msg = Encoding.UTF8.GetBytes(CanonicalManifest(version, sha256Hex, size, setupFileName));
                RSAParameters p = new RSAParameters();
                p.Modulus = modulus;
                p.Exponent = exponent;
                using (RSACryptoServiceProvider r = new RSACryptoServiceProvider())
                {
                    // Stops the imported public key from being kept in a key container after
                    // disposal.
                    r.PersistKeyInCsp = false;
                    r.ImportParameters(p);
                    return r.VerifyData(msg, "SHA256", sig);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
