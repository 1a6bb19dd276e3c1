/*
 * Checks that BridgeModePolicy.Normalize keeps only known mode names, trimmed and lower-cased, and
 * that Decide keeps a valid saved mode but otherwise returns full when the flag is true and ask
 * when it is false.
 */
using Xunit;
namespace ObvaLin
{
    public class BridgeModePolicyTests
    {
        [Fact]
        public void NormalizeTrimsAndLowerCasesKnownModesElseNull()
        {
            Assert.Equal("full", BridgeModePolicy.Normalize(" Full "));
            Assert.Null(BridgeModePolicy.Normalize(null));
            Assert.Null(BridgeModePolicy.Normalize(""));
            Assert.Null(BridgeModePolicy.Normalize("all"));
        }

        [Fact]
        public void DecideKeepsValidSavedModeElseFollowsPairing()
        {
            Assert.Equal("files", BridgeModePolicy.Decide("files", true));
            Assert.Equal("full", BridgeModePolicy.Decide(null, true));
            Assert.Equal("ask", BridgeModePolicy.Decide(null, false));
        }
    }
}
