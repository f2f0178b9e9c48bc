// Stand-in for the video utilities library, which no package registry here serves: the user's RSA
// key pair for the camera's SD card. The camera encrypts the recordings' AES key with public.pem
// (aeskey.enc); VideoFolderDecryptor opens it again with private.pem.
using System;
using System.IO;
using System.Security.Cryptography;

namespace GDVideoUtilities
{
    public static class TripEncryption
    {
        const int KeySize = 2048;

        /// <summary>
        /// Writes a new key pair into dir as private.pem (PKCS#1) and public.pem (SubjectPublicKeyInfo),
        /// replacing any older pair. Returns false when no pair could be written.
        /// </summary>
        public static bool GenerateKeys(string dir)
        {
            try
            {
                RSAParameters p;
                using (var rsa = new RSACryptoServiceProvider(KeySize))
                {
                    rsa.PersistKeyInCsp = false;
                    p = rsa.ExportParameters(true);
                }
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "private.pem"), RsaPem.PrivateKeyToPem(p));
                File.WriteAllText(Path.Combine(dir, "public.pem"), RsaPem.PublicKeyToPem(p));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
