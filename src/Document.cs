/*
 * Holds document-level metadata as an XMP tree, alongside an in-memory list of Page objects, and
 * writes that tree into a PDF's catalog. Both constructors run the LicensedConstructor check
 * before their own bodies. Each then either parses a supplied packet or creates an empty one, and
 * stamps the packet's type struct with level "document". The typed properties read and write
 * values under the one namespace URI, either through getXMPStructField/setXMPStructField or
 * through direct property calls. toXMP stamps version and licence into the tree and serialises it
 * to one line; finalise opens the PDF at a path, stores that text as the catalog's /Metadata
 * stream and saves back to the same path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PdfSharpCore;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using XmpCore;
using XmpCore.Options;

namespace BaXter
{
    public class Document : LicensedConstructor
    {
        //Private constants
        private const String WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";

        /// <summary>
        /// The single source of every metadata value; toXMP and finalise serialise only this tree.
        /// </summary>
        private IXmpMeta m_xmp;
        /// <summary>
        /// Kept only in memory: nothing in this class writes m_pages into the XMP, so toXMP and
        /// finalise leave pages out.
        /// </summary>
        private List<Page> m_pages;

        //Constructors
        public Document(String xmp)
        {
            // Unlike the parameterless constructor, this one does not register the namespace
            // prefix before working with the parsed tree.
            m_xmp = XmpMetaFactory.ParseFromString(xmp);
            m_pages = new List<Page>();
            // The level stamp overwrites any level the parsed packet carried, so a parsed packet
            // is always marked as "document".
            m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "document");

            //Check version compatibility if IDMF version is provided
            if (inkDocVersion != null)
            {
                // inkDocVersion falls back to "0" when the packet has no version, so this branch
                // runs for every parsed packet and receives 0 for packets without one.
                // UInt32.Parse throws on a non-numeric or negative version string.
                Utility.checkVersion(UInt32.Parse(inkDocVersion));
            }
        }

        public Document() {
            m_pages = new List<Page>();
            // The schema registry is static, so this registration applies to every later instance
            // as well as this one.
            XmpMetaFactory.SchemaRegistry.RegisterNamespace(WGSS_NAMESPACE_URI, Resources.WGSS_NAMESPACE_PREFIX);
            m_xmp = XmpMetaFactory.Create();
            m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "document");
        }

        /// <summary>
        /// Replaces pages by uuid. The first page with an equal uuid is removed and the new page
        /// appended, so a replaced page moves to the end of the list instead of keeping its slot. A
        /// page with an unseen uuid is simply appended.
        /// </summary>
        public void addPage(Page page)
        {
            foreach (Page p in m_pages)
            {
                if (p.uuid == page.uuid)
                {
                    m_pages.Remove(p);
                    // Leaving the loop straight after Remove is required, because continuing to
                    // enumerate a List<T> after it has changed throws InvalidOperationException.
                    break;
                }
            }

            m_pages.Add(page);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so callers that add through it bypass
        /// addPage's uuid replacement.
        /// </summary>
        public List<Page> pages
        {
            get
            {
                return m_pages;
            }
        }

        /// <summary>
        /// Looks only at a top-level property in the namespace, not at fields inside structs.
        /// </summary>
        public bool exists(String element_name)
        {
            return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, element_name);
        }

        public void eraseElement(String element_name)
        {
            m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, element_name);
        }
        
        //Private functions for getting and setting XMP struct fields
        private String getXMPStructField(String element_name, String field_name)
        {
            String retVal = null;

            // Both checks must pass, so a missing struct and a missing field inside it both yield
            // null. The typed getters therefore report absent data as null.
            if (exists(element_name) && m_xmp.DoesStructFieldExist(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name))
            {
                retVal = m_xmp.GetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name).ToString();
            }
            return retVal;
        }

        private void setXMPStructField(String element_name, String field_name, String value)
        {
            // Used by every struct-backed setter; the value is written as given, with no format
            // check.
            m_xmp.SetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name, value);
        }

        // IDMF Document attributes
        public String authoringToolVersion
        {
            // Tool version and name live as two fields of the one AUTHORING_TOOL struct, and the
            // client app and client device groups follow the same pattern.
            get
            {
                return getXMPStructField(Resources.AUTHORING_TOOL, "version");
            }
            set
            {
                setXMPStructField(Resources.AUTHORING_TOOL, "version", value);
            }
        }

        public String authoringToolName
        {
            get
            {
                return getXMPStructField(Resources.AUTHORING_TOOL, "toolName");
            }
            set
            {
                setXMPStructField(Resources.AUTHORING_TOOL, "toolName", value);
            }
        }

        // Client Application attributes
        public String clientAppVersion
        {
            get
            {
                return getXMPStructField(Resources.CLIENT_APP, "version");
            }
            set
            {
                setXMPStructField(Resources.CLIENT_APP, "version", value);
            }
        }

        public String clientAppOS
        {
            get
            {
                return getXMPStructField(Resources.CLIENT_APP, "os");
            }
            set
            {
                setXMPStructField(Resources.CLIENT_APP, "os", value);
            }
        }

        public String clientAppName
        {
            get
            {
                return getXMPStructField(Resources.CLIENT_APP, "applicationName");
            }
            set
            {
                setXMPStructField(Resources.CLIENT_APP, "applicationName", value);
            }
        }

        // Client Device attributes
        public String clientDeviceID
        {
            get
            {
                return getXMPStructField(Resources.CLIENT_DEVICE, "id");
            }
            set
            {
                setXMPStructField(Resources.CLIENT_DEVICE, "id", value);
            }
        }

        public String clientDeviceClass
        {
            get
            {
                return getXMPStructField(Resources.CLIENT_DEVICE, "deviceClass");
            }
            set
            {
                setXMPStructField(Resources.CLIENT_DEVICE, "deviceClass", value);
            }
        }

        public String clientDeviceName
        {
            get
            {
                return getXMPStructField(Resources.CLIENT_DEVICE, "deviceName");
            }
            set
            {
                setXMPStructField(Resources.CLIENT_DEVICE, "deviceName", value);
            }
        }

        public String completionTime
        {
            get
            {
                // Stored as a plain top-level property rather than inside a struct, so it is read
                // directly instead of through getXMPStructField.
                return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.DOCUMENT_COMPLETION_TIME);
            }
            set
            {
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.DOCUMENT_COMPLETION_TIME, value);
            }
        }

        public List<int> pageCompletionOrder
        {
            get
            {
                List<int> pageCompletionOrder = new List<int>();
                // XMP array indexes start at 1, so the loop runs from 1 to count inclusive. Each
                // item's string form is converted back to an int, for example items "3","1","2"
                // give [3, 1, 2].
                var count = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER);
                for (int i = 1; i <= count; i++) {
                    var page_number = XmpUtils.ConvertToInteger(m_xmp.GetArrayItem(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER, i).ToString());
                    pageCompletionOrder.Add(page_number);
                }
                return pageCompletionOrder;
            }

            set
            {
                PropertyOptions arrayOptions = new PropertyOptions();
                // Marks the array as ordered, so the completion sequence is written as an ordered
                // XMP array.
                arrayOptions.IsArrayOrdered = true;

                // Deleting first makes the setter replace the whole array rather than extend it;
                // an empty list therefore leaves no property at all.
                m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER);

                foreach (var page_number in value)
                {
                    m_xmp.AppendArrayItem(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER, arrayOptions, page_number.ToString(), null);
                }
            }
        }

        public List<Tuple<String, String>> pageIDList
        {
            get
            {
                // Each array item is a struct with pdfPage and uuid fields, returned as (pdfPage,
                // uuid) string tuples in array order.
                List<Tuple<String, String>> pageIDList = new List<Tuple<String, String>>();

                var count = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.PAGE_ID_LIST);

                for (int i = 1; i <= count; i++)
                {
                    var struct_path = XmpPathFactory.ComposeArrayItemPath(Resources.PAGE_ID_LIST, i);
                    var page_number = m_xmp.GetStructField(WGSS_NAMESPACE_URI, struct_path, WGSS_NAMESPACE_URI, "pdfPage").Value;
                    var page_uuid = m_xmp.GetStructField(WGSS_NAMESPACE_URI, struct_path, WGSS_NAMESPACE_URI, "uuid").Value;
                    pageIDList.Add(new Tuple<String, String>(page_number, page_uuid));
                }
                return pageIDList;
            }

            set
            {
                PropertyOptions arrayOptions = new PropertyOptions();
                // Unlike pageCompletionOrder, this array is created with IsArray only, not
                // IsArrayOrdered.
                arrayOptions.IsArray = true;
                PropertyOptions structOptions = new PropertyOptions();
                structOptions.IsStruct = true;

                m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, Resources.PAGE_ID_LIST);

                //Starting at 1 is critical, not a bug
                int index = 1; 
                foreach (var pair in value)
                {
                    // Appends an empty struct item, and the two fields are then filled through
                    // that item's path.
                    m_xmp.AppendArrayItem(WGSS_NAMESPACE_URI, Resources.PAGE_ID_LIST, arrayOptions, null, structOptions);
                    // After the delete the array is empty, so the n-th appended item is item n,
                    // and index must match it. For two pairs, index is 1 then 2, giving paths to
                    // items [1] and [2].
                    var struct_path = XmpPathFactory.ComposeArrayItemPath(Resources.PAGE_ID_LIST, index);
                    m_xmp.SetStructField(WGSS_NAMESPACE_URI, struct_path, WGSS_NAMESPACE_URI, "pdfPage", pair.Item1);
                    m_xmp.SetStructField(WGSS_NAMESPACE_URI, struct_path, WGSS_NAMESPACE_URI, "uuid", pair.Item2);
                    index++;
                }
            }
        }


        //SmartPad attributes
        public String smartPadID
        {
            // SmartPad values are split across two structs: id and deviceName sit in SMARTPAD,
            // while unit, pointsPerUnit, width and height sit in SMARTPAD_CHARACTERISTICS. All of
            // them are plain strings.
            get
            {
                return getXMPStructField(Resources.SMARTPAD, "id");
            }
            set
            {
                setXMPStructField(Resources.SMARTPAD, "id", value);
            }
        }

        public String smartPadDeviceName
        {
            get
            {
                return getXMPStructField(Resources.SMARTPAD, "deviceName");
            }
            set
            {
                setXMPStructField(Resources.SMARTPAD, "deviceName", value);
            }
        }

        public String smartPadUnit
        {
            get
            {
                return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "unit");
            }
            set
            {
                setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "unit", value);
            }
        }

        public String smartPadPPU
        {
            get
            {
                return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "pointsPerUnit");
            }
            set
            {
                setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "pointsPerUnit", value);
            }
        }

        public String smartPadWidth
        {
            get
            {
                return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "width");
            }
            set
            {
                setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "width", value);
            }
        }

        public String smartPadHeight
        {
            get
            {
                return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "height");
            }
            set
            {
                setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "height", value);
            }
        }

        // InkDoc Version
        public String inkDocVersion
        {
            get 
            {
                return getXMPStructField(Resources.INKDOC, "version") ?? "0"; //InkDoc version is not mandatory, but assume it is 0 if not  
            }
            // The private setters leave toXMP as the only writer of version and licence,
            // overwriting whatever a parsed packet held.
            private set
            {
                setXMPStructField(Resources.INKDOC, "version", value);
            }
        }

        public String inkDocLicence
        {
            get
            {
                return getXMPStructField(Resources.INKDOC, "licence");
            }
            private set
            {
                setXMPStructField(Resources.INKDOC, "licence", value);
            }
        }

        // XMP output methods
        public String toXMP()
        {
            // Stamping here changes m_xmp itself, so after any toXMP call inkDocVersion returns
            // the library version instead of the parsed one.
            inkDocVersion = Resources.IDMF_VERSION.ToString();
            inkDocLicence = Utility.LicencePayload;

            var options = new SerializeOptions();
            // The output starts without the x:xmpmeta wrapper, and the compact format writes
            // simple properties as attributes.
            options.OmitXmpMetaElement = true;
            options.UseCompactFormat = true;
            // The serialiser's leading U+FEFF is dropped (a packet starting with it does not parse
            // back), NUL characters are stripped and all whitespace runs are collapsed to single
            // spaces, giving a single-line packet.
            return Regex.Replace(XmpMetaFactory.SerializeToString(m_xmp, options).TrimStart('\uFEFF').Replace(Convert.ToChar(0x0).ToString(), ""), @"\s+", " ");
        }

        /// <summary>
        /// Opens the PDF at the path, writes this object's XMP into the catalog's /Metadata stream
        /// and saves over the same file. m_pages plays no part in it.
        /// </summary>
        public void finalise(String outputDocumentPath) {
            try
            {
                // load the document from the provided path & default password
                var document = PdfReader.Open(outputDocumentPath);

                // get the Catalog dictionary
                PdfDictionary catalog = document.Internals.Catalog;

                // Attempt to find existing metadata
                PdfDictionary metadata_dict = catalog.Elements.GetDictionary("/Metadata");

                // An existing metadata stream is overwritten in place rather than replaced by a
                // new object.
                if (metadata_dict != null)
                {
                    metadata_dict.Stream.Value = System.Text.Encoding.UTF8.GetBytes(toXMP());
                    // The new bytes are plain UTF-8, so a leftover /Filter entry would make
                    // readers try to decode text that is not encoded.
                    metadata_dict.Elements.Remove("/Filter");
                }
                else
                {
                    // https://stackoverflow.com/questions/31360291/cant-add-a-metadata-stream-into-the-catalog-dictionary-using-pdfsharp
                    // Create new metadata dictionary
                    PdfDictionary metadata = new PdfDictionary(document);
                    metadata.CreateStream(System.Text.Encoding.UTF8.GetBytes(toXMP()));
                    metadata.Elements.SetName("/Type", "Metadata");
                    metadata.Elements.SetName("/Subtype", "XML");
                    // Registers the new dictionary in the document's object table before the
                    // catalog entry below points to it.
                    document.Internals.AddObject(metadata);

                    // Add metadata reference to the Catalog
                    catalog.Elements["/Metadata"] = metadata;
                }

                // https://forum.pdfsharp.net/viewtopic.php?p=2405#p2405
                // https://forum.pdfsharp.net/viewtopic.php?f=2&t=412
                document.Options.CompressContentStreams = true;
                // These options affect how the document is compressed when it is saved.
                document.Options.NoCompression = false;

                // Saves over the input file, so the original PDF at that path is replaced.
                document.Save(outputDocumentPath);

            }
            catch (PdfSharpException e)
            {
                // Only the message is carried over, losing the PdfSharpException type and stack
                // trace; any other exception type passes through unchanged.
                throw new Exception(e.Message);
            }
        }
    }
}
