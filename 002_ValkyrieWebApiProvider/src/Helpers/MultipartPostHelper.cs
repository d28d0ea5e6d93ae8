/*
 * Uploads a file as a multipart/form-data POST and returns the reply body as text. The three Post
 * overloads take a caller-owned FileStream, a byte array or a file path, turn the input into a
 * Stream, and hand it to SubmitForm. SubmitForm builds the text part with BuildHeaders: one part
 * per form field, then the file part's headers. It then writes that text, the file bytes and the
 * closing boundary in that order, and reads the response. CreateWebRequest sets the proxy from the
 * shared ProxySettings and ties the request to the cancellation token.
 */
namespace Valkyrie.WebApiProvider.Helpers
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;

    internal static class MultipartPostHelper
    {
        /// <summary>
        /// The caller keeps ownership of the stream, which is not disposed here. The stream should
        /// sit at its start, because ContentLength counts its full Length. A blank name throws
        /// before any network work.
        /// </summary>
        internal static string Post(FileStream stream, string url, NameValueCollection payload, string fileName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new InvalidOperationException("file name is required");
            }

            return SubmitForm(url, stream, fileName, payload, cancellationToken);
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream that is disposed after the reply is read.
        /// </summary>
        internal static string Post(byte[] uploadfileBytes, string url, NameValueCollection payload, string fileName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new InvalidOperationException("file name is required");
            }

            using (MemoryStream fileStream = new MemoryStream(uploadfileBytes))
            {
                return SubmitForm(url, fileStream, fileName, payload, cancellationToken);
            }
        }

        /// <summary>
        /// Opens the file read-only while letting other readers share it. A blank original name
        /// falls back to the whole upload path, which then becomes the part's filename.
        /// </summary>
        internal static string Post(string uploadfilePath, string url, NameValueCollection payload, string orgFileName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(orgFileName))
            {
                orgFileName = uploadfilePath;
            }

            using (FileStream fileStream = new FileStream(uploadfilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return SubmitForm(url, fileStream, orgFileName, payload, cancellationToken);
            }
        }

        private static string SubmitForm(string url, Stream stream, string fileName, NameValueCollection payload, CancellationToken cancellationToken)
        {
            // The boundary is a fixed prefix plus the current tick count in hex, so it differs per
            // call. BuildHeaders and the Content-Type header must both use this same string.
            string boundary = "----WebKitFormBoundary" + DateTime.Now.Ticks.ToString("x");
            var data = BuildHeaders(payload, fileName, boundary);
            HttpWebRequest webrequest = CreateWebRequest(url, boundary, cancellationToken);

            byte[] formBytes = Encoding.UTF8.GetBytes(data);
            byte[] boundaryBytes = Encoding.ASCII.GetBytes($"\r\n--{boundary}--\r\n");
            // ContentLength must equal the exact byte count written below: the UTF-8 form text,
            // every byte of the stream, and the closing line, which is the boundary plus eight
            // characters of dashes and CR/LF. For example, 300 header bytes, a 10,000-byte file
            // and a 60-character boundary give 300 + 10,000 + 68 = 10,368.
            long length = formBytes.Length + stream.Length + boundaryBytes.Length;
            webrequest.ContentLength = length;
            // The request stream is closed once the body is written, also when a write throws.
            using (Stream requestStream = webrequest.GetRequestStream())
            {
                requestStream.Write(formBytes, 0, formBytes.Length);
                // The buffer holds at most 4096 bytes. For an empty stream it has length zero, the
                // first Read returns 0, and no file bytes are written.
                byte[] buffer = new byte[(int)Math.Min(4096, stream.Length)];
                int bytesRead;
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                    requestStream.Write(buffer, 0, bytesRead);
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            }
            // GetResponse throws a WebException on an HTTP error status, so a failed upload
            // surfaces as an exception rather than as a body.
            using (StreamReader reader = new StreamReader(webrequest.GetResponse().GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Form fields come first, in the collection's key order, and the file part's headers come
        /// last. That way the file bytes written next belong to that final part.
        /// </summary>
        private static string BuildHeaders(NameValueCollection payload, string fileName, string boundary)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (payload != null)
            {
                foreach (string key in payload.Keys)
                {
                    BuildParamHeaderEntry(key, payload.Get(key), boundary, stringBuilder);
                }
            }
            BuildFileUploadHeaderEntry(fileName, boundary, stringBuilder);
            return stringBuilder.ToString();
        }

        private static void BuildParamHeaderEntry(string name, string value, string boundary, StringBuilder sb)
        {
            sb.Append("--");
            sb.Append(boundary);
            sb.Append(Environment.NewLine);
            sb.Append("Content-Disposition: form-data; name=\"");
            sb.Append(name);
            sb.Append("\"");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            // Values are URL-encoded inside the part, so, for instance, a space arrives as a plus
            // sign.
            sb.Append(HttpUtility.UrlEncode(value));
            sb.Append(Environment.NewLine);
        }

        private static void BuildFileUploadHeaderEntry(string fileName, string boundary, StringBuilder sb)
        {
            // The file always travels in the part named file_data.
            const string fileParamName = "file_data";
            sb.Append("--");
            sb.Append(boundary);
            sb.Append(Environment.NewLine);
            sb.Append("Content-Disposition: form-data; name=\"");
            sb.Append(fileParamName);
            sb.Append("\"");
            sb.Append("; filename=\"");
            // The name is trimmed and URL-encoded, so a full path used as the name arrives with
            // its separators percent-encoded.
            sb.Append(HttpUtility.UrlEncode(fileName.Trim()));
            sb.Append("\"");
            sb.Append(Environment.NewLine);
            sb.Append("Content-Type: application/octet-stream");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
        }

        /// <summary>
        /// Builds the POST with the shared proxy when one is set, a five-minute timeout (300,000
        /// ms) and the multipart content type carrying the boundary.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(string url, string boundary, CancellationToken cancellationToken)
        {
            var webrequest = (HttpWebRequest)WebRequest.Create(url);

            if (ProxySettings.Proxy != null)
            {
                webrequest.Proxy = ProxySettings.Proxy;
            }

            // Cancelling the token aborts the request, so a pending write or GetResponse throws
            // instead of waiting out the timeout.
            cancellationToken.Register(() =>
            {
                webrequest.Abort();
            });

            webrequest.Timeout = 5 * 60 * 1000;
            webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webrequest.Method = "POST";

            return webrequest;
        }
    }
}
