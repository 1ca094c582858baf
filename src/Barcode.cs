using System;
using System.IO;
using System.Drawing;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using BaXter.Exceptions;

namespace BaXter
{
    /// <summary>
    /// Stamps a barcode and its caption onto one page of an existing PDF at fixed page coordinates,
    /// then saves the file in place.
    /// </summary>
    internal static class Barcode
    {
        //Barcode dimensions
        private const double c_barcodeOffsetX = 78.75;
        private const double c_barcodeOffsetY = 37.75;
        private const double c_barcodeMaxWidth = 90;
        private const double c_barcodeHeight = 34;

        /*
         * This private function calculates the checksum for EAN and ITF Barcodes  
         */
        private static int EAN_ITFChecksum(String barcode)
        {
            int sum = 0;
            int digit = 0;
            for (int i = 1; i <= barcode.Length; i++)
            {
                digit = Convert.ToInt32(barcode.Substring(barcode.Length - i, 1));
                if (i % 2 != 0)
                {
                    sum = sum + (digit * 3);
                }
                else
                {
                    sum = sum + digit;
                }
            }
            // The outer % 10 maps a sum already divisible by 10 to 0 rather than 10, so the result
            // is always a single digit.
            return (10 - (sum % 10)) % 10;
        }

        /// <summary>
        /// Returns the string actually encoded or printed, which for ITF and EAN includes an
        /// appended check digit; pageNumber is 1-based.
        /// </summary>
        internal static String AddBarcode(String barcode, BarcodeSymbology barcodeSymbology, String outputDocumentPath, int pageNumber)
        {
            if (barcodeSymbology == BarcodeSymbology.ITF)
            {
                // 19 characters, padded to 20 when even, plus one check digit gives at most 21
                // before the check-digit rule below keeps the length even.
                if (barcode.Length > 19)
                {
                    throw new BarcodeException("ITF Barcodes support a maximum of 19 characters");
                }

                //Pad the barcode with a leading 0 if it is of even length so it stays of even length once the checksum is added
                if (barcode.Length % 2 == 0)
                {
                    // ITF encodes digits in pairs, so the string with its check digit must have an
                    // even length: 18 digits become 19, then 20 with the check digit.
                    barcode = "0" + barcode;
                }
                barcode = barcode + EAN_ITFChecksum(barcode);
            }

            //If this is Code128 we need to limit it to 12 digits
            if (barcodeSymbology == BarcodeSymbology.Code128 && barcode.Length > 12)
            {
                throw new BarcodeException("Code128 Barcodes support a maximum of 12 characters");
            }
            // EAN is given 12 digits here; the check digit is computed later only for the caption,
            // so the rendered symbol relies on the writer to add its own.
            if (barcodeSymbology == BarcodeSymbology.EAN && barcode.Length != 12)
            {
                throw new BarcodeException("EAN Barcodes require exactly 12 characters");
            }

            //Load the document
            var document = PdfReader.Open(outputDocumentPath);

            //Set up the Barcode Writer with the settings we require
            var barcodeWriter = new BarcodeWriter();
            barcodeWriter.Format = (BarcodeFormat)barcodeSymbology;
            // PureBarcode suppresses the writer's own human-readable text, since the caption is
            // drawn separately below the image.
            barcodeWriter.Options.PureBarcode = true;
            // The bitmap size only fixes the resolution; the image is scaled into the fixed box on
            // the page when drawn.
            barcodeWriter.Options.Width = 500;
            barcodeWriter.Options.Height = 300;
            barcodeWriter.Options.Margin = 0;

            //Call the ZXing library to draw the Barcode on a Bitmap
            var barcodeBitmap = barcodeWriter.Write(barcode);

            //Save the bitmap to a memory stream
            var memoryStream = new System.IO.MemoryStream();
            barcodeBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
            barcodeBitmap.Dispose();

            //Load the bitmap into an XImage as is required by DrawImage
            var barcodeImageX = XImage.FromStream(() => new System.IO.MemoryStream(memoryStream.ToArray()));

            //Add the Barcode image and the caption to the document
            var gfx = XGraphics.FromPdfPage(document.Pages[pageNumber - 1]);
            gfx.DrawImage(barcodeImageX, c_barcodeOffsetX, c_barcodeOffsetY, c_barcodeMaxWidth, c_barcodeHeight);

            //If the Barcode contains a checksum, calculate & add it to get the full string for the caption
            if (barcodeSymbology == BarcodeSymbology.EAN)
            {
                // Done after drawing so the check digit appears only in the caption text.
                barcode = barcode + EAN_ITFChecksum(barcode);
            }

            //Add a caption under the barcode with the full string that was used to create it
            XRect rect = new XRect(c_barcodeOffsetX, 62.75, c_barcodeMaxWidth, 10);
            gfx.DrawRectangle(XBrushes.White, rect);
            gfx.DrawString(barcode, new XFont("Arial", 8), XBrushes.Black, new XPoint(c_barcodeOffsetX + c_barcodeMaxWidth / 2, c_barcodeOffsetY + c_barcodeHeight), XStringFormats.BottomCenter);

            //Save
            document.Save(document.FullPath);
            barcodeImageX.Dispose();
            memoryStream.Dispose();
            document.Dispose();

            return barcode;
        }

    }
}
