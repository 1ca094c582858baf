/*
 * Holds one form field's metadata as an XMP tree, with the pen strokes read and written through a
 * PenData object that receives the same tree. It writes that packet into the matching PDF widget
 * annotation. Every public mutator sets m_is_modified, which this class only writes, so other code
 * can tell whether the field changed after construction. toXMP serialises the tree to one line.
 * finalise opens the PDF, finds the annotation on a zero-based page whose /T equals pdfID, stores
 * or replaces its /Metadata stream and saves back to the same path.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using PdfSharpCore;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.Annotations;
using XmpCore;
using XmpCore.Options;

namespace BaXter
{
    public class Field : LicensedConstructor
    {
        /// <summary>
        /// False after either constructor, including the constructors' own level stamp. Set true by
        /// any setter, erase or pen-data change; nothing in this class resets it.
        /// </summary>
        internal bool m_is_modified;

        //Private constants
        private const String WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";

        private IXmpMeta m_xmp;
        private PenData m_pen_data;

        //Constructors
        public Field(String xmp, String document_version = Resources.IDMF_VERSION_S)
        {
            m_is_modified = false;
            m_xmp = XmpMetaFactory.ParseFromString(xmp);
            // PenData receives the same m_xmp reference together with the version string, which
            // defaults to the library's own version constant.
            m_pen_data = new PenData(m_xmp, document_version);
            // Stamped after PenData is built and without touching m_is_modified, so a freshly
            // parsed field reads as unmodified.
            m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "field");
        }


        public Field()
        {
            m_is_modified = false;
            // The schema registry is static, so this registration applies to every later instance.
            XmpMetaFactory.SchemaRegistry.RegisterNamespace(WGSS_NAMESPACE_URI, Resources.WGSS_NAMESPACE_PREFIX);
            m_xmp = XmpMetaFactory.Create();
            m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "field");
            // A new field takes the current library version as a string for its pen data.
            m_pen_data = new PenData(m_xmp, Resources.IDMF_VERSION.ToString());
        }

        public bool exists(String element_name)
        {
            return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, element_name);
        }

        public void eraseElement(String element_name)
        {
            // The flag is set even when the element did not exist, so erasing may mark a field
            // modified with no actual change.
            m_is_modified = true;
            m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, element_name);
        }

        //Private functions for getting and setting XMP struct fields
        private String getXMPStructField(String element_name, String field_name)
        {
            String retVal = null;

            // Both checks must pass, so a missing location or uuid struct, or a missing field
            // inside one, reads as null.
            if (exists(element_name) && m_xmp.DoesStructFieldExist(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name))
            {
                retVal = m_xmp.GetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name).ToString();
            }
            return retVal;
        }

        private void setXMPStructField(String element_name, String field_name, String value)
        {
            m_is_modified = true;
            m_xmp.SetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name, value);
        }

        // Field attributes
        public String completionTime
        {
            get
            {
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_COMPLETION_TIME);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_COMPLETION_TIME, value);
                m_is_modified = true;
            }
        }
        public String data
        {
            get
            {
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_DATA);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_DATA, value);
                m_is_modified = true;
            }
        }
        
        public Boolean encrypted
        {
            get
            {
                // The existence check makes an absent flag read as false instead of reaching
                // GetPropertyBoolean for a missing property; required works the same way.
                return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, Resources.FIELD_ENCRYPTED) && m_xmp.GetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_ENCRYPTED);
            }
            set
            {
                m_xmp.SetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_ENCRYPTED, value);
                m_is_modified = true;
            }
        }

        public String keyName
        {
            get
            {
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_KEY_NAME);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_KEY_NAME, value);
                m_is_modified = true;
            }
        }

        /// <summary>
        /// The four location values are stored as strings in one struct with fields x, y, w and h;
        /// nothing here parses or checks them as numbers.
        /// </summary>
        public String locationX
        {
            get
            {
                return getXMPStructField(Resources.FIELD_LOCATION,"x");
            }
            set
            {
                setXMPStructField(Resources.FIELD_LOCATION, "x", value);
            }
        }

        public String locationY
        {
            get
            {
                return getXMPStructField(Resources.FIELD_LOCATION, "y");
            }
            set
            {
                setXMPStructField(Resources.FIELD_LOCATION, "y", value);
            }
        }

        public String locationW
        {
            get
            {
                return getXMPStructField(Resources.FIELD_LOCATION, "w");
            }
            set
            {
                setXMPStructField(Resources.FIELD_LOCATION, "w", value);
            }
        }

        public String locationH
        {
            get
            {
                return getXMPStructField(Resources.FIELD_LOCATION, "h");
            }
            set
            {
                setXMPStructField(Resources.FIELD_LOCATION, "h", value);
            }
        }

        public String name
        {
            get
            {
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_NAME);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_NAME, value);
                m_is_modified = true;
            }
        }

        public String reason
        {
            get
            {
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_REASON);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_REASON, value);
                m_is_modified = true;
            }
        }

        public Boolean required
        {
            get
            {
                return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, Resources.FIELD_REQUIRED) && m_xmp.GetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_REQUIRED);
            }
            set
            {
                m_xmp.SetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_REQUIRED, value);
                m_is_modified = true;
            }
        }

        public String tag
        {
            get
            {
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_TAG);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_TAG, value);
                m_is_modified = true;
            }
        }

        public String type
        {
            get
            {
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_TYPE);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_TYPE, value);
                m_is_modified = true;
            }
        }

        public String pdfID
        {
            get
            {
                // pdfID and UUID share the FIELD_UUID struct. finalise compares pdfID with each
                // annotation's /T entry.
                return getXMPStructField(Resources.FIELD_UUID, "pdfID");
            }
            set
            {
                setXMPStructField(Resources.FIELD_UUID, "pdfID", value);
            }
        }

        public String UUID
        {
            get
            {
                return getXMPStructField(Resources.FIELD_UUID, "fieldID");
            }
            set
            {
                setXMPStructField(Resources.FIELD_UUID, "fieldID", value);
            }
        }

        public List<Stroke> penData
        {
            get
            {
                // Pen strokes are read and written only through PenData, not through the struct
                // helpers above.
                return m_pen_data.getStrokes();
            }
            set
            {
                m_pen_data.setStrokes(value);
                m_is_modified = true;
            }
        }

        //penData Array Methods
        public void penDataAppend(Stroke stroke)
        {
            m_is_modified = true;
            // Wraps the single stroke in a one-item list so both overloads go through
            // appendStroke.
            m_pen_data.appendStroke(new List<Stroke> { stroke });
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

        // XMP output methods
        public String toXMP()
        {
            var options = new SerializeOptions();
            options.OmitXmpMetaElement = true;
            options.UseCompactFormat = true;
            // Unlike Document.toXMP, this neither stamps version and licence nor strips NUL
            // characters. It only drops a leading U+FEFF and collapses whitespace runs to single
            // spaces.
            return Regex.Replace(XmpMetaFactory.SerializeToString(m_xmp, options).TrimStart('\uFEFF'), @"\s+", " ");
        }

        /// <summary>
        /// pageIndex indexes Pages directly, so it is zero-based: the first page is 0.
        /// </summary>
        public void finalise(String outputDocumentPath, int pageIndex) {
            try
            {
                Boolean field_found = false;

                // load the document from the provided path & default password
                var document = PdfReader.Open(outputDocumentPath);

                // Only the first annotation whose /T equals pdfID is updated; the break below
                // stops the search there.
                foreach (PdfAnnotation annotation in document.Pages[pageIndex].Annotations)
                {
                    // Check for widget annotation with corresponding UUID_PDFID
                    if (annotation.Elements.GetString("/T") == pdfID)
                    {
                        //Attempt to find existing metadata
                        PdfDictionary xMetaDataDictionary = annotation.Elements.GetDictionary("/Metadata");

                        if (xMetaDataDictionary != null)
                        {
                            xMetaDataDictionary.Stream.Value = System.Text.Encoding.UTF8.GetBytes(toXMP());
                            // The new bytes are plain UTF-8, so a leftover /Filter entry would
                            // make readers try to decode text that is not encoded.
                            xMetaDataDictionary.Elements.Remove("/Filter");
                        }
                        else
                        {
                            //Create new metadata dictionary
                            PdfDictionary metadata = new PdfDictionary(document);
                            metadata.CreateStream(System.Text.Encoding.UTF8.GetBytes(toXMP()));
                            metadata.Elements.SetName("/Type", "Metadata");
                            metadata.Elements.SetName("/Subtype", "XML");
                            document.Internals.AddObject(metadata);
                            PdfInternals.GetObjectNumber(metadata); //Force PDFSharp to create a number for this object.

                            // Add metadata reference to the Annotation
                            annotation.Elements["/Metadata"] = metadata;
                        }
                        field_found = true;

                        break;
                    }
                }

                if (!field_found)
                {
                    // Thrown before Save, so the file is left as it was. This is not a
                    // PdfSharpException, so it passes through the catch below unchanged.
                    throw new Exception("Field could not be found in the PDF, did you set the pdfID & pageIndex correctly?");
                }

                // https://forum.pdfsharp.net/viewtopic.php?p=2405#p2405
                // https://forum.pdfsharp.net/viewtopic.php?f=2&t=412
                document.Options.CompressContentStreams = true;
                document.Options.NoCompression = false;

                // Saves over the input file, replacing the original PDF at that path.
                document.Save(outputDocumentPath);
            }
            catch (PdfSharpException e)
            {
                // Only the message is carried over; the PdfSharpException type and stack trace are
                // lost.
                throw new Exception(e.Message);
            }
        }
    }
}
