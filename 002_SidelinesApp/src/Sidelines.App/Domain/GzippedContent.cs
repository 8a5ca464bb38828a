/*
 * HttpContent wrapper that gzip-compresses another content's body as it is written to the request
 * stream. It copies the inner content's headers and adds a gzip Content-Encoding.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http;

namespace Sidelines.App.Domain
{
    public class GzippedContent : HttpContent
    {
        private readonly HttpContent _originalContent;

        public GzippedContent(HttpContent content)
        {
            _originalContent = content;

            foreach (var header in _originalContent.Headers)
            {
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            Headers.ContentEncoding.Add(CompressionMethod.GZip.ToString().ToLowerInvariant());
        }

        protected override async System.Threading.Tasks.Task SerializeToStreamAsync(System.IO.Stream stream, TransportContext context)
        {
            // leaveOpen is true, so disposing the GZipStream writes the gzip trailer without
            // closing the underlying request stream.
            using (var gzipStream = new GZipStream(stream, CompressionMode.Compress, true))
            {
                await _originalContent.CopyToAsync(gzipStream);
            }
        }

        /// <summary>
        /// The compressed size is unknown until writing ends, so no length is reported.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = -1;

            return false;
        }

        private enum CompressionMethod
        {
            GZip = 1
        }
    }
}
