// Stand-in for the video utilities library, which no package registry here serves: the options and
// the result of VideoFolderDecryptor.DecryptTree, as the video plugin's decrypt form fills and reads them.
using System.Collections.Generic;

namespace GDVideoUtilities
{
    /// <summary>Padding with which the camera encrypted the AES key under the user's public key.</summary>
    public enum RsaPaddingMode
    {
        Pkcs1,
        OaepSha1,
        OaepSha256
    }

    public class FolderDecryptOptions
    {
        public string SourceRoot { get; set; }
        public string DestinationRoot { get; set; }
        public string PrivateKeyPemPath { get; set; }
        /// <summary>Name of the RSA-encrypted AES key file that lies in SourceRoot.</summary>
        public string EncryptedAesKeyFileName { get; set; } = "aeskey.enc";
        public string[] FileExtensionsToDecrypt { get; set; } = new[] { ".ts", ".jpg", ".jpeg" };
        public bool Recursive { get; set; } = true;
        public bool SkipExisting { get; set; } = true;
        public RsaPaddingMode PaddingMode { get; set; } = RsaPaddingMode.Pkcs1;
        /// <summary>When set, the plain AES key is written to DestinationRoot under DecryptedAesKeyFileName.</summary>
        public bool SaveDecryptedAesKeyBin { get; set; }
        public string DecryptedAesKeyFileName { get; set; } = "aeskey.bin";
    }

    public class FolderDecryptResult
    {
        public List<string> Messages { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();
        public int FilesDecrypted { get; set; }
        public int FilesSkipped { get; set; }
        public int FilesFailed { get; set; }
    }
}
