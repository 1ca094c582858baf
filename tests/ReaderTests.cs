/*
 * Checks that a Reader rebuilds the document, page and field from the packets a file holds, and
 * that it writes changes back to the file it read. It also checks that it rejects files with no
 * document packet or with a newer version, and that it keeps appended point data in a version 0
 * file. Fixture.authorForm never links the page and field through addPage or addField, so the
 * reader finds them from the file alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BaXter.Exceptions;
using Xunit;

namespace BaXter.Tests
{
    public class ReaderTests
    {
        public ReaderTests()
        {
            Fixture.grantAccess();
        }

        [Fact]
        public void ReadsBackTheDocumentPagesAndFieldsThatWereWritten()
        {
            var reader = new Reader();
            reader.readFromStream(File.OpenRead(Fixture.authorForm(new List<Stroke> { Fixture.stroke("1"), Fixture.stroke("3") })));

            Assert.Equal("Ink App", reader.document.clientAppName);
            Page page = Assert.Single(reader.document.pages);
            Assert.Equal("page-1", page.uuid);
            Field field = Assert.Single(page.fields);
            Assert.Equal("Ada", field.data);
            Assert.Equal(new[] { "1", "3" }, field.penData.Select(stroke => stroke.points[0].x));
            Assert.Equal("#abc", field.penData[0].points[0].ink_color);
        }

        [Fact]
        public void FinaliseMetadataWritesChangesBackToTheFileRead()
        {
            String path = Fixture.authorForm(new List<Stroke> { Fixture.stroke("1"), Fixture.stroke("3") });
            var reader = new Reader();
            reader.readFromFile(path);
            // A second Reader does not change where the first one writes back.
            new Reader().readFromStream(File.OpenRead(Fixture.authorForm(new List<Stroke>())));
            Field field = reader.document.pages[0].fields[0];
            // finaliseMetadata writes these edits back into the path that readFromFile was given.
            field.data = "Grace";
            // Removing the last stroke leaves only stroke 1, which the second read checks.
            field.penDataRemoveLastStroke();
            reader.finaliseMetadata();

            var again = new Reader();
            // Another program holding the file open for reading does not stop a read.
            using (File.OpenRead(path)) again.readFromFile(path);
            Field read = again.document.pages[0].fields[0];
            Assert.Equal("Grace", read.data);
            Assert.Equal("1", Assert.Single(read.penData).points[0].x);
        }

        /// <summary>
        /// Marks the document packet of a file that this library wrote with another version, in
        /// place: the replacement keeps every offset.
        /// </summary>
        private static void markVersion(String path, String version)
        {
            // Latin-1 maps each byte to one character and back, so the PDF's binary bytes come
            // through unchanged. Swapping one version digit for another keeps the length, which
            // keeps the cross-reference offsets valid; this holds only for one-character versions
            // such as 3 and 0.
            Encoding latin1 = Encoding.GetEncoding(28591);
            File.WriteAllBytes(path, latin1.GetBytes(latin1.GetString(File.ReadAllBytes(path)).Replace("wgss:version=\"2\"", "wgss:version=\"" + version + "\"")));
        }

        [Fact]
        public void RejectsAFileWithoutADocumentPacketOrOfANewerVersion()
        {
            // The plain form has no document packet.
            Assert.Throws<NonBarberaDocumentException>(() => new Reader().readFromFile(Fixture.copyForm()));

            String path = Fixture.authorForm(new List<Stroke>());
            // Version 3 is newer than the 2 this library writes, so reading rejects the file.
            markVersion(path, "3");
            Assert.Throws<IncompatibleVersionException>(() => new Reader().readFromFile(path));
        }

        [Fact]
        public void AVersion0FieldWithoutStrokesKeepsAppendedPointsIntact()
        {
            String path = Fixture.authorForm(new List<Stroke>());
            markVersion(path, "0");
            var reader = new Reader();
            reader.readFromFile(path);
            // The reader reports the version found in the file.
            Assert.Equal("0", reader.document.inkDocVersion);
            reader.document.pages[0].fields[0].penDataAppend(new Stroke(new List<Point> { new Point("1", "2", "3", "40", "#abc") }));
            reader.finaliseMetadata();

            var again = new Reader();
            again.readFromFile(path);
            Point point = again.document.pages[0].fields[0].penData[0].points[0];
            // The time 40 and the colour survive the write and the second read, even though the
            // file is marked version 0.
            Assert.Equal("40", point.t);
            Assert.Equal("#abc", point.ink_color);
        }
    }
}
