// Stands in for VZUtils (AES of config files, RSA public-key decrypt of signed replies).
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace VZUtils
{
    public static class EncryptionUtil
    {
        public static string Key { get; set; }

        /// <summary>
        /// AES-256-CBC with the SHA-256 of Key; the random IV goes before the ciphertext.
        /// </summary>
        public static byte[] EncryptBytesToBytes_Aes(byte[] plain)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                return aes.IV.Concat(aes.EncryptCbc(plain, aes.IV)).ToArray();
            }
        }

        public static byte[] DecryptBytesFromBytes_Aes(byte[] data)
        {
            using (var aes = CreateAes())
            {
                return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Key));
            return aes;
        }
    }

    public static class RSAUtil
    {
        /// <summary>
        /// Recovers what the private key signed: each key-sized block of the base64 data is raised
        /// to the public exponent and its PKCS#1 type-1 padding removed. publicKey is a base64
        /// SubjectPublicKeyInfo.
        /// </summary>
        public static byte[] DecryptByPublicKey(string data, string publicKey)
        {
            RSAParameters p;
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                p = rsa.ExportParameters(false);
            }
            var n = new BigInteger(p.Modulus, true, true);
            var e = new BigInteger(p.Exponent, true, true);
            int k = p.Modulus.Length;
            byte[] input = Convert.FromBase64String(data);
            if (input.Length == 0 || input.Length % k != 0)
                throw new CryptographicException("bad length");
            var output = new MemoryStream();
            for (int off = 0; off < input.Length; off += k)
            {
                var m = BigInteger.ModPow(new BigInteger(input.AsSpan(off, k), true, true), e, n).ToByteArray(true, true);
                // Left-pad to k bytes: 00 01 FF..FF 00 payload
                var block = new byte[k];
                m.CopyTo(block, k - m.Length);
                int i = 2;
                while (i < k && block[i] == 0xFF) i++;
                if (block[0] != 0 || block[1] != 1 || i < 10 || i >= k || block[i] != 0)
                    throw new CryptographicException("bad padding");
                output.Write(block, i + 1, k - i - 1);
            }
            return output.ToArray();
        }
    }
}
