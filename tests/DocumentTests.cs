/*
 * Checks that Document.finalise writes its packet into the PDF catalog and that the values read
 * back match. It also checks that addPage keeps only one page per uuid.
 */
using System;
using System.Collections.Generic;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace BaXter.Tests
{
    public class DocumentTests
    {
        public DocumentTests()
        {
            Fixture.grantAccess();
        }

        [Fact]
        public void FinaliseWritesThePacketIntoTheCatalog()
        {
            String path = Fixture.copyForm();
            PdfDocument input = PdfReader.Open(path);
            // The catalog already holds a compressed /Metadata stream, so finalise has to replace
            // it; packetIn reads the stream decoded.
            Fixture.compressedPacket(input, (PdfDictionary)input.Internals.Catalog, path);
            var document = new Document();
            document.authoringToolName = "Designer";
            document.clientDeviceName = "Pad";
            document.smartPadID = "SP-1";
            document.completionTime = "2026-12-13T10:00:00Z";
            document.pageCompletionOrder = new List<int> { 2, 1 };
            document.pageIDList = new List<Tuple<String, String>> { Tuple.Create("1", "page-1"), Tuple.Create("2", "page-2") };
            // Erasing the element after setting it leaves no smartPadID element in the written
            // packet.
            document.eraseElement(Resources.SMARTPAD);
            document.finalise(path);

            var written = new Document(Fixture.packetIn((PdfDictionary)PdfReader.Open(path).Internals.Catalog));
            Assert.Equal("Designer", written.authoringToolName);
            Assert.Equal("Pad", written.clientDeviceName);
            Assert.False(written.exists(Resources.SMARTPAD));
            Assert.Equal("2026-12-13T10:00:00Z", written.completionTime);
            // The order is kept as given, not sorted.
            Assert.Equal(new List<int> { 2, 1 }, written.pageCompletionOrder);
            Assert.Equal("page-2", written.pageIDList[1].Item2);
            // finalise stamps version 2 and the middle part of the dotted licence, payload, though
            // the test sets neither.
            Assert.Equal("2", written.inkDocVersion);
            Assert.Equal("payload", written.inkDocLicence);
        }

        [Fact]
        public void AddPageReplacesAPageWithTheSameUuid()
        {
            var document = new Document();
            Page first = new Page(), other = new Page(), replacement = new Page();
            first.uuid = replacement.uuid = "a";
            other.uuid = "b";
            document.addPage(first);
            document.addPage(other);
            document.addPage(replacement);

            // The replacement is added after the other page instead of taking the old page's
            // place.
            Assert.Equal(new[] { other, replacement }, document.pages);
        }
    }
}
