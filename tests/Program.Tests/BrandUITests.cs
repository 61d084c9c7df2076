/*
 * Checks the static brand resources: Init picks the resource sets from the edition, OEM and brand,
 * GetString looks a name up in them, and BuildImageResourceString maps an image name to a
 * component path or null. Because the class is static, each test calls Init first and all tests
 * stay in one class.
 */
using System;
using System.Globalization;
using System.Resources;
using Elretra.Pcmover.Contracts;
using Xunit;
using Brand = PcmBrandUI.Resources;

namespace Program.Tests
{
    // PcmBrandUI.Resources is static: its tests stay in this one class, which xunit runs in sequence.
    public class BrandUITests
    {
        [Fact]
        public void GetStringPrefersTheEditionSetAndFallsBackToTheMainSet()
        {
            // Init with no arguments gives the Professional names.
            Brand.Init();
            Assert.Equal("PCmover Professional", Brand.GetString("ProgramName"));
            Brand.Init(PcmoverEdition.Home, "", "");
            Assert.Equal("PCmover Home", Brand.GetString("ProgramName"));
            // Not in the Home set, so the main set answers; a name found in neither set gives
            // null, not an exception.
            Assert.Equal("About PCmover", Brand.GetString("About"));
            Assert.Null(Brand.GetString("NoSuchName"));
        }

        [Fact]
        public void ExpressWithOemIntelReadsExpressIntelFirst()
        {
            Brand.Init(PcmoverEdition.Express, "Intel", "");
            Assert.Equal("PCmover Express for Intel", Brand.GetString("ProgramName"));
            Assert.Equal("Pro", Brand.GetString("UpgradeName"));
            Brand.Init(PcmoverEdition.Express, "", "");
            Assert.Equal("PCmover Express", Brand.GetString("ProgramName"));
        }

        [Fact]
        public void ProfessionalWithBrandAOSProUsesTheAosSetsOnly()
        {
            // The AOSPro brand reads only the AOS sets, so a name they lack is null even where
            // other editions would find it.
            Brand.Init(PcmoverEdition.Professional, "", "AOSPro");
            Assert.Equal("AOS Pro", Brand.GetString("ProgramName"));
            Assert.Equal("About AOS", Brand.GetString("About"));
            Assert.Null(Brand.GetString("FPP_Download"));
        }

        [Fact]
        public void AnEditionWithNoBranchThrows()
        {
            // An edition that Init has no branch for throws instead of falling back to a default.
            Assert.Throws<NotImplementedException>(() => Brand.Init(PcmoverEdition.SILENT, "", ""));
        }

        [Fact]
        public void BuildImageResourceStringNamesAnImageTheAssemblyHolds()
        {
            Brand.Init(PcmoverEdition.Home, "", "");
            Assert.Equal("/PcmBrandUI;component/Resources/splash.png", Brand.BuildImageResourceString("splash.png"));
            // An image the assembly does not hold for the current edition gives null; the
            // Professional lookup also finds splash_de without its extension.
            Assert.Null(Brand.BuildImageResourceString("splash_de.png"));
            Brand.Init(PcmoverEdition.Professional, "", "");
            Assert.Equal("/PcmBrandUI;component/Resources/splash_de.png", Brand.BuildImageResourceString("splash_de"));
            Assert.Null(Brand.BuildImageResourceString("logo.png"));

            // Confirms the image is really compiled into the assembly's WPF resources, where the
            // path is stored in lower case.
            var wpfResources = new ResourceManager("PcmBrandUI.g", typeof(Brand).Assembly);
            Assert.NotNull(wpfResources.GetStream("resources/splash_de.png", CultureInfo.InvariantCulture));
        }
    }
}
