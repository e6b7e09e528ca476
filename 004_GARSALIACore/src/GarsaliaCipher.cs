using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace GARSALIA.Core
{
    public class GarsaliaCipher
    {
        static readonly byte[] InitVector = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");

        //takes a build number and converts it into a int128 (16 byte) array. Right now this is accomplished by result bytes = buildnumber chars + "aaaaaaa..."
        static byte[] GetKey(string buildNumber)
        {
            //make the string at least 128 bits (although this was mainly just for aesthetics :/ )
            var sb = new StringBuilder(buildNumber).Append('a', 100);

            //convert to bytes = 128 bits
            byte[] keyBytes = Encoding.UTF8.GetBytes(sb.ToString().ToCharArray(), 0, 16);

            return keyBytes;
        }

        //ref https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.aescryptoserviceprovider?redirectedfrom=MSDN&view=netcore-3.1
        static byte[] Encrypt(long value, string inKey)
        {//Warning.. this key is tightly coupled to the decryption function

            using AesCryptoServiceProvider aes = new AesCryptoServiceProvider();

            byte[] keyBytes = GetKey(inKey);

            aes.Padding = PaddingMode.PKCS7;
            aes.Key = keyBytes;
            aes.IV = InitVector;

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using var msEncrypt = new MemoryStream();
            using var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
            using (var swEncrypt = new BinaryWriter(csEncrypt))
            {
                swEncrypt.Write(value);
            }
            return msEncrypt.ToArray();
        }

        //ref for below function https://www.texasinfosec.com/aes-encryption/encrypting-data-aes-dotnet-core-csharp.html
        static long Decrypt(byte[] encryptedValue, string inKey)
        {
            using AesCryptoServiceProvider aes = new AesCryptoServiceProvider();

            byte[] keyBytes = GetKey(inKey);

            aes.Padding = PaddingMode.PKCS7;
            aes.Key = keyBytes;
            aes.IV = InitVector;

            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using var msDecrypt = new MemoryStream(encryptedValue);
            using var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
            using var brDecrypt = new BinaryReader(csDecrypt);
            return brDecrypt.ReadInt64();
        }

        //helper function to this class
        public static byte[] EncryptDate(DateTime utcDateToEncrypt, string key) => Encrypt(utcDateToEncrypt.ToBinary(), key);

        //helper function to the GarsaliaLicensing class. NOTE THAT THE BUILD NUMBER SHOULD ACT AS A KEY!
        public static DateTime DecryptDate(byte[] encryptedValue, string buildNumber)
        {
            long utcBinaryDate = Decrypt(encryptedValue, buildNumber);
            DateTime dt = DateTime.FromBinary(utcBinaryDate);
            return dt;
        }
    }
}
