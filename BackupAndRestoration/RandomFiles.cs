using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Channels;
using static BackupAndRestoration.Globals.Enumeratios;

namespace BackupAndRestoration.Helpers.RandomFiles
{
    /// <summary>
    /// A file name in the folder: the given name, or random letters when there is none.
    /// </summary>
    public class RandomFileName
    {
        public RandomFileName(Random random, string folder, string name, Extension extension)
        {
            if (name == null)
            {
                var letters = new char[8];
                for (int i = 0; i < letters.Length; i++)
                    letters[i] = (char)('a' + random.Next(26));
                name = new string(letters);
            }
            Extension = extension;
            FullPath = Path.Combine(folder, name + "." + extension);
        }

        public string FullPath { get; private set; }
        public Extension Extension { get; private set; }
    }

    /// <summary>
    /// A decoy file: the signature bytes of its type followed by random content.
    /// </summary>
    public class BaseRandomFile
    {
        private static readonly Dictionary<Extension, byte[]> Signatures = new Dictionary<Extension, byte[]>
        {
            { Extension.txt, new byte[0] },
            { Extension.doc, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 } },
            { Extension.xls, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 } },
            { Extension.docx, new byte[] { 0x50, 0x4B, 0x03, 0x04 } },
            { Extension.xlsx, new byte[] { 0x50, 0x4B, 0x03, 0x04 } },
            { Extension.pdf, new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x34 } },
            { Extension.jpg, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 } },
            { Extension.png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A } },
        };

        private readonly RandomFileName _name;
        private readonly BufferManager _bufferManager;

        private BaseRandomFile(RandomFileName name, BufferManager bufferManager)
        {
            _name = name;
            _bufferManager = bufferManager;
        }

        /// <summary>
        /// Null for a type it can't make.
        /// </summary>
        public static BaseRandomFile CreateRandomFile(RandomFileName name, BufferManager bufferManager)
        {
            return Signatures.ContainsKey(name.Extension) ? new BaseRandomFile(name, bufferManager) : null;
        }

        public bool WriteFile()
        {
            var buffer = _bufferManager.TakeBuffer(1024);
            try
            {
                var random = new Random();
                for (int i = 0; i < buffer.Length; i++)
                    buffer[i] = _name.Extension == Extension.txt ? (byte)(random.Next(10) == 0 ? ' ' : 'a' + random.Next(26)) : (byte)random.Next(256);
                var signature = Signatures[_name.Extension];
                Array.Copy(signature, buffer, signature.Length);
                using (var file = new FileStream(_name.FullPath, FileMode.Create, FileAccess.Write))
                    file.Write(buffer, 0, buffer.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _bufferManager.ReturnBuffer(buffer);
            }
        }
    }
}
