/*
 * Checks that, without the BAXTER_ACCESS feature, each of the four main constructors throws one
 * fixed message. Parallel runs are off because every test class resets one shared licence state.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaXter.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void ConstructorsThrowWithoutTheFeature()
        {
            Utility.setLicense("header.payload.signature");
            foreach (Action construct in new Action[] { () => new Document(), () => new Page(), () => new Field(), () => new Reader() })
            {
                Assert.Equal("The provided License does not have rights to use BaXter.", Assert.Throws<Exception>(construct).Message);
            }
        }
    }
}
