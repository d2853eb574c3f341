/*
 * Moves data into and out of zip archives through a Rijndael cipher layer. One method writes an
 * encrypted file entry followed by a plaintext metadata entry; the other decrypts a named entry
 * back to a file. Both turn the password into bytes with ByteHelper.GetBytes and use that single
 * array as both key and IV.
 */
using EPNetUtils.Helper;
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace RemediationCommon.Helper
{
    public class ZipCryptoHelper
    {
        public static void DecryptAndExtract(string inputZipFile, string destZipFile,
            string entryName, string password)
        {
            var passwordBytes = ByteHelper.GetBytes(password);
            // Path.GetDirectoryName must return a non-empty folder or CreateDirectory throws. The
            // folder is created even if the entry later turns out to be missing.
            Directory.CreateDirectory(Path.GetDirectoryName(destZipFile));

            using (var archive = ZipFile.OpenRead(inputZipFile))
            {
                var entry = archive.GetEntry(entryName);
                if (entry == null)
                {
                    // A missing entry is not an error: the method returns without creating the
                    // output file.
                    return;
                }

                using (var entrySrcStream = entry.Open())
                using (var entryDestStream = new FileStream(destZipFile, FileMode.Create))
                {
                    var rijndael = new RijndaelManaged();
                    // RijndaelManaged defaults to a 128-bit block, so the shared key/IV array must
                    // be 16 bytes long or creating the decryptor throws.
                    using (var cryptoStream = new CryptoStream(entrySrcStream, rijndael.CreateDecryptor(passwordBytes, passwordBytes),
                        CryptoStreamMode.Read))
                    {
                        cryptoStream.CopyTo(entryDestStream);
                    }
                }
            }
        }

        public static void EncryptAndCompress(Stream fileData, string metaData, string fileEntryName, string metadataEntryName,
            string destZipFile, string password)
        {
            var passwordBytes = ByteHelper.GetBytes(password);
            Directory.CreateDirectory(Path.GetDirectoryName(destZipFile));

            using (var fs = new FileStream(destZipFile, FileMode.Create))
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Create, false))
            {
                var entryFile = archive.CreateEntry(fileEntryName, CompressionLevel.Fastest);
                using (var openedFileEntryStream = entryFile.Open())
                {
                    var rijndael = new RijndaelManaged();
                    // The crypto stream must be disposed before the next CreateEntry call, because
                    // disposing it writes the final padded block and a Create-mode archive allows
                    // only one open entry at a time.
                    using (var cryptoStream = new CryptoStream(openedFileEntryStream,
                        rijndael.CreateEncryptor(passwordBytes, passwordBytes), CryptoStreamMode.Write))
                    {
                        // Copies from the stream's current position and leaves fileData open for
                        // the caller.
                        fileData.CopyTo(cryptoStream);
                    }
                }

                var entryMetadata = archive.CreateEntry(metadataEntryName, CompressionLevel.Fastest);
                // The metadata is stored unencrypted, written as UTF-8 text by StreamWriter.
                using (var openedMetadataEntryStream = new StreamWriter(entryMetadata.Open()))
                    openedMetadataEntryStream.Write(metaData);
            }
        }
    }
}
