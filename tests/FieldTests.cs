/*
 * Checks that Field.finalise writes the field packet into the widget annotation named by pdfID on
 * the page at the given index. It also checks that finalise fails when no widget has that name.
 */
using System;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace BaXter.Tests
{
    public class FieldTests
    {
        public FieldTests()
        {
            Fixture.grantAccess();
        }

        [Fact]
        public void FinaliseWritesThePacketIntoTheWidgetNamedByPdfID()
        {
            String path = Fixture.copyForm();
            PdfDocument input = PdfReader.Open(path);
            // The widget already holds a compressed packet, so finalise has to replace it.
            Fixture.compressedPacket(input, input.Pages[0].Annotations[0], path);
            var field = new Field();
            field.pdfID = "Name";
            field.UUID = "field-1";
            field.name = "Full name";
            field.required = true;
            field.locationW = "280";
            field.finalise(path, 0);

            var written = new Field(Fixture.packetIn(PdfReader.Open(path).Pages[0].Annotations[0]));
            Assert.Equal("field-1", written.UUID);
            Assert.Equal("Full name", written.name);
            Assert.True(written.required);
            // encrypted was never set, and it reads back as false.
            Assert.False(written.encrypted);
            Assert.Equal("280", written.locationW);
        }

        [Fact]
        public void FinaliseThrowsWhenThePageHasNoSuchWidget()
        {
            var field = new Field();
            field.pdfID = "Missing";

            // Assert.Throws requires exactly Exception, not a subclass; only the start of the
            // message is fixed.
            Exception error = Assert.Throws<Exception>(() => field.finalise(Fixture.copyForm(), 0));
            Assert.StartsWith("Field could not be found in the PDF", error.Message);
        }
    }
}
