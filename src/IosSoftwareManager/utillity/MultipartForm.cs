/*
 * Builds and sends a multipart/form-data POST carrying text fields and one file. SendFile creates
 * the HttpWebRequest and sets Content-Length from the field text, the file-part header, the file
 * bytes and the closing boundary. It then writes those four pieces in that order to GetStream and
 * reads the reply into ResponseText through GetResponse. After SetFilename, GetStream returns a
 * local file instead of the network stream, and GetResponse reads nothing. Both of those methods
 * are virtual, so a subclass can change where the body goes.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace IosSoftwareManager.utillity
{
	public class MultipartForm
	{
		/// <summary>
		/// Holds the form fields by name. Hashtable enumeration does not follow insertion order, so
		/// the order of fields in the body is not fixed.
		/// </summary>
		Hashtable coFormFields;
		protected HttpWebRequest coRequest;
		/// <summary>
		/// When set, the body goes to this file instead of the request.
		/// </summary>
		Stream coFileStream;

        private string _BeginBoundary;
        private static string CONTENT_DISP = "Content-Disposition: form-data; name=";

        public Version TransferHttpVersion { get; set; }
        public string FileContentType { get; set; }

        public MultipartForm(string url)
		{
			URL = url;
			coFormFields = new Hashtable();
			ResponseText = new StringBuilder();
			BufferSize = 1024 * 10;
			// Setting this through the property also derives ContentBoundary and EndingBoundary.
			BeginBoundary = "ou812--------------8c405ee4e38917c";
            TransferHttpVersion = HttpVersion.Version11;
            FileContentType =  "text/xml";
        }

        public string BeginBoundary
		{
			get { return _BeginBoundary; }
			set
			{
				_BeginBoundary = value;
				// Example: boundary "abc" gives the part separator "--abc" and the closing marker
				// "--abc--".
				ContentBoundary = "--" + BeginBoundary;
				EndingBoundary = ContentBoundary + "--";
			}
		}
		protected string ContentBoundary
		{
			get;
			set;
		}
		protected string EndingBoundary
		{
			get;
			set;
		}
		public StringBuilder ResponseText
		{
			get;
			set;
		}
		public string URL
		{
			get;
			set;
		}
		public int BufferSize
		{
			get;
			set;
		}

		public void SetFilename(string path)
		{
			// FileMode.Create truncates any existing file at this path.
			coFileStream = new FileStream(path, FileMode.Create,
			  FileAccess.Write);
		}

		public void SetField(string key, string str)
		{
			// Setting the same key twice keeps only the last value.
			coFormFields[key] = str;
		}

		public virtual Stream GetStream()
		{
			// GetRequestStream must come after ContentLength and the headers are set, as SendFile
			// does.
			if (coFileStream == null)
				return coRequest.GetRequestStream();
			return coFileStream;
		}

		public virtual void GetResponse()
		{
			if (coFileStream == null)
			{
				WebResponse response;
				try
				{
					// Catching WebException lets an error reply's body still be read into
					// ResponseText. The method throws only when no response exists at all.
					response = coRequest.GetResponse();
				}
				catch (WebException webEx)
				{
					response = webEx.Response;
				}
				if (response != null)
				{
					using StreamReader reader = new StreamReader(response.GetResponseStream());
					// Clears any earlier reply. ReadLine drops line breaks, so the lines are
					// joined with nothing between them.
					ResponseText.Length = 0;
					string line;
					while ((line = reader.ReadLine()) != null)
						ResponseText.Append(line);
					response.Close();
				}
				else
					throw new Exception("MultipartForm: Error retrieving server response");
			}
		}


		public void SendFile(string filename, string username, string password)
		{
			coRequest = (HttpWebRequest)WebRequest.Create(URL);
			NetworkCredential myNetworkCredential = new NetworkCredential(username, password);
			coRequest.Credentials = myNetworkCredential;
            coRequest.ProtocolVersion = TransferHttpVersion;
			coRequest.Method = "POST";
			coRequest.ContentType = "multipart/form-data; boundary=" +
			  BeginBoundary;
			coRequest.Headers.Add("Cache-Control", "no-cache");
			coRequest.KeepAlive = true;
			// Both timeouts are in milliseconds.
			coRequest.ReadWriteTimeout = 600000;  // 10 minute
            coRequest.Timeout = 600000;  // 10 minute

            string Formfields = GetFormfields();
			string Fileheader = GetFileheader(filename);
			string Filetrailer = GetFiletrailer();
			FileInfo fileInfo = new FileInfo(filename);

			// ContentLength adds the UTF-8 byte counts that WriteString writes to the file's byte
			// length.
			coRequest.ContentLength = Encoding.UTF8.GetByteCount(Formfields) + Encoding.UTF8.GetByteCount(Fileheader) +
			  Encoding.UTF8.GetByteCount(Filetrailer) + fileInfo.Length;

			using Stream stream = GetStream();
			// The bytes written must add up exactly to ContentLength, so this order and these
			// pieces must stay in step with the sum above.
			WriteString(stream, Formfields);
			WriteString(stream, Fileheader);
			WriteFile(stream, filename);
			WriteString(stream, Filetrailer);
			GetResponse();
			stream.Close();
			coRequest = null;
		}
		public void WriteString(Stream stream, string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			stream.Write(bytes, 0, bytes.Length);
		}
		public string GetFormfields()
		{
			string str = "";
			IDictionaryEnumerator myEnumerator = coFormFields.GetEnumerator();
			while (myEnumerator.MoveNext())
			{
				// Example: field "a" = "1" adds "--<boundary>\r\nContent-Disposition: form-data;
				// name=\"a\"\r\n\r\n1\r\n".
				str += ContentBoundary + "\r\n" +
				  CONTENT_DISP + "\"" + myEnumerator.Key + "\"" +
				  "\r\n\r\n" + myEnumerator.Value + "\r\n";
			}
			return str;
		}
		public string GetFileheader(string filename)
		{
			// The file part is named "sendfile". Only the file name is sent, without its
			// directory.
			return ContentBoundary + "\r\n" +
		    CONTENT_DISP + "\"sendfile\"; filename=\"" +
		    Path.GetFileName(filename) + "\"" + "\r\n" +
		    "Content-type: "+FileContentType+"\r\n\r\n";
		}
		public string GetFiletrailer()
		{
			// The leading CRLF ends the file data. Nothing follows the closing boundary.
			return "\r\n" + EndingBoundary;
		}
		public void WriteFile(Stream stream, string filename)
		{
            // FileShare.ReadWrite lets the file be read even while another writer still has it
            // open.
            using (FileStream reader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                reader.Seek(0, SeekOrigin.Begin);

                byte[] bytes = new byte[BufferSize];
                int size;
                // Copies the file in chunks of BufferSize bytes, 10 KB by default.
                while ((size = reader.Read(bytes, 0, BufferSize)) > 0)
                {
                    stream.Write(bytes, 0, size);
                }
            }
		}

	}
}
