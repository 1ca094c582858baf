/*
 * Checks that Page.finalise writes its packet into the page dictionary, and that it writes only
 * after the page has changed. It also checks that addField keeps one field per UUID and keeps its
 * lookups in step.
 */
using System;
using System.Collections.Generic;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace BaXter.Tests
{
    public class PageTests
    {
        public PageTests()
        {
            Fixture.grantAccess();
        }

        [Fact]
        public void FinaliseWritesThePacketIntoThePage()
        {
            String path = Fixture.copyForm();
            PdfDocument input = PdfReader.Open(path);
            // The page already holds a compressed packet, so finalise has to replace it.
            Fixture.compressedPacket(input, input.Pages[0], path);
            var page = new Page();
            page.pdfPage = "1";
            page.uuid = "page-1";
            page.uuid_type = BarcodeSymbology.Code128;
            page.fieldIDList = new List<String> { "Name", "Date" };
            page.finalise(path);

            var written = new Page(Fixture.packetIn(PdfReader.Open(path).Pages[0]));
            Assert.Equal("page-1", written.uuid);
            Assert.Equal(BarcodeSymbology.Code128, written.uuid_type);
            Assert.Equal(new List<String> { "Name", "Date" }, written.fieldIDList);
        }

        [Fact]
        public void FinaliseWritesOnlyWhenSomethingChanged()
        {
            String path = Fixture.copyForm();
            var source = new Page();
            source.pdfPage = "1";
            source.fieldIDList = new List<String> { "Name" };
            var page = new Page(source.toXMP());

            // Nothing has changed since the page was parsed, so nothing is written, and the copied
            // page still has no /Metadata.
            page.finalise(path);
            Assert.Null(Fixture.packetIn(PdfReader.Open(path).Pages[0]));

            // Erasing an element counts as a change, and the list then reads back empty.
            page.eraseElement(Resources.FIELD_ID_LIST);
            page.finalise(path);
            Assert.Empty(new Page(Fixture.packetIn(PdfReader.Open(path).Pages[0])).fieldIDList);

            var read = new Page(Fixture.packetIn(PdfReader.Open(path).Pages[0]));
            // Assigning penData also counts as a change.
            read.penData = new List<Stroke> { Fixture.stroke("7") };
            read.finalise(path);
            Assert.Equal("7", new Page(Fixture.packetIn(PdfReader.Open(path).Pages[0])).penData[0].points[0].x);
        }

        [Fact]
        public void AddFieldReplacesAFieldWithTheSameUuid()
        {
            var page = new Page();
            Field first = new Field(), replacement = new Field();
            first.UUID = replacement.UUID = "field-1";
            first.pdfID = "Name";
            replacement.pdfID = "Surname";
            page.addField(first);
            page.addField(replacement);

            Assert.Same(replacement, Assert.Single(page.fields));
            Assert.Same(replacement, page.getFieldByUUID("field-1"));
            Assert.Same(replacement, page.getFieldByPdfID("Surname"));
            // The old pdfID no longer finds anything, so the pdfID lookup keeps no stale entry.
            Assert.Null(page.getFieldByPdfID("Name"));
        }
    }
}
