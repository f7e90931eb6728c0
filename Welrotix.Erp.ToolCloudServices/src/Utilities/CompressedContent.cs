/*
 * Wraps another HttpContent so that it is sent compressed. The wrapper copies the inner content's
 * headers, adds the compressor's encoding, and drops Content-Length because the compressed size is
 * not known ahead of time. The inner content is read and disposed during serialization, so one
 * instance can be sent only once.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.IO;
using System.Threading.Tasks;

namespace Welrotix.Erp.ToolCloudServices.Utilities
{
    public class CompressedContent : HttpContent
    {
        readonly HttpContent _content;
        readonly ICompressor _compressor;

        public CompressedContent(HttpContent content, ICompressor compressor)
        {
            _content = content;
            _compressor = compressor;

            addHeaders();
        }

        /// <summary>
        /// Returning false makes HttpClient send the body without a known length.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            //We don't know the length
            length = -1L;
            return false;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Disposes the wrapped content once it has been compressed into the target stream.
            using (_content)
            {
                var contentStream = await _content.ReadAsStreamAsync();

                await _compressor.Compress(contentStream, stream);
            }

        }

        void addHeaders()
        {
            foreach (var header in _content.Headers)
                this.Headers.TryAddWithoutValidation(header.Key, header.Value);

            this.Headers.ContentEncoding.Add(_compressor.EncodingType);

            // The copied length belongs to the uncompressed body and would not match the bytes
            // sent.
            this.Headers.Remove("Content-Length");
        }
    }
}
