/*
 * Hashes a file's contents with MD5 or SHA-1 and returns the digest as uppercase hexadecimal with
 * no separators.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Transmitter
{
  static class Utilities
  {
    public static string ComputeMD5Hash(object filePath)
    {
      using (var fs = new FileStream((string)filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (var md5 = new MD5CryptoServiceProvider()) {
        md5.ComputeHash(fs);
        return BitConverter.ToString(md5.Hash).Replace("-", "").ToUpper();
      }
    }

    public static string ComputeSHA1Hash(object filePath)
    {
      using (var fs = new FileStream((string)filePath, FileMode.Open, FileAccess.Read))
      using (var sha = new SHA1CryptoServiceProvider()) {
        sha.ComputeHash(fs);
        // Removing the dashes BitConverter inserts turns SHA-1's 20 bytes into 40 characters.
        return BitConverter.ToString(sha.Hash).Replace("-", "").ToUpper();
      }
    }
  }
}
