/*
 * Checks how strokes are kept: appended, removed from the end, replaced, and compressed with their
 * timing into the XMP packet. It also checks that strokes in version 0 packets are upgraded when
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zlib;
using XmpCore;
using Xunit;

namespace BaXter.Tests
{
    public class PenDataTests
    {
        public PenDataTests()
        {
            Fixture.grantAccess();
        }

        [Fact]
        public void StrokesAreKeptCompressedWithTheirTiming()
        {
            var field = new Field();
            Stroke first = Fixture.stroke("1");
            first.startTime = new DateTime(2026, 12, 13, 10, 0, 0);
            first.ptu = Stroke.pointTimeUnit.Second;
            first.isErased = true;
            field.penDataAppend(first);
            field.penDataAppend(new List<Stroke> { Fixture.stroke("3"), Fixture.stroke("5") });
            // Removing the last stroke drops stroke 5, which leaves strokes 1 and 3.
            field.penDataRemoveLastStroke();

            // XMP arrays index from 1, so this reads the first stroke's compressed text, which is
            // Base64 of zlib data.
            String stored = XmpMetaFactory.ParseFromString(field.toXMP()).GetPropertyString(Resources.WGSS_NAMESPACE_URI, "CompressedPenData[1]/wgss:compressedStroke");
            // A point is written as x, y, width, time and colour, each followed by a comma, and a
            // semicolon ends it.
            Assert.Equal("1,2,0.5,10,#abc,;", ZlibStream.UncompressString(Convert.FromBase64String(stored)));
            List<Stroke> read = new Field(field.toXMP()).penData;
            Assert.Equal(new[] { "1", "3" }, read.Select(stroke => stroke.points[0].x));
            // The start time, time unit and erase mark all survive writing and parsing the packet.
            Assert.Equal(first.startTime, read[0].startTime);
            Assert.Equal(Stroke.pointTimeUnit.Second, read[0].ptu);
            Assert.True(read[0].isErased);
        }

        [Fact]
        public void SettingPenDataReplacesTheStrokes()
        {
            var page = new Page();
            page.penDataAppend(Fixture.stroke("1"));
            // Assigning penData replaces the strokes instead of adding to them.
            page.penData = new List<Stroke> { Fixture.stroke("7") };

            Assert.Equal("7", Assert.Single(page.penData).points[0].x);
        }

        [Fact]
        public void Version0PointsAndV1CompressedStrokesAreUpgradedWhenRead()
        {
            // This compressed point has four values, with no time between width and colour.
            String v1_stroke = Convert.ToBase64String(ZlibStream.CompressString("3,4,0.7,#def,;"));
            String packet = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
                + "<rdf:Description rdf:about=\"\" xmlns:wgss=\"" + Resources.WGSS_NAMESPACE_URI + "\">"
                + "<wgss:PenData><rdf:Seq><rdf:li rdf:parseType=\"Resource\"><wgss:Stroke><rdf:Seq>"
                + "<rdf:li wgss:x=\"1\" wgss:y=\"2\" wgss:w=\"0.5\" wgss:inkColor=\"#abc\"/>"
                + "</rdf:Seq></wgss:Stroke></rdf:li></rdf:Seq></wgss:PenData>"
                + "<wgss:CompressedPenData><rdf:Seq><rdf:li>" + v1_stroke + "</rdf:li></rdf:Seq></wgss:CompressedPenData>"
                + "</rdf:Description></rdf:RDF></x:xmpmeta>";

            // The field is read as version 0.
            var field = new Field(packet, "0");

            // Reading converts the uncompressed PenData element and removes it from the packet.
            Assert.False(field.exists(Resources.PEN_DATA));
            List<Point> points = field.penData.Select(stroke => stroke.points[0]).ToList();
            // The compressed stroke comes first and the converted one second; both points get time
            // 0 because neither packet gave a time.
            Assert.Equal(new[] { "3", "1" }, points.Select(point => point.x));
            Assert.Equal(new[] { "#def", "#abc" }, points.Select(point => point.ink_color));
            Assert.Equal(new[] { "0", "0" }, points.Select(point => point.t));
        }
    }
}
