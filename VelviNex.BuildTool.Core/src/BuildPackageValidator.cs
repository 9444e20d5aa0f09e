/*
 * Decides whether a loaded package archive matches its stored signatures. The raw serialized
 * contents and process text that the loader read must equal the copies recorded in the signatures
 * entry. The archive may hold nothing beyond the four package entries and the files listed in the
 * contents. Each listed file's CRC-32 must match both its zip header and a fresh computation over
 * its data. The first failed test returns false at once, and a separate helper builds an
 * HMAC-SHA512 incremental hash keyed with Key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Serialization;

namespace VelviNex.BuildTool.Core
{
    internal static class BuildPackageValidator
    {
        internal static IncrementalHash CreateIncrementalHash()
        {
            byte[] key = Key;
            return IncrementalHash.CreateHMAC(HashAlgorithmName.SHA512, key);
        }

        /// <summary>
        /// Uses the default serializer's file extension to name the package entries. If the archive
        /// was written with another serializer, its entries no longer match these names, so they
        /// count as unlisted and the check returns false.
        /// </summary>
        public static Task<bool> CheckSignatureAsync(Signatures providedSignatures, Signatures actualSignatures,
            Contents contents, ZipArchive archive, CancellationToken cancellationToken = default)
        {
            return CheckSignatureAsync(providedSignatures, actualSignatures, contents, archive,
                BuildPackage.CreateDefaultSerializer(), cancellationToken);
        }

        public static async Task<bool> CheckSignatureAsync(Signatures providedSignatures, Signatures actualSignatures,
            Contents contents, ZipArchive archive, IObjectSerializer serializer, CancellationToken cancellationToken = default)
        {
            if (providedSignatures == null)
            {
                throw new ArgumentNullException(nameof(providedSignatures));
            }

            if (actualSignatures == null)
            {
                throw new ArgumentNullException(nameof(actualSignatures));
            }

            if (contents == null)
            {
                throw new ArgumentNullException(nameof(contents));
            }

            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            string schemaVersionPath = BuildPackage.SchemaVersionPathName;
            string contentsPath = BuildPackage.ContentsPathName + serializer.FileExtension;
            string processPath = BuildPackage.ProcessPathName + serializer.FileExtension;
            string signaturesPath = BuildPackage.SignaturesPathName + serializer.FileExtension;

            // Plain string equality on the raw serialized text: any change in the contents or
            // process entry's text, compared with the stored copy, gives false.
            if (actualSignatures.Contents != providedSignatures.Contents)
            {
                return false;
            }

            if (actualSignatures.Process != providedSignatures.Process)
            {
                return false;
            }

            // An entry is unlisted when it is none of the four package entries and no file in
            // contents has its exact full name. Two files sharing a name make SingleOrDefault
            // throw instead of returning.
            bool hasUnlistedEntries = archive.Entries.Where(entry => entry.FullName != schemaVersionPath &&
                entry.FullName != contentsPath && entry.FullName != processPath &&
                entry.FullName != signaturesPath).Select(entry => new
                {
                    entry,
                    file = contents.Files.SingleOrDefault(f => f.Name == entry.FullName)
                })
                .Where(b => b.file == null).Select(b => b.entry).Any();

            if (hasUnlistedEntries)
            {
                return false;
            }

            foreach (Models.File file in contents.Files)
            {
                ZipArchiveEntry entry = archive.GetEntry(file.Name);

                // A listed file with no archive entry counts as a mismatch. The header value is
                // only what the archive declares, so the entry's data is also read and hashed
                // below.
                if (entry == null || entry.Crc32 != file.Crc32) // Compares the CRC from the header.
                {
                    return false;
                }

                uint crc32;

                using (Stream stream = entry.Open())
                {
                    crc32 = await Crc32.CalculateAsync(stream, cancellationToken).ConfigureAwait(false);
                }

                if (crc32 != file.Crc32) // Compares the CRC from the actual data.
                {
                    return false;
                }
            }

            return true;
        }

        // Placeholder; supply the real signing key.
        internal static readonly byte[] Key = new byte[128];
    }
}
