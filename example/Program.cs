/*
 * Builds one document, page and field in memory, gives the field a two-point stroke and writes all
 * three into the PDF named on the command line, then reads that file back and prints each page
 * with its field and stroke counts. The barcode is stamped before any packet is written, so the
 * page packet stores the uuid in its stamped form. Exit code 2 means wrong arguments, 1 means an
 * error whose message is printed, and 0 means success.
 */
using System;
using System.Collections.Generic;

namespace BaXter.Example
{
    /// <summary>
    /// Writes a document, page and field packet with one pen stroke into a PDF form, stamps the
    /// page barcode, then reads the file back. Arguments: LICENCE PDF FIELD, where FIELD is the
    /// name of a text-field widget on page 1.
    /// </summary>
    internal static class Program
    {
        private static int Main(String[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: BaXter.Example LICENCE PDF FIELD");
                return 2;
            }
            try
            {
                // The licence must be set before any constructor runs, because without the
                // BAXTER_ACCESS feature every constructor throws.
                Utility.setLicense(args[0]);

                var document = new Document();
                document.authoringToolName = "BaXter.Example";

                var page = new Page();
                page.pdfPage = "1";
                page.uuid = "123456789012";
                // Code128 stores the uuid as given, while ITF and EAN append a check digit to it.
                page.uuid_type = BarcodeSymbology.Code128;
                page.fieldIDList = new List<String> { args[2] };

                var field = new Field();
                field.pdfID = args[2];
                field.UUID = Guid.NewGuid().ToString();
                // The arguments of each point are x, y, width, time and ink colour, all as
                // strings.
                field.penDataAppend(new Stroke(new List<Point> { new Point("10", "20", "0.5", "0", "#000000"), new Point("30", "40", "0.7", "8", "#000000") }));
                page.addField(field);
                document.addPage(page);

                page.addBarcode(args[1]);
                document.finalise(args[1]);
                page.finalise(args[1]);
                // The 0 selects page 1, where the widget named by field.pdfID receives the field
                // packet; a name with no widget throws.
                field.finalise(args[1], 0);

                var reader = new Reader();
                reader.readFromFile(args[1]);
                foreach (Page read_page in reader.document.pages)
                {
                    Console.WriteLine("page " + read_page.pdfPage + " uuid " + read_page.uuid + ": " + read_page.fields.Count + " field(s)");
                    foreach (Field read_field in read_page.fields)
                    {
                        Console.WriteLine("  field " + read_field.pdfID + ": " + read_field.penData.Count + " stroke(s)");
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
