/*
 * Checks the validation type, validation prefix and FIPS flag that PcmEditionInfo gives each
 * edition, and how an info built as an upgradeable X2P edition switches between PCMOVER and its
 * own edition through Upgrade.
 */
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Edition;
using Xunit;

namespace Program.Tests
{
    public class EditionTests
    {
        [Fact]
        public void EachEditionHasItsValidationAndOnlyPvpUsesFips()
        {
            // Values are not unique: BASE and BASE_PLUS share (68, "B"), and PVP shares type 4
            // with PCMOVER_NOLICENSE but has its own prefix.
            var expected = new Dictionary<PcmoverEdition, (int, string)>
            {
                [PcmoverEdition.PCMOVER] = (1, "P"), [PcmoverEdition.PCMOVER_NOLICENSE] = (4, "E"),
                [PcmoverEdition.PCMOVER_HOME] = (8, "H"), [PcmoverEdition.PCMOVER_HOME_PLUS] = (16, "X"),
                [PcmoverEdition.PCMOVER_HOME_UPGRADE] = (32, "i"), [PcmoverEdition.SILENT] = (2048, "o"),
                [PcmoverEdition.BASE] = (68, "B"), [PcmoverEdition.NBASE] = (128, "N"), [PcmoverEdition.BASE_PLUS] = (68, "B"),
                [PcmoverEdition.EBASE] = (512, "A"), [PcmoverEdition.TBASE] = (1024, "L"), [PcmoverEdition.MBASE] = (4096, "M"),
                [PcmoverEdition.RBASE] = (8192, "R"), [PcmoverEdition.FBASE] = (16384, "F"), [PcmoverEdition.SBASE] = (65536, "5"),
                [PcmoverEdition.VHP] = (131072, "S"), [PcmoverEdition.PVP] = (4, "G"), [PcmoverEdition.ASVP] = (16, "2"),
            };
            foreach (var pair in expected)
            {
                var info = new PcmEditionInfo(pair.Key);
                Assert.Equal(pair.Value, (info.ValidateType, info.ValidationPrefix));
                // True for PVP, false for every other edition in the table.
                Assert.Equal(pair.Key == PcmoverEdition.PVP, info.UseFips);
            }
            // Professional, which CurrentInfo is expected to report, is not one of the table's
            // keys.
            Assert.Equal(PcmoverEdition.Professional, PcmEditionInfo.CurrentInfo.Edition);
        }

        [Fact]
        public void OnlyAnX2PEditionUpgradesAndOnlyToProOrExpress()
        {
            var home = new PcmEditionInfo(PcmoverEdition.PCMOVER_HOME);
            Assert.False(home.Upgrade("Pro"));
            Assert.Equal(PcmoverEdition.PCMOVER_HOME, home.Edition);

            var x2p = new PcmEditionInfo(UpgradeableEdition.X2P, PcmoverEdition.ASVP, "sub");
            // Any name other than pro or express, empty included, returns false and leaves
            // edition, type and prefix as they were.
            Assert.False(x2p.Upgrade("Ultimate"));
            Assert.False(x2p.Upgrade(""));
            Assert.Equal((PcmoverEdition.ASVP, 16, "2"), (x2p.Edition, x2p.ValidateType, x2p.ValidationPrefix));
            // "pro" switches to PCMOVER's type and prefix and clears the sub-edition "sub";
            // "EXPRESS" then returns to ASVP, so names match in any case.
            Assert.True(x2p.Upgrade("pro"));
            Assert.Equal((PcmoverEdition.PCMOVER, 1, "P", ""), (x2p.Edition, x2p.ValidateType, x2p.ValidationPrefix, x2p.EditionId.SubEditionId));
            Assert.True(x2p.Upgrade("EXPRESS"));
            Assert.Equal((PcmoverEdition.ASVP, 16), (x2p.Edition, x2p.ValidateType));
        }
    }
}
