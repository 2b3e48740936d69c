/*
 * Keeps the serialized tokens in one file encrypted with Windows DPAPI at current-user scope, so
 * decrypting needs the same Windows user account. Save encrypts and writes the file, Load decrypts
 * it, and Clear deletes it. A file that fails to decrypt is deleted and reported as empty.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace BrataTo.Auth
{
    /// <summary>
    /// WindowsToken storage using DPAPI to encrypt the the token.
    /// </summary>
    public class WindowsTokenStorage : ITokenStorage
    {
        public WindowsTokenStorage(string filePath)
        {
            FilePath = filePath;
            // Creates the parent folder up front, so Save can write the file without checking.
            if (!Directory.Exists(Path.GetDirectoryName(FilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            }
        }

        public string FilePath { get; }

        public async Task<string> Load()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return null;
                }

                var encryptedData = File.ReadAllBytes(FilePath);
                // No extra entropy is passed, and decryption throws CryptographicException for
                // another user's file or corrupted bytes.
                var decryptedData = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
                await Task.CompletedTask;
                return Encoding.UTF8.GetString(decryptedData);
            }
            catch (CryptographicException)
            {
                // An undecryptable file is deleted, so callers see the same null as when no file
                // exists, and the next Save starts fresh.
                await Clear();
                return null;
            }
            
        }

        public Task Save(string tokenInfo)
        {
            var data = Encoding.UTF8.GetBytes(tokenInfo);
            var encryptedData = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);

            // WriteAllBytes replaces any earlier file content as a whole.
            File.WriteAllBytes(FilePath, encryptedData);
            return Task.CompletedTask;
        }

        public Task Clear()
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            return Task.CompletedTask;
        }
    }

}
