using System;
using Wacom.Licensing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaXter.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Sets a dotted licence (Document.toXMP stamps its middle part) and grants BAXTER_ACCESS
        /// through the stand-in's test-only call.
        /// </summary>
        internal static void grantAccess()
        {
            Utility.setLicense("header.payload.signature");
            LicenseValidator.Instance.grantFeature("BAXTER_ACCESS");
        }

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
