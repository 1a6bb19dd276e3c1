/*
 * Parses a command word and its arguments, hands them to BridgeModePolicy.Decide or to
 * ReleaseSignature's CanonicalManifest or Verify, and prints the answer with exit code 0. Any
 * other argument count or form, or a size or base64 argument that fails to parse, ends with the
 * usage text on standard error and exit code 1.
 */
using System;
using System.Globalization;
namespace ObvaLin
{
    /// <summary>Calls the library as its caller would and prints its answer.</summary>
    public static class Program
    {
        private const string Usage = "usage: mode <saved> <true|false> | manifest <version> <sha256> <size> <setup> | verify <version> <sha256> <size> <setup> <signature> [<modulus> <exponent>]";

        public static int Main(string[] args)
        {
            try
            {
                string command = args.Length > 0 ? args[0] : "";
                // Only the literal lower-case words true and false are accepted, so "True" falls
                // through to the usage text.
                if (command == "mode" && args.Length == 3 && (args[2] == "true" || args[2] == "false"))
                {
                    Console.WriteLine(BridgeModePolicy.Decide(args[1], args[2] == "true"));
                    return 0;
                }
                if (command == "manifest" && args.Length == 5)
                {
                    // No newline after it, so that the output is exactly the bytes a signer signs.
                    Console.Write(ReleaseSignature.CanonicalManifest(args[1], args[2], ParseSize(args[3]), args[4]));
                    return 0;
                }
                if (command == "verify" && args.Length == 6)
                {
                    Console.WriteLine(ReleaseSignature.Verify(args[1], args[2], ParseSize(args[3]), args[4], args[5]));
                    return 0;
                }
                // The eight-argument form checks the signature against a base64 modulus and
                // exponent given by the caller, not the key used by the six-argument form.
                if (command == "verify" && args.Length == 8)
                {
                    Console.WriteLine(ReleaseSignature.Verify(args[1], args[2], ParseSize(args[3]), args[4], args[5], Convert.FromBase64String(args[6]), Convert.FromBase64String(args[7])));
                    return 0;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            Console.Error.WriteLine(Usage);
            return 1;
        }

        private static long ParseSize(string s)
        {
            // NumberStyles.Integer allows surrounding white space and a leading sign, so negative
            // sizes pass here; non-numbers throw FormatException and values outside long throw
            // OverflowException, and Main catches both.
            return Int64.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
