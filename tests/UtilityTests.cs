/*
 * Checks that containsBarberaMetadata, in both its stream and string forms, finds the namespace in
 * a packet from Document.toXMP. It also checks that it does not find it in a packet holding only
 * Dublin Core metadata.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace BaXter.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ContainsBarberaMetadataTellsWhetherAPacketCarriesTheNamespace()
        {
            // This class has no constructor that grants access, and new Document needs the
            // feature.
            Fixture.grantAccess();
            String barbera = new Document().toXMP();
            String plain = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
                + "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" dc:format=\"application/pdf\"/>"
                + "</rdf:RDF></x:xmpmeta>";
            Assert.True(Utility.containsBarberaMetadata(new MemoryStream(Encoding.UTF8.GetBytes(barbera))));
            Assert.True(Utility.containsBarberaMetadata(barbera));
            Assert.False(Utility.containsBarberaMetadata(plain));
            Assert.False(Utility.containsBarberaMetadata(new MemoryStream(Encoding.UTF8.GetBytes(plain))));
        }
    }
}
