using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharpCore.Pdf;
using Wacom.Licensing;

namespace BaXter.Tests
{
    internal static class Fixture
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

        /// <summary>
        /// A temporary copy of the one-page sample form, whose text-field widget is named "Name".
        /// </summary>
        internal static String copyForm()
        {
            String path = Path.GetTempFileName();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "form.pdf"), path, true);
            return path;
        }

        /// <summary>
        /// The text of the /Metadata stream of a catalog, page or annotation, or null when it has
        /// none.
        /// </summary>
        internal static String packetIn(PdfDictionary owner)
        {
            PdfDictionary metadata = owner.Elements.GetDictionary("/Metadata");
            return metadata == null ? null : Encoding.UTF8.GetString(metadata.Stream.UnfilteredValue);
        }

        /// <summary>
        /// Gives the owner a FlateDecode-compressed /Metadata stream, as other PDF writers do, and
        /// saves the document.
        /// </summary>
        internal static void compressedPacket(PdfDocument document, PdfDictionary owner, String path)
        {
            var metadata = new PdfDictionary(document);
            metadata.CreateStream(Encoding.UTF8.GetBytes("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"/>"));
            metadata.Stream.Zip();
            document.Internals.AddObject(metadata);
            owner.Elements["/Metadata"] = metadata;
            document.Save(path);
        }

        internal static Stroke stroke(String x)
        {
            return new Stroke(new List<Point> { new Point(x, "2", "0.5", "10", "#abc") });
        }

        /// <summary>
        /// Writes a document, a page 1 listing "Name" and that field with the given strokes into a
        /// copy of the sample form, and returns its path.
        /// </summary>
        internal static String authorForm(List<Stroke> strokes)
        {
            String path = copyForm();
            var document = new Document();
            document.clientAppName = "Ink App";
            var page = new Page();
            page.pdfPage = "1";
            page.uuid = "page-1";
            page.fieldIDList = new List<String> { "Name" };
            var field = new Field();
            field.pdfID = "Name";
            field.UUID = "field-1";
            field.data = "Ada";
            field.penDataAppend(strokes);
            document.finalise(path);
            page.finalise(path);
            field.finalise(path, 0);
            return path;
        }
    }
}
