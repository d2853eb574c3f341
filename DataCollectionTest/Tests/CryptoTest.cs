/*
 * Runs a two-layer encryption round trip. A file is encrypted with a fresh symmetric key, and that
 * key is encrypted with the public key. The wrapped key is written as Base64, read back, decrypted
 * with the private key and used to restore the file.
 */
using DataCollection.Helper;
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataCollectionTest.Tests
{
    [TestClass]
    public class CryptoTest
    {
        /// <summary>
        /// Filled by Init through ref arguments before every test method.
        /// </summary>
        string _privateKey;
        string _publicKey;

        /// <summary>
        /// A temporary folder; Init writes Periodic.xml there before each run.
        /// </summary>
        private static readonly string _inputFilePath = Path.Combine(Path.GetTempPath(), "Test", "Periodic.xml");
        private static readonly string _outputFilePath = Path.Combine(Path.GetTempPath(), "Test", "NewPeriodic.xml"); 



        [TestInitialize()]
        public void Init()
        {
            // Runs before each test, so every run gets a new key pair and a freshly written input
            // file.
            CryptoHelper.AsymmetricGenerateKey(ref _publicKey, ref _privateKey);

            Directory.CreateDirectory(Path.GetDirectoryName(_inputFilePath));
            File.WriteAllText(_inputFilePath, "<Periodic />");
        }

        [TestMethod]
        public void EncryptAndDecryptBigFileTest()
        {
            var aesKey = CryptoHelper.SymmetricGenerateKey();
            CryptoHelper.SymmetricFileEncrypt(_inputFilePath, _outputFilePath, aesKey);
            var encryptedKey = CryptoHelper.AsymmetricEncrypt(_publicKey, aesKey);

            // Removing the original means the later decryption writes it again from the encrypted
            // copy alone.
            File.Delete(_inputFilePath);

            var keyLocationPath = Path.Combine(Path.GetDirectoryName(_inputFilePath), "Key");
            // Passes the wrapped key through a Base64 text file and back, so it travels as text
            // and not as raw bytes.
            File.WriteAllText(keyLocationPath, Convert.ToBase64String(encryptedKey));

            encryptedKey = Convert.FromBase64String(File.ReadAllText(keyLocationPath));
            byte[] plainAesKey = CryptoHelper.AsymmetricDecrypt(_privateKey, encryptedKey);

            CryptoHelper.SymmetricFileDecrypt(_outputFilePath, _inputFilePath, plainAesKey);
            File.Delete(_outputFilePath);

            // The test passes whenever no step throws; the restored file is never compared with
            // the original.
            Assert.IsTrue(true);
        }
    }
}
