/*
 * Reads and writes a page's pen strokes inside the page's XMP packet, which it shares with Page.
 * Strokes are kept in an ordered CompressedPenData array of structs, each holding the
 * zlib-compressed, base64-encoded stroke text plus start time ticks, time unit and erased flag. On
 * construction a version 0 packet is upgraded: uncompressed PenData points and plain-string
 * compressed entries are re-encoded in version 2 text and written back, and later reads and writes
 * use the current version. Stroke and Point build and parse the stroke text according to the
 * version passed in.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using XmpCore;
using XmpCore.Options;
using Ionic.Zlib;

namespace BaXter
{
	internal class PenData
	{
		private const String WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";
		private IXmpMeta m_xmp;
		/// <summary>
		/// Chooses the stroke text layout for compressing and decompressing. A parsed 0 becomes the
		/// current version once the upgrade runs, and UInt32.Parse throws on a non-numeric version
		/// string.
		/// </summary>
		private UInt32 m_document_version;

		public PenData(IXmpMeta xmp, String document_version)
		{
			m_xmp = xmp;
			m_document_version = UInt32.Parse(document_version);
			if (m_document_version == 0)	// Upgrade PenData to IDMF v2
			{
				this.upgradeV1CompressedStrokes();
			}
		}

		private void upgradeV1CompressedStrokes()
		{
			// Both version 0 sources are read before anything is deleted, because clearPenData
			// removes both properties.
			List<Stroke> uncompressed_strokes = this.readUncompressedStrokes();
			// These entries are bare base64 strings with no timing data, so each one takes the
			// current UTC time and millisecond units as defaults.
			List<CompressedStroke> compressed_strokes = this.readCompressedStrokesV1();
			List<CompressedStroke> new_compressed_strokes = new List<CompressedStroke>();
            

			// Combine and compress all uncompressed strokes to be compressed strokes
			if (uncompressed_strokes.Count() > 0)
			{
				foreach (Stroke stroke in uncompressed_strokes)
				{
					// Uncompressed strokes are first compressed as version 0 text so they join the
					// same list and go through the conversion below.
					compressed_strokes.Add(this.compressStroke(stroke, m_document_version));
				}
			}

			// Upgrades v1 compressed strokes to v2 compressed strokes
			if (compressed_strokes.Count() > 0)
			{
				foreach (CompressedStroke compressed_stroke in compressed_strokes)
				{
					// Each entry is decoded as version 0 and re-encoded in the current layout: a
					// version 0 point 10,20,5,1, gains the default time 0 and becomes
					// 10,20,5,0,1,. Entries whose text has no semicolon decode to null and are
					// dropped.
					Stroke stroke = this.decompressStroke(compressed_stroke, 0);
					if (stroke != null)
					{
						new_compressed_strokes.Add(this.compressStroke(stroke, Resources.IDMF_VERSION));
					}
				}
				// Swap strokes out
				this.clearPenData();
				this.writeCompressedStrokes(new_compressed_strokes);
			}
			// The packet is v2 from here on, whether or not there were strokes to convert.
			m_document_version = Resources.IDMF_VERSION;

		}

		#region Generic Stroke Management

		/// <summary>
		/// Removes both the uncompressed array and the compressed array, so the next write starts
		/// from an empty list.
		/// </summary>
		private void clearPenData()
		{
			m_xmp.DeleteProperty(
				WGSS_NAMESPACE_URI,
				Resources.PEN_DATA
			);
			m_xmp.DeleteProperty(
				WGSS_NAMESPACE_URI,
				Resources.COMPRESSED_PEN_DATA
			);
			return;
		}

		/// <summary>
		/// Entries that decompress to text with no semicolon, such as a stroke with no points, are
		/// skipped, so the result can be shorter than the stored array.
		/// </summary>
		public List<Stroke> getStrokes()
		{
			List<Stroke> strokes = new List<Stroke>();

			foreach (CompressedStroke stroke in this.readCompressedStrokes())
			{
				Stroke new_stroke = decompressStroke(stroke, m_document_version);
				if (new_stroke != null)
				{
					strokes.Add(new_stroke);
				}
			}
			return (strokes);
		}

		public void setStrokes(List<Stroke> strokes)
		{
			this.clearPenData();
			this.appendStroke(strokes);
			return;
		}

		public void appendStroke(List<Stroke> strokes)
		{
			List<CompressedStroke> compressed_strokes = new List<CompressedStroke>();
			foreach (Stroke stroke in strokes)
			{
				// New strokes are compressed in the current layout and appended after the stored
				// entries, and the stored entries themselves are left unchanged.
				compressed_strokes.Add(this.compressStroke(stroke, m_document_version));
			}
			
			this.writeCompressedStrokes(compressed_strokes);
			return;
		}

		public void removeLastStroke()
		{
			// Index -1 addresses the last array item in XmpCore paths. Only the compressed array
			// is changed.
			m_xmp.DeleteArrayItem(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA, -1);
			return;
		}

		#endregion

		#region Uncompressed Stroke Deletion / Access

		private List<Stroke> readUncompressedStrokes()
		{
			List<Stroke> strokes = new List<Stroke>();
			Int32 penDataItemCount = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.PEN_DATA);

			for (Int32 i = 1; i <= penDataItemCount; i++)
			{
				// Version 0 layout: each PenData item holds a Stroke array whose items carry x, y,
				// w and inkColor as separate text properties. The wgss: prefix is written into the
				// path by hand and must match the registered prefix.
				String strokePath = XmpPathFactory.ComposeArrayItemPath(Resources.PEN_DATA, i) + "/wgss:Stroke";
				Int32 pointCount = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, strokePath);
				List<Point> new_points = new List<Point>();

				for (Int32 j = 1; j <= pointCount; j++)
				{
					String pointPath = XmpPathFactory.ComposeArrayItemPath(strokePath, j);
					String x_path = pointPath + "/wgss:x";
					String y_path = pointPath + "/wgss:y";
					String w_path = pointPath + "/wgss:w";
					String inkColor_path = pointPath + "/wgss:inkColor";
					String x = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, x_path);
					String y = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, y_path);
					String w = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, w_path);
					String inkColor = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, inkColor_path);

					new_points.Add(new Point(x, y, w, inkColor));
				}
				strokes.Add(new Stroke(new_points));
			}
			return (strokes);
		}

		#endregion

		#region Compressed Stroke Retrieval
		private List<CompressedStroke> readCompressedStrokesV1()
		{
			List<CompressedStroke> compressed_strokes = new List<CompressedStroke>();
			Int32 compStrokeCount = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA);

			for (Int32 i = 1; i <= compStrokeCount; i++)
			{
				// Version 0 entries are plain base64 strings rather than structs, so only the
				// stroke bytes are recovered.
				byte[] stroke = XmpUtils.DecodeBase64(m_xmp.GetArrayItem(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA, i).ToString());
				compressed_strokes.Add(new CompressedStroke(stroke));
			}
			return (compressed_strokes);
		}

		private List<CompressedStroke> readCompressedStrokes()
		{
			List<CompressedStroke> compressed_strokes = new List<CompressedStroke>();
			Int32 compStrokeCount = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA);
			
			for (Int32 i = 1; i <= compStrokeCount; i++)
			{
				String item_path = XmpPathFactory.ComposeArrayItemPath(Resources.COMPRESSED_PEN_DATA, i);
				String compressedStroke_path = item_path + "/wgss:compressedStroke";
				String startTime_path = item_path + "/wgss:startTime";
				String ptu_path = item_path + "/wgss:pointTimeOffset";
				String isErased_path = item_path + "/wgss:isErased";

				String compressedStroke = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, compressedStroke_path);
				// startTime is stored as DateTime ticks, and new DateTime(ticks) rebuilds the
				// instant with an unspecified kind. The time unit is stored under pointTimeOffset
				// as the enum's integer value.
				Int64 startTime = m_xmp.GetPropertyLong(WGSS_NAMESPACE_URI, startTime_path);
				Int32 ptu = m_xmp.GetPropertyInteger(WGSS_NAMESPACE_URI, ptu_path);
				Boolean isErased = m_xmp.GetPropertyBoolean(WGSS_NAMESPACE_URI, isErased_path);				

				byte[] stroke = XmpUtils.DecodeBase64(compressedStroke);
				compressed_strokes.Add(new CompressedStroke(stroke, new DateTime(startTime), (Stroke.pointTimeUnit)ptu, isErased));
			}
			return (compressed_strokes);
		}
		#endregion

		private void writeCompressedStrokes(List<CompressedStroke> strokes)
		{
			PropertyOptions arrayOptions = new PropertyOptions();
			arrayOptions.IsArrayOrdered = true;
			PropertyOptions structOptions = new PropertyOptions(); 
			structOptions.IsStruct = true;
			foreach (CompressedStroke stroke in strokes)
			{
				String compressedStroke_path = Resources.COMPRESSED_PEN_DATA + "[last()]/wgss:compressedStroke";
				String startTime_path = Resources.COMPRESSED_PEN_DATA + "[last()]/wgss:startTime";
				String ptu_path = Resources.COMPRESSED_PEN_DATA + "[last()]/wgss:pointTimeOffset";
				String isErased_path = Resources.COMPRESSED_PEN_DATA + "[last()]/wgss:isErased";
				
				String Base64CompressedStroke = XmpUtils.EncodeBase64(stroke.compressed_stroke);
				// An empty struct is appended first so that the [last()] paths above address this
				// new item; setting the fields before the append would target the previous item.
				m_xmp.AppendArrayItem(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA, arrayOptions, null, structOptions);
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, compressedStroke_path, Base64CompressedStroke);
				m_xmp.SetPropertyLong(WGSS_NAMESPACE_URI, startTime_path, stroke.startTime.Ticks);
				m_xmp.SetPropertyInteger(WGSS_NAMESPACE_URI, ptu_path, (Int32)stroke.ptu);
				m_xmp.SetPropertyBoolean(WGSS_NAMESPACE_URI, isErased_path, stroke.isErased);
			}
			return;
		}

		#region Compressed Stroke Conversion
		private CompressedStroke compressStroke(Stroke stroke, UInt32 document_version)
		{
			// The start time, unit and erased flag travel next to the compressed bytes, so
			// compressing the text alone loses none of them.
			return (new CompressedStroke(ZlibStream.CompressString(stroke.toString(document_version)), stroke.startTime, stroke.ptu, stroke.isErased));
		}

		private Stroke decompressStroke(CompressedStroke stroke, UInt32 document_version)
        {
			String uncompressed = ZlibStream.UncompressString(stroke.compressed_stroke);
			// Every point in stroke text ends with a semicolon, so text without one holds no
			// points. A stroke with no points compresses to an empty string and comes back as null
			// here.
			if (uncompressed.Contains(";"))
			{
				return (new Stroke(uncompressed, document_version, stroke.startTime, stroke.ptu) { isErased = stroke.isErased });
			}
			return (null);
		}
		#endregion
	}
}
