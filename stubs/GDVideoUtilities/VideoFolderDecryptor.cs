// Stand-in for the video utilities library, which no package registry here serves: decryption of
// recordings copied from the camera's SD card. The RSA private key opens the AES key file that lies
// in the source root; each recording (.ts segment, .jpg snapshot) holds a 16-byte IV followed by its
// AES-CBC ciphertext with PKCS#7 padding, and is written decrypted under the same relative path in
// the destination root.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace GDVideoUtilities
{
    public static class VideoFolderDecryptor
    {
        /// <summary>
        /// A missing source, key file or an AES key that cannot be opened throws; a file that fails
        /// is counted in FilesFailed and told in Errors, and the others go on.
        /// </summary>
        public static FolderDecryptResult DecryptTree(FolderDecryptOptions options)
        {
            var result = new FolderDecryptResult();
            if (!Directory.Exists(options.SourceRoot))
                throw new DirectoryNotFoundException("Source root not found: " + options.SourceRoot);

            string sourceRoot = Path.GetFullPath(options.SourceRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            RSAParameters privateKey = RsaPem.ReadPrivateKey(options.PrivateKeyPemPath);
            string encryptedKeyPath = Path.Combine(sourceRoot, options.EncryptedAesKeyFileName);
            byte[] aesKey = RsaPem.Decrypt(privateKey, File.ReadAllBytes(encryptedKeyPath), options.PaddingMode);
            if (aesKey.Length != 16 && aesKey.Length != 24 && aesKey.Length != 32)
                throw new CryptographicException("The decrypted AES key has " + aesKey.Length + " bytes, not 16, 24 or 32.");
            result.Messages.Add("AES key decrypted (" + aesKey.Length * 8 + " bit) from " + encryptedKeyPath);

            Directory.CreateDirectory(options.DestinationRoot);
            if (options.SaveDecryptedAesKeyBin)
            {
                string keyBinPath = Path.Combine(options.DestinationRoot, options.DecryptedAesKeyFileName);
                File.WriteAllBytes(keyBinPath, aesKey);
                result.Messages.Add("AES key saved to " + keyBinPath);
            }

            // The list is taken before writing, so a destination inside the source is not read back.
            var files = Directory.GetFiles(sourceRoot, "*", options.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(f => options.FileExtensionsToDecrypt.Any(e => string.Equals(Path.GetExtension(f), e, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();

            foreach (string file in files)
            {
                string relative = file.Substring(sourceRoot.Length);
                string target = Path.Combine(options.DestinationRoot, relative);
                if (options.SkipExisting && File.Exists(target))
                {
                    result.FilesSkipped++;
                    result.Messages.Add("Skipped (exists): " + relative);
                    continue;
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    DecryptFile(aesKey, file, target);
                    result.FilesDecrypted++;
                    result.Messages.Add("Decrypted: " + relative);
                }
                catch (Exception ex)
                {
                    if (File.Exists(target))
                        File.Delete(target);
                    result.FilesFailed++;
                    result.Errors.Add(relative + ": " + ex.Message);
                }
            }
            return result;
        }

        static void DecryptFile(byte[] key, string sourcePath, string targetPath)
        {
            using (var input = File.OpenRead(sourcePath))
            {
                byte[] iv = new byte[16];
                if (input.Read(iv, 0, iv.Length) != iv.Length)
                    throw new CryptographicException("File is shorter than its IV.");
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = key;
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    using (var crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
                    using (var output = File.Create(targetPath))
                    {
                        crypto.CopyTo(output);
                    }
                }
            }
        }
    }
}
