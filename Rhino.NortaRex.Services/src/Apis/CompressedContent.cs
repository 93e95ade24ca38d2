/*
 * Wraps another HTTP content and compresses its bytes with gzip or deflate while they are written
 * to the request stream. The constructor copies the inner content type and declares the matching
 * Content-Encoding. The length is reported as unknown because the compressed size only exists
 * after writing.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Rhino.NortaRex.Services.Apis
{
    /// <summary>
    /// Sends a content compressed with the given method, under the matching Content-Encoding.
    /// </summary>
    internal class CompressedContent : HttpContent
    {
        private readonly HttpContent _content;
        private readonly CompressionMethod _method;

        public CompressedContent(HttpContent content, CompressionMethod method)
        {
            _content = content;
            _method = method;
            Headers.ContentType = content.Headers.ContentType;
            // The header value is the enum name in lower case, so GZip gives "gzip".
            Headers.ContentEncoding.Add(method.ToString().ToLowerInvariant());
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // leaveOpen is true, so disposing the compressor writes its trailer without closing
            // the caller's stream.
            using (var compressed = _method == CompressionMethod.GZip
                ? (Stream)new GZipStream(stream, CompressionMode.Compress, true)
                : new DeflateStream(stream, CompressionMode.Compress, true))
            {
                await _content.CopyToAsync(compressed);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }
    }
}
