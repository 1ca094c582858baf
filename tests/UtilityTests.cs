using System;
using System.IO;
using System.Text;
using XmpCore;
using Xunit;

namespace BaXter.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ContainsBarberaMetadataTellsWhetherAPacketCarriesTheNamespace()
        {
            Fixture.grantAccess();
            String barbera = new Document().toXMP();
            String plain = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
                + "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" dc:format=\"application/pdf\"/>"
                + "</rdf:RDF></x:xmpmeta>";
            // The answer comes from the process-wide schema registry, so the namespace that earlier
            // tests registered is taken out first; reading the Barbera packet registers it again.
            XmpMetaFactory.SchemaRegistry.DeleteNamespace(Resources.WGSS_NAMESPACE_URI);

            Assert.False(Utility.containsBarberaMetadata(plain));
            Assert.True(Utility.containsBarberaMetadata(new MemoryStream(Encoding.UTF8.GetBytes(barbera))));
        }
    }
}
