/*
 * Wraps one page-level XMP packet: the page ID struct, the field ID list, the pen strokes and the
 * Field objects attached to the page. Getters read straight from the XMP tree, and setters write
 * into it and raise the modified flag. Pen data goes through a PenData helper that shares the same
 * XMP object, so its edits land in this packet. finalise serializes the packet into the page's
 * /Metadata stream in a PDF file, and does so only when the page was marked modified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharpCore;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using XmpCore;
using XmpCore.Options;
using BaXter.Exceptions;

namespace BaXter
{

	public class Page : LicensedConstructor
	{
		/// <summary>
		/// Set by every setter and by every pen data edit, and finalise writes nothing while it is
		/// false. Parsing a packet in the constructor and adding a field leave it unchanged.
		/// </summary>
		internal Boolean m_is_modified = false;

		private const String WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";

		private IXmpMeta m_xmp;

		private List<Field> m_fields = new List<Field>();

		private PenData m_pen_data;

		#region Constructors
		public Page(String xmp, String document_version = Resources.IDMF_VERSION_S)
		{
			// This just takes the XMP block-of-text and wraps it into a class that allows the data to be used easier
			m_xmp = XmpMetaFactory.ParseFromString(xmp);
			// Marks the packet as page level, replacing any level already present; Reader sorts
			// packets by this value.
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "page");
			// PenData converts version 0 stroke data to the current layout here, before any getter
			// runs.
			m_pen_data = new PenData(m_xmp, document_version);

		}

		public Page()
		{
			// This just creates and niceifies an XMP data structure so it can be populated later.
			XmpMetaFactory.SchemaRegistry.RegisterNamespace(WGSS_NAMESPACE_URI, Resources.WGSS_NAMESPACE_PREFIX);

			// A fresh packet has no page ID struct, so pdfPage and uuid return null until they are
			// set.
			m_xmp = XmpMetaFactory.Create();
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "page");
			m_pen_data = new PenData(m_xmp, Resources.IDMF_VERSION_S);

		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Replaces a field with the same UUID rather than adding a duplicate: the first match is
		/// removed and the new field goes to the end of the list. The break is needed because the
		/// list has just changed and the foreach must not go on.
		/// </summary>
		public void addField(Field field)
		{
			foreach (BaXter.Field f in m_fields)
			{
				if (f.UUID == field.UUID)
				{
					m_fields.Remove(f);
					break;
				}
			}

			m_fields.Add(field);
			return;
		}

		/// <summary>
		/// Returns the live list, so fields added through it bypass the UUID check in addField.
		/// </summary>
		public List<Field> fields
		{
			get
			{
				return (m_fields);
			}
		}

		public Field getFieldByUUID(String uuid)
		{
			foreach (Field f in m_fields)
			{
				if (f.UUID == uuid)
				{
					return (f);
				}
			}
			return (null);
		}

		public Field getFieldByPdfID(String pdf_id)
		{
			foreach (Field f in m_fields)
			{
				if (f.pdfID == pdf_id)
				{
					return (f);
				}
			}
			return (null);
		}

        public bool exists(String element_name)
        {
            return (m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, element_name));
        }

		public void eraseElement(String element_name)
		{
			m_is_modified = true;
			m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, element_name);
			return;
		}

		#endregion

		#region Private Getters and Setters
		/// <summary>
		/// Returns null when either the top-level struct or the named field inside it is missing,
		/// so callers treat null as unset.
		/// </summary>
		private String getXMPStructField(String element_name, String field_name)
		{
			String value = null;
			if ((this.exists(element_name)) && (m_xmp.DoesStructFieldExist(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name)))
			{
				value = m_xmp.GetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name).ToString();
			}

			return (value);
		}

		private void setXMPStructField(String element_name, String field_name, String value)
		{
			m_is_modified = true;
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name, value);
			return;
		}
		#endregion

		#region Public Getters and Setters

		/// <summary>
		/// XMP arrays are indexed from 1. The getter builds a new list on each call, so editing the
		/// result does not change the packet; assign a list to store it.
		/// </summary>
		public List<String> fieldIDList
		{
			get
			{
				List<String> list = new List<String>();
				Int32 itemCount = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.FIELD_ID_LIST);
				for (Int32 i = 1; i <= itemCount; i++)
				{
					String item = m_xmp.GetArrayItem(WGSS_NAMESPACE_URI, Resources.FIELD_ID_LIST, i).ToString();
					list.Add(item);
				}
				return (list);
			}
			set
			{
				// The old array is dropped and each ID is appended in order, so an empty list
				// leaves no FieldIDList property at all.
				m_is_modified = true;
				m_xmp.DeleteProperty(
					WGSS_NAMESPACE_URI,
					Resources.FIELD_ID_LIST
				);
				PropertyOptions options = new PropertyOptions();
				options.IsArray = true;
				foreach (String field_id in value)
				{
					m_xmp.AppendArrayItem(
						WGSS_NAMESPACE_URI,
						Resources.FIELD_ID_LIST,
						options,
						field_id,
						null);
				}
			}
		}

		/// <summary>
		/// Holds the 1-based page number as text. addBarcode and finalise parse it with
		/// Int32.Parse, so a missing or non-numeric value throws there.
		/// </summary>
		public String pdfPage
		{
			get
			{
				return (getXMPStructField(Resources.PAGE_ID, "pdfPage"));
			}
			set
			{
				this.setXMPStructField(Resources.PAGE_ID, "pdfPage", value);
			}
		}

		public String uuid
		{
			get
			{
				return (getXMPStructField(Resources.PAGE_ID, "uuid"));
			}
			set
			{
				this.setXMPStructField(Resources.PAGE_ID, "uuid", value);
			}
		}

		public BarcodeSymbology uuid_type
		{
			get
			{
				// A missing value reads as None; Enum.Parse throws on a name that is not a member.
				String uuid_type_string = (getXMPStructField(Resources.PAGE_ID, "uuid_type") ?? "None");
				return ((BarcodeSymbology)Enum.Parse(typeof(BarcodeSymbology), uuid_type_string));
			}
			set
			{
				// Stored by member name: Code128 is written as the text Code128, not as 16.
				this.setXMPStructField(Resources.PAGE_ID, "uuid_type", Enum.GetName(typeof(BarcodeSymbology), value));
			}
		}

		/// <summary>
		/// Each read decompresses the strokes into new objects, so changes to them are not saved;
		/// assign the list or use the append methods. Assigning replaces all stored strokes.
		/// </summary>
		public List<Stroke> penData
		{
			get
			{
				return (m_pen_data.getStrokes());
			}
			set
			{
				m_is_modified = true;
				m_pen_data.setStrokes(value);
			}
		}

		public void penDataAppend(Stroke stroke)
		{
			m_is_modified = true;
			m_pen_data.appendStroke(new List<Stroke>() { stroke });
		}

		public void penDataAppend(List<Stroke> strokes)
		{
			m_is_modified = true;
			m_pen_data.appendStroke(strokes);
		}

		public void penDataRemoveLastStroke()
		{
			m_is_modified = true;
			m_pen_data.removeLastStroke();
		}

		#endregion


		#region Wrapper Functions

		public void addBarcode(String outputDocumentPath)
		{
			// Requires both a non-blank uuid and a symbology other than None before the PDF is
			// touched.
			if (String.IsNullOrEmpty(uuid) || String.IsNullOrWhiteSpace(uuid))
			{
				throw new InvalidUUIDException("No UUID set for this Page");
			}
			else if (uuid_type == BarcodeSymbology.None)
			{
				throw new InvalidUUIDException("No UUID Type set for this Page");
			}

			// The value returned by Barcode.AddBarcode is stored back into uuid, and that setter
			// marks the page modified so a later finalise writes it.
			uuid = Barcode.AddBarcode(uuid, uuid_type, outputDocumentPath, Int32.Parse(pdfPage));
			return;
		}

		public String toXMP()
		{
			SerializeOptions serializeOptions = new SerializeOptions();
			serializeOptions.OmitXmpMetaElement = true;
			serializeOptions.UseCompactFormat = true;
			// Leaving out the xmpmeta wrapper and using the compact form keeps the packet short. A
			// leading byte order mark is trimmed and every whitespace run collapses to one space,
			// the same normalization Reader applies when it extracts packets.
			return (Regex.Replace(XmpMetaFactory.SerializeToString(m_xmp, serializeOptions).TrimStart('\uFEFF'), @"\s+", " "));
		} 

		#endregion

		#region Metadata Writing and Data Access
		
		public void finalise(String outputDocumentPath)
		{
			if (m_is_modified) 
			{
				try 
				{
					// The PDF at outputDocumentPath is opened and saved back over the same path,
					// so each call is a full read-modify-write of the file.
					PdfDocument outputDocument = PdfReader.Open(outputDocumentPath);
					// pdfPage is 1-based while Pages is 0-based, so page "3" maps to index 2.
					PdfDictionary xmp = outputDocument.Pages[Int32.Parse(this.pdfPage) - 1].Elements.GetDictionary("/Metadata");
					if (xmp != null)
					{
						xmp.Stream.Value = Encoding.UTF8.GetBytes(this.toXMP());
						// The new bytes are plain UTF-8, so the old /Filter entry is removed;
						// keeping it would tell readers to decode data that is not encoded.
						xmp.Elements.Remove("/Filter");
					}
					else
					{
						// When the page has no metadata entry, a new stream object is created,
						// registered with the document and linked from the page.
						PdfDictionary dictionary = new PdfDictionary(outputDocument);
						dictionary.CreateStream(Encoding.UTF8.GetBytes(this.toXMP()));
						dictionary.Elements.SetName("/Type", "Metadata");
						dictionary.Elements.SetName("/Subtype", "XML");
						outputDocument.Internals.AddObject(dictionary);
						PdfInternals.GetObjectNumber(dictionary);
						outputDocument.Pages[Int32.Parse(this.pdfPage) - 1].Elements["/Metadata"] = dictionary;
					}
					outputDocument.Options.CompressContentStreams = true;
					outputDocument.Options.NoCompression = false;
					outputDocument.Save(outputDocumentPath);
				}
				catch (PdfSharpException e)
				{
					throw new Exception(e.Message);	// Lets the external application know that the save failed, including the reason it failed.
				}
			}
			return;
		}
		#endregion
	}
}
