/*
 * Produces MD5 digests as hex strings from a file stream, a byte array or a UTF-8 string. Each
 * overload hashes its input with MD5CryptoServiceProvider and writes one two-character hex pair
 * per digest byte, giving 32 characters. The stream overload writes uppercase hex and the other
 * two write lowercase, so results compare equal only when they come from overloads of the same
 * case. Errors are written to debug output and rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Teldetia.Client
{
    class Hashes
    {
        /// <summary>
        /// Hashes from the stream's current position to its end. It closes the stream on both
        /// success and failure, so the caller gives up ownership of it.
        /// </summary>
        public static string MD5(FileStream fileStream)
        {
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(fileStream);
                fileStream.Close();
                StringBuilder result = new StringBuilder();
                foreach (byte b in hash)
                {
                    // X2 pads and uppercases each byte, so 0x0A becomes "0A".
                    result.Append(String.Format("{0:X2}", b));
                }
                return result.ToString();
            }
            catch (Exception ex)
            {
                fileStream.Close();
                Debug.WriteLine(ex.Message, "Hashes");
                throw;
            }
        }

        public static string MD5(byte[] fileStream)
        {
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(fileStream);
                StringBuilder result = new StringBuilder();
                foreach (byte b in hash)
                {
                    // Manual padding keeps each pair two characters wide: 0x0A gives "0a" and 0xFF
                    // gives "ff".
                    if (b < 16)
                        result.Append("0" + b.ToString("x"));
                    else
                        result.Append(b.ToString("x"));
                }
                return result.ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message, "Hashes");
                throw;
            }

        }
        public static string MD5(string fileString)
        {
            // Encoding happens before the try block, so a null string throws here without the
            // debug message.
            byte[] message = Encoding.UTF8.GetBytes(fileString);
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(message);
                StringBuilder result = new StringBuilder();
                foreach (byte b in hash)
                {
                    if (b < 16)
                        result.Append("0" + b.ToString("x"));
                    else
                        result.Append(b.ToString("x"));
                }
                return result.ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message, "Hashes");
                throw;
            }

        }
    }
}
