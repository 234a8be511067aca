/*
 * Builds and sends a multipart/form-data POST. SetValue and AttachFile collect fields by name, a
 * repeated name replacing the earlier entry, and Submit writes all text fields, then all files,
 * into a memory buffer framed by a random boundary, sets the length and sends it. HTTP error
 * statuses come back as responses like successes, so the caller must check the status code and
 * dispose the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Cysaren.Net
{
    /// <summary>
    /// A multipart/form-data POST: text fields and file attachments.
    /// </summary>
    public class HttpForm
    {
        private readonly Uri m_Uri;
        private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_Files = new Dictionary<string, string>();

        public HttpForm(Uri pUri)
        {
            m_Uri = pUri;
        }

        public void SetValue(string pName, string pValue)
        {
            m_Values[pName] = pValue;
        }

        public void AttachFile(string pFieldName, string pPath)
        {
            m_Files[pFieldName] = pPath;
        }

        public HttpWebResponse Submit()
        {
            // The GUID makes it very unlikely that the boundary occurs inside a field or file.
            string lBoundary = "----CysarenForm" + Guid.NewGuid().ToString("N");
            var lRequest = (HttpWebRequest)WebRequest.Create(m_Uri);
            lRequest.Method = "POST";
            lRequest.ContentType = "multipart/form-data; boundary=" + lBoundary;

            using (var lBody = new MemoryStream())
            {
                foreach (KeyValuePair<string, string> lValue in m_Values)
                {
                    // Each part is the boundary line, its header, an empty line and the value, all
                    // with CRLF line ends as the multipart format requires; text is encoded as
                    // UTF-8.
                    Write(lBody, "--" + lBoundary + "\r\nContent-Disposition: form-data; name=\"" + lValue.Key + "\"\r\n\r\n" + lValue.Value + "\r\n");
                }

                foreach (KeyValuePair<string, string> lFile in m_Files)
                {
                    // Only the file name is sent, not its folder.
                    Write(lBody, "--" + lBoundary + "\r\nContent-Disposition: form-data; name=\"" + lFile.Key + "\"; filename=\"" + Path.GetFileName(lFile.Value) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    // The whole file is read into memory; a missing file throws here, before
                    // anything is sent.
                    byte[] lContent = File.ReadAllBytes(lFile.Value);
                    lBody.Write(lContent, 0, lContent.Length);
                    Write(lBody, "\r\n");
                }

                // The closing boundary carries a trailing "--" to mark the end of the body.
                Write(lBody, "--" + lBoundary + "--\r\n");
                // Buffering the body first gives the exact length, which must be set before the
                // request stream is opened.
                lRequest.ContentLength = lBody.Length;
                using (Stream lStream = lRequest.GetRequestStream())
                {
                    lBody.WriteTo(lStream);
                }
            }

            try
            {
                return (HttpWebResponse)lRequest.GetResponse();
            }
            catch (WebException lException) when (lException.Response is HttpWebResponse)
            {
                // A status such as 404 or 500 comes back as a response; failures without a
                // response, such as a refused connection, still throw.
                return (HttpWebResponse)lException.Response;
            }
        }

        private static void Write(Stream pStream, string pText)
        {
            byte[] lBytes = Encoding.UTF8.GetBytes(pText);
            pStream.Write(lBytes, 0, lBytes.Length);
        }
    }
}
