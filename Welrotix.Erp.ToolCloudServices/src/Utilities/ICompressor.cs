/*
 * Declares an asynchronous contract that reads one stream and writes its compressed or
 * decompressed form to another.
 */
using System.IO;
using System.Threading.Tasks;

namespace Welrotix.Erp.ToolCloudServices.Utilities
{
    public interface ICompressor
    {
        string EncodingType { get; }
        Task Compress(Stream source, Stream destination);
        Task Decompress(Stream source, Stream destination);
    }
}
