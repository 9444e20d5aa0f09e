/*
 * Result of checking a package signature: valid, unsigned or invalid.
 */
using VelviNex.BuildTool.Core.Serialization;
using System.IO.Compression;

namespace VelviNex.BuildTool.Core
{
    public enum PackageSignatureState
    {
        OK,
        Unsigned,
        Invalid
    }
}
