/*
 * Encrypts collected archives with a hybrid scheme. EncryptZip makes a fresh 128-bit Rijndael key,
 * encrypts the temporary archive into the final archive path with it, and returns that key
 * encrypted under the RSA public key from the policy. The symmetric helpers stream a file through
 * a CryptoStream one byte at a time. The asymmetric helpers exchange keys as Base64 CSP blobs, and
 * the matching decrypt and key-generation methods reverse or prepare each step.
 */
using System.IO;
using System.Security.Cryptography;
using DataCollection.Settings;
using DataCollection.Const;
using DataCollection.Settings.TC;
using System;

namespace DataCollection.Helper
{
    public class CryptoHelper
    {
        public static void SymmetricFileEncrypt(string inputFilePath, string outputFilePath, byte[] password)
        {
            byte[] salt = password;
            using (FileStream outFs = new FileStream(outputFilePath, FileMode.Create))
            {
                //Set Rijndael symmetric encryption algorithm
                RijndaelManaged RMCrypto = new RijndaelManaged();

                //"Write" tells the CryptoStream that we want to Encrypt the bytes handed to it;
                //"outFs" tells the CryptoStream where to put the encrypted bytes
                using (CryptoStream outStreamEncrypted = new CryptoStream(outFs, RMCrypto.CreateEncryptor(salt, salt), CryptoStreamMode.Write))
                {
                    using (FileStream inFs = new FileStream(inputFilePath, FileMode.Open))
                    {

                        int data;
                        while ((data = inFs.ReadByte()) != -1)
                        {
                            outStreamEncrypted.WriteByte((byte)data);
                        }
                        // FlushFinalBlock writes the padded last block. Without it the output
                        // would end short and decryption would fail.
                        if (!outStreamEncrypted.HasFlushedFinalBlock)
                        {
                            outStreamEncrypted.FlushFinalBlock();
                        }
                    }
                }
            }
        }

        public static void SymmetricFileDecrypt(string inputFile, string outputFile, byte[] password)
        {
            byte[] salt = password;
            using (FileStream fsCrypt = new FileStream(inputFile, FileMode.Open))
            {
                // Reading through the CryptoStream removes the padding, so the output file regains
                // the original length.
                using (CryptoStream outStreamDecrypted = new CryptoStream(fsCrypt, new RijndaelManaged().CreateDecryptor(salt, salt), CryptoStreamMode.Read))
                {
                    using (FileStream outFs = new FileStream(outputFile, FileMode.Create))
                    {

                        int data;
                        while ((data = outStreamDecrypted.ReadByte()) != -1)
                        {
                            outFs.WriteByte((byte)data);
                        }
                    }
                }
            }
        }

        public static byte[] AsymmetricEncrypt(string publicKey, byte[] data)
        {
            CspParameters cspParams = new CspParameters { ProviderType = 1 };

            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);

            rsaProvider.ImportCspBlob(Convert.FromBase64String(publicKey));

            byte[] dataToEnc = data;

            // false selects PKCS#1 v1.5 padding. With a 1024-bit key as made by
            // AsymmetricGenerateKey, this allows at most 117 plaintext bytes, so a 16-byte
            // symmetric key fits.
            byte[] encryptedBytes = rsaProvider.Encrypt(dataToEnc, false);

            return encryptedBytes;
        }

        public static byte[] AsymmetricDecrypt(string privateKey, byte[] encryptedBytes)
        {
            CspParameters cspParams = new CspParameters { ProviderType = 1 };

            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);

            rsaProvider.ImportCspBlob(Convert.FromBase64String(privateKey));

            return rsaProvider.Decrypt(encryptedBytes, false);
        }

        public static byte[] SymmetricGenerateKey()
        {
            RijndaelManaged m_aesAlg = new RijndaelManaged();
            m_aesAlg.KeySize = 128;
            m_aesAlg.GenerateKey();
            m_aesAlg.GenerateIV();
            return m_aesAlg.Key;
        }

        public static void AsymmetricGenerateKey(ref string publicKey, ref string privateKey)
        {
            CspParameters cspParams = new CspParameters { ProviderType = 1 };

            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(1024, cspParams);

            // ExportCspBlob(false) holds only the public part. Passing true adds the private part,
            // which AsymmetricDecrypt needs.
            publicKey = Convert.ToBase64String(rsaProvider.ExportCspBlob(false));
            privateKey = Convert.ToBase64String(rsaProvider.ExportCspBlob(true));
        }

        public static byte[] EncryptZip(string tempArchivePath, string archivePath)
        {
            byte[] symetrickey = SymmetricGenerateKey();

            SymmetricFileEncrypt(tempArchivePath, archivePath, symetrickey);

            // The plain symmetric key is not kept anywhere else, so this encrypted copy must
            // travel with the archive for it ever to be decrypted.
            return AsymmetricEncrypt(Policy.Instance.InternalInfo.Key, symetrickey);
        }
    }
}
