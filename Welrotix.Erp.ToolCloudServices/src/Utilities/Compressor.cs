using System.IO;
using System.Threading.Tasks;

namespace Welrotix.Erp.ToolCloudServices.Utilities
{
    /// <summary>
    /// Base of the compressors: Compress and Decompress copy through the streams that a derived
    /// class creates for its scheme.
    /// </summary>
    public abstract class Compressor : ICompressor
    {
        public abstract string EncodingType { get; }
        public abstract Stream CreateCompressionStream(Stream output);
        public abstract Stream CreateDecompressionStream(Stream input);

        public async Task Compress(Stream source, Stream destination)
        {
            // Disposing the compression stream writes its trailer; the destination stays open.
            using (var compressed = CreateCompressionStream(destination))
            {
                await source.CopyToAsync(compressed);
            }
        }

        public async Task Decompress(Stream source, Stream destination)
        {
            using (var decompressed = CreateDecompressionStream(source))
            {
                await decompressed.CopyToAsync(destination);
            }
        }
    }
}
