/*
 * Stream serialization contract that also gives back a signature string on both write and read.
 */
using System.IO;

namespace VelviNex.BuildTool.Core.Serialization
{
    public interface IObjectSerializer
    {
        string FileExtension { get; }
        void Serialize<T>(Stream stream, T obj, out string signature);
        T Deserialize<T>(Stream stream, out string signature);
    }
}
