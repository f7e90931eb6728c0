/*
 * Supplies gzip streams and the "gzip" encoding name to the Compressor base. CompressedContent
 * uses it for replies to the relay. Both streams are created with leaveOpen true, so disposing a
 * GZipStream keeps the wrapped stream open.
 */
using System.IO;
using System.IO.Compression;

namespace Welrotix.Erp.ToolCloudServices.Utilities
{
    /// <summary>
    /// EncodingType is the value CompressedContent adds to Content-Encoding.
    /// </summary>
    public class GZipCompressor : Compressor
    {
        /// <summary>
        /// EncodingType
        /// </summary>
        public override string EncodingType { get { return "gzip"; } }
        /// <summary>
        /// CreateCompressionStream
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        public override Stream CreateCompressionStream(Stream output)
        {
            return new GZipStream(output, CompressionMode.Compress, true);
        }
        /// <summary>
        /// CreateDecompressionStream
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override Stream CreateDecompressionStream(Stream input)
        {
            return new GZipStream(input, CompressionMode.Decompress, true);
        }
    }
}
