/*
 * Checks that addBarcode stamps a barcode onto page 1 of a copied form and rewrites the page uuid
 * into its encoded form. It also checks that addBarcode rejects uuids the chosen symbology can't
 * carry. The constructor grants the licence feature before each test.
 */
using System;
using PdfSharpCore.Pdf.IO;
using BaXter.Exceptions;
using Xunit;

namespace BaXter.Tests
{
    public class BarcodeTests
    {
        public BarcodeTests()
        {
            Fixture.grantAccess();
        }

        private static Page page(String uuid, BarcodeSymbology uuid_type)
        {
            var page = new Page();
            page.pdfPage = "1";
            page.uuid = uuid;
            page.uuid_type = uuid_type;
            return page;
        }

        /// <summary>
        /// ITF and EAN append a check digit. For 1234 the check digit 8 would make five digits, so
        /// a leading 0 pads it to the even count ITF needs, giving 012348. For 12345 the check
        /// digit 7 already makes six digits, so no padding is added.
        /// </summary>
        [Theory]
        [InlineData(BarcodeSymbology.ITF, "1234", "012348")]
        [InlineData(BarcodeSymbology.ITF, "12345", "123457")]
        [InlineData(BarcodeSymbology.EAN, "123456789012", "1234567890128")]
        [InlineData(BarcodeSymbology.Code128, "ABC123", "ABC123")]
        public void AddBarcodeStampsThePageAndStoresTheEncodedUuid(BarcodeSymbology uuid_type, String uuid, String encoded)
        {
            String path = Fixture.copyForm();
            Page stamped = page(uuid, uuid_type);
            stamped.addBarcode(path);

            Assert.Equal(encoded, stamped.uuid);
            // The stamp shows up as an /XObject resource on the saved page.
            Assert.NotNull(PdfReader.Open(path).Pages[0].Resources.Elements.GetDictionary("/XObject"));
        }

        [Fact]
        public void AddBarcodeRejectsUuidsItCannotEncode()
        {
            String path = Fixture.copyForm();
            // A blank uuid, or no symbology at all, raises an InvalidUUIDException; a digit string
            // of the wrong length for its symbology raises a BarcodeException.
            Assert.Throws<InvalidUUIDException>(() => page(" ", BarcodeSymbology.ITF).addBarcode(path));
            Assert.Throws<InvalidUUIDException>(() => page("1234", BarcodeSymbology.None).addBarcode(path));
            Assert.Throws<BarcodeException>(() => page(new String('1', 20), BarcodeSymbology.ITF).addBarcode(path));
            Assert.Throws<BarcodeException>(() => page(new String('1', 13), BarcodeSymbology.Code128).addBarcode(path));
            Assert.Throws<BarcodeException>(() => page(new String('1', 11), BarcodeSymbology.EAN).addBarcode(path));
        }
    }
}
