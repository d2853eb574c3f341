#nullable disable
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#nullable enable
namespace ZENLAVO.Utils;

internal class AES
{
  private static readonly string Salt = "SALT_PLACEHOLDER";
  private static readonly string HashAlgorithm = "SHA1";
  private static readonly int PasswordIterations = 2;
  private static readonly string InitialVector = "IV_PLACEHOLDER16";
  private static readonly int KeySize = 256;

  public static string Encrypt(string PlainText, string Password)
  {
    if (string.IsNullOrEmpty(PlainText))
      return "";
    byte[] bytes1 = Encoding.ASCII.GetBytes(AES.InitialVector);
    byte[] bytes2 = Encoding.ASCII.GetBytes(AES.Salt);
    byte[] bytes3 = Encoding.UTF8.GetBytes(PlainText);
    byte[] buffer;
    using (PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(Password, bytes2, AES.HashAlgorithm, AES.PasswordIterations))
    {
      byte[] bytes4 = passwordDeriveBytes.GetBytes(AES.KeySize / 8);
      using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
      {
        rijndaelManaged.Mode = CipherMode.CBC;
        using (ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor(bytes4, bytes1))
        {
          using (MemoryStream memoryStream = new MemoryStream())
          {
            using (CryptoStream cryptoStream = new CryptoStream((Stream) memoryStream, encryptor, CryptoStreamMode.Write))
            {
              cryptoStream.Write(bytes3, 0, bytes3.Length);
              cryptoStream.FlushFinalBlock();
              buffer = memoryStream.ToArray();
            }
          }
        }
      }
    }
    return Convert.ToBase64String(buffer);
  }

  public static string Decrypt(string CipherText, string Password)
  {
    if (string.IsNullOrEmpty(CipherText))
      return "";
    byte[] bytes1 = Encoding.ASCII.GetBytes(AES.InitialVector);
    byte[] bytes2 = Encoding.ASCII.GetBytes(AES.Salt);
    byte[] buffer1 = Convert.FromBase64String(CipherText);
    byte[] buffer2 = new byte[buffer1.Length];
    int count = 0;
    using (PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(Password, bytes2, AES.HashAlgorithm, AES.PasswordIterations))
    {
      byte[] bytes3 = passwordDeriveBytes.GetBytes(AES.KeySize / 8);
      using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
      {
        rijndaelManaged.Mode = CipherMode.CBC;
        using (ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor(bytes3, bytes1))
        {
          using (MemoryStream memoryStream = new MemoryStream(buffer1))
          {
            using (CryptoStream cryptoStream = new CryptoStream((Stream) memoryStream, decryptor, CryptoStreamMode.Read))
              count = cryptoStream.Read(buffer2, 0, buffer2.Length);
          }
        }
      }
    }
    return Encoding.UTF8.GetString(buffer2, 0, count);
  }
}
