/*
 * Builds the default edition module on a fresh Unity container and expects deferred initialisation
 * to succeed, the module to act as its own Data, and its edition to be PCMOVER.
 */
using EditionModule.Default;
using Elretra.Pcmover.Contracts;
using Microsoft.Practices.Unity;
using Xunit;

namespace Program.Tests
{
    public class EditionModuleDefaultTests
    {
        [Fact]
        public void HostMakesTheModuleAndReadsItsEditionData()
        {
            var container = new UnityContainer();
            var module = new DefaultEditionModule(container);
            Assert.True(module.DeferredInitialize(container));
            Assert.Same(module, module.Data);
            Assert.Equal(PcmoverEdition.PCMOVER, module.Data.EditionId.Edition);
        }
    }
}
