/*
 * Loads a PDF's ink metadata by scanning the raw file text for XMP packets and sorting them into
 * one document packet, page packets and field packets by their PacketType level. It then builds a
 * Document with its Page and Field objects from those packets. A Field is attached to each page
 * whose field ID list contains the field's pdfID. When the source was a file path,
 * finaliseMetadata writes the document, each page and each field back into that same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BaXter.Exceptions;


namespace BaXter
{

	public class Reader: LicensedConstructor, IDisposable
	{

		/// <summary>
		/// The path this Reader last opened; finaliseMetadata writes to that path.
		/// </summary>
		private String m_document_file_path = "";
		/// <summary>
		/// A later document packet in the file replaces an earlier one. If it is still null after
		/// scanning, readFromStream throws.
		/// </summary>
		private String m_xmp_doc_block;
		private List<String> m_xmp_page_blocks;
		private List<String> m_xmp_field_blocks;
		private Document m_document;

		#region Constructors
		public Reader()	
		{
			m_xmp_field_blocks = new List<String>();
			m_xmp_page_blocks = new List<String>();
			this.DocumentFilePath = "";
		}

		public void readFromFile(String filePath)
		{
			this.DocumentFilePath = filePath;
			// readFromStream closes this read-only stream, so finaliseMetadata can later rewrite
			// the file.
			Stream file_stream = new FileStream(this.DocumentFilePath, FileMode.Open, FileAccess.Read);
			this.readFromStream(file_stream);
			return;
		}

		public void readFromStream(Stream fileStream)
		{
			// Calls into the GetXMPIslandsFromStream function to get the islands of interest from the passed PDF file.
			// Iterates through the XMP islands to create the Page and Field wrappers that outline the structure of the document.
			using (fileStream)
			{
				this.getXMPIslandsFromStream(fileStream);
				if (m_xmp_doc_block != null)
				{
					m_document = new Document(m_xmp_doc_block);
					foreach (String pageXMP in m_xmp_page_blocks)
					{
						// Pages and fields are parsed with the document's version, so version 0
						// pen data is upgraded while the pages are built.
						Page newPage = new Page(pageXMP, m_document.inkDocVersion);
						m_document.addPage(newPage);
					}
					foreach (String fieldXMP in m_xmp_field_blocks)
					{
						Field newField = new Field(fieldXMP, m_document.inkDocVersion);
						// Find Field's Page
						foreach(Page page in m_document.pages)
						{
							// A field listed by no page is dropped, and a field listed by two
							// pages is added to both.
							if (page.fieldIDList.Contains(newField.pdfID))
							{
								page.addField(newField);
							}
						}
					}
				}
				else
				{
					throw new NonBarberaDocumentException("Stream contains no Barbera Metadata");
				}
			}
			return;
		}

		public Document document
		{
			get {
				return(m_document);
			}
		}

		#endregion

		#region Private Getters and Setters

		internal String DocumentFilePath
		{
			get
			{
				return(m_document_file_path);
			}
			private set
			{
				m_document_file_path = value;
			}
		}
		#endregion

		#region Reading from Stream
		private void getXMPIslandsFromStream(Stream file_stream)
		{
			// This reads in all of the text and collects the islands of interest into class variables.
			m_xmp_doc_block = null;
			// State from an earlier read is cleared so a Reader can be reused.
			m_xmp_page_blocks.Clear();
			m_xmp_field_blocks.Clear();
			StreamReader streamInput = new StreamReader(file_stream);

            string currentLine;

			while ((currentLine = streamInput.ReadLine()) != null)
			{
				if (currentLine.Contains("<?xpacket begin"))
				{
					String newBlock;
					StringBuilder buffer = new StringBuilder();
					// Gathers lines from the begin marker up to and including the line with the
					// end marker, or to the end of the file if no end marker appears.
					do 
					{
						buffer.AppendLine(currentLine);
						if (currentLine.Contains("<?xpacket end")) {break;}
						currentLine = streamInput.ReadLine();
					} while (currentLine != null);
					
					// Collapsing whitespace turns the packet into one line, so the PacketType tags
					// below match however the packet was laid out. A packet that matches none of
					// the three levels is ignored.
					newBlock = Regex.Replace(buffer.ToString(), @"\s+", " ");
					if (newBlock.Contains("<wgss:PacketType wgss:level=\"document\"/>"))
					{
						this.m_xmp_doc_block = newBlock;
					}
					else if (newBlock.Contains("<wgss:PacketType wgss:level=\"page\"/>"))
					{
						this.m_xmp_page_blocks.Add(newBlock);
					}
					else if (newBlock.Contains("<wgss:PacketType wgss:level=\"field\"/>"))
					{
						this.m_xmp_field_blocks.Add(newBlock);
					}
				}
			}
			return;
		}
		#endregion

		#region Metadata Writing
        public void finaliseMetadata()
        {
            // A Reader fed a stream has no path, so nothing is written.
            if (!String.IsNullOrEmpty(DocumentFilePath))
            {
                m_document.finalise(DocumentFilePath);
                foreach (Page page in m_document.pages)
                {
                    page.finalise(DocumentFilePath);
                    foreach (Field field in page.fields)
                    {
                        // Pages store 1-based numbers, while fields receive the 0-based index.
                        field.finalise(DocumentFilePath, Int32.Parse(page.pdfPage) - 1);
                    }
                }
            }
        }
        #endregion

        #region IDisposable Support
        void IDisposable.Dispose()
        {
            // This exists because of the 'using' in the readFromStream command.
        }
    #endregion

}
}
