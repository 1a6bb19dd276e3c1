/*
 * Tests ReleaseSignature's version and setup-name checks, its canonical manifest text and its
 * signature verification, using an RSA key generated for the test run. Sign encodes the manifest
 * as UTF-8 and signs it with SHA-256 and PKCS#1 v1.5 padding. VerifyWithKey passes that key's
 * public modulus and exponent to Verify. The five-argument Verify uses the library's embedded key
 * instead.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;
namespace ObvaLin
{
    public class ReleaseSignatureTests
    {
        private const string Sha = "9f86d081884c7d659a2feaa0c55ad015a3bf4f1b2b0b822cd15d6c15b0f00a08";
        private const string Setup = "Setup-1.2.3.exe";

        // A key of the test's own, 3072 bits like the embedded one, so its signatures have the embedded modulus's length.
        private static readonly RSA Key = RSA.Create(3072);
        /// <summary>
        /// Exports only the public half, so Verify receives just the modulus and exponent.
        /// </summary>
        private static readonly RSAParameters Public = Key.ExportParameters(false);

        private static string Sign(string version, string sha256Hex, long size, string setupFileName)
        {
            byte[] msg = Encoding.UTF8.GetBytes(ReleaseSignature.CanonicalManifest(version, sha256Hex, size, setupFileName));
            return Convert.ToBase64String(Key.SignData(msg, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        private static bool VerifyWithKey(string version, string sha256Hex, long size, string setupFileName, string sig)
        {
            return ReleaseSignature.Verify(version, sha256Hex, size, setupFileName, sig, Public.Modulus, Public.Exponent);
        }

        [Fact]
        public void IsValidVersionAcceptsTwoToFourNumbers()
        {
            Assert.True(ReleaseSignature.IsValidVersion("1.2.3"));
            Assert.False(ReleaseSignature.IsValidVersion("1"));
            Assert.False(ReleaseSignature.IsValidVersion("1.2.3.4.5"));
            Assert.False(ReleaseSignature.IsValidVersion("1.2a"));
        }

        [Fact]
        public void IsValidSetupNameAcceptsPlainExeName()
        {
            Assert.True(ReleaseSignature.IsValidSetupName(Setup));
            Assert.False(ReleaseSignature.IsValidSetupName("Setup..exe"));
            Assert.False(ReleaseSignature.IsValidSetupName("Setup-1.2.3.msi"));
            Assert.False(ReleaseSignature.IsValidSetupName(".Setup.exe"));
        }

        [Fact]
        public void CanonicalManifestIsTheSignedText()
        {
            // Fields are joined by a bare newline, with none after the setup name.
            Assert.Equal("ASAR-WIN-RELEASE-V1\nversion=1.2.3\nsha256=" + Sha + "\nsize=1048576\nsetup=" + Setup,
                ReleaseSignature.CanonicalManifest("1.2.3", Sha, 1048576, Setup));
        }

        [Fact]
        public void VerifyWithCallersKeyAcceptsItsSignatureOnlyForTheSignedFields()
        {
            string sig = Sign("1.2.3", Sha, 1048576, Setup);
            Assert.True(VerifyWithKey("1.2.3", Sha, 1048576, Setup, sig));
            // Changing one signed field, here the version, must make the same signature fail.
            Assert.False(VerifyWithKey("1.2.4", Sha, 1048576, Setup, sig));
        }

        [Fact]
        public void VerifyWithEmbeddedKeyRejectsAnotherKeysSignature()
        {
            string sig = Sign("1.2.3", Sha, 1048576, Setup);
            // A signature that is valid for the test key still fails here, because this overload
            // does not use the caller's key.
            Assert.False(ReleaseSignature.Verify("1.2.3", Sha, 1048576, Setup, sig));
        }

        [Fact]
        public void VerifyErrorPathsReturnFalse()
        {
            string upper = Sha.ToUpperInvariant();
            // An upper-case hash and a zero size are both rejected, even though each signature was
            // made over exactly those values.
            Assert.False(VerifyWithKey("1.2.3", upper, 1048576, Setup, Sign("1.2.3", upper, 1048576, Setup)));
            Assert.False(VerifyWithKey("1.2.3", Sha, 0, Setup, Sign("1.2.3", Sha, 0, Setup)));

            string sig = Sign("1.2.3", Sha, 1048576, Setup);
            // Padding a good signature with 2048 trailing spaces must not be accepted.
            Assert.False(VerifyWithKey("1.2.3", Sha, 1048576, Setup, sig + new string(' ', 2048)));
            Assert.False(VerifyWithKey("1.2.3", Sha, 1048576, Setup, "not base64!"));
            // A signature that is valid base64 but one byte shorter than the modulus must return
            // false.
            Assert.False(VerifyWithKey("1.2.3", Sha, 1048576, Setup, Convert.ToBase64String(new byte[Public.Modulus.Length - 1])));
            // A null modulus must give false rather than throw.
            Assert.False(ReleaseSignature.Verify("1.2.3", Sha, 1048576, Setup, sig, null, Public.Exponent));
        }
    }
}
