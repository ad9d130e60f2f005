/*
 * Prepares save data for upload to Playfab and reads it back. Text is gzip-compressed and
 * Base64-encoded, and long strings are cut into fixed-size pieces stored under numbered keys.
 * Decompression falls back to the original text when the input is not compressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;

namespace Evrivik.RCTM.Utils
{
    public class SaveFileUtils
    {
        /// <summary>
        /// Maximum number of characters in each uploaded piece.
        /// </summary>
        public static readonly int MAX_PACKAGE_SIZE = 9500;
        public static readonly int MAX_NUM_PACKAGES_SUPPORTED = 10;

        /// <summary>
        /// Read buffer shared by all DecompressSaveFileString calls.
        /// </summary>
        private static byte[] buffer = new byte[4096];

        /// <summary>
        /// Compress with GZIP and convert to Base64
        /// </summary>
        public static string CompressSaveFileString(string input)
        {
            byte[] compressed = System.Text.Encoding.UTF8.GetBytes(input.Trim());

            using (var stream = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray so that its final block and
                // trailer are written; ToArray still works after the memory stream has been
                // closed.
                using (var gzip = new GZipStream(stream, CompressionMode.Compress, CompressionLevel.BestCompression))
                {
                    gzip.Write(compressed, 0, compressed.Length);
                }

                compressed = stream.ToArray();
            }

            return Convert.ToBase64String(compressed);
        }

        /// <summary>
        /// Decompress with GZIP from a Base64 string. If the input is not a valid compressed string, it will return the same input that was passed in.
        /// </summary>
        public static string DecompressSaveFileString(string input)
        {
            string savefile;
            try
            {
                byte[] compressed = Convert.FromBase64String(input.Trim());

                MemoryStream memStream = new MemoryStream(compressed);

                using (GZipStream gzip = new GZipStream(memStream, Ionic.Zlib.CompressionMode.Decompress, false))
                {
                    using (MemoryStream memStreamDecomp = new MemoryStream())
                    {
                        int count = 0;

                        while ((count = gzip.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            memStreamDecomp.Write(buffer, 0, count);
                        }

                        memStreamDecomp.Seek(0, System.IO.SeekOrigin.Begin);
                        StreamReader reader = new StreamReader(memStreamDecomp);
                        savefile = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Invalid Base64 throws FormatException and non-gzip bytes throw from the gzip
                // read; both cases end here.
                savefile = input;
            }

            return savefile;
        }

        public static bool IsStringCompressed(string input)
        {
            try
            {
                // Only checks that the trimmed text is non-empty Base64, not that it holds gzip
                // data; for example, plain text such as abcd decodes to three bytes and counts as
                // compressed.
                byte[] compressed = Convert.FromBase64String(input.Trim());
                if (compressed != null && compressed.Length > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Splits the string in small parts to be able to upload to Playfab
        /// </summary>
        public static List<string> SplitByLength(System.Text.StringBuilder str)
        {
            List<string> dataPackages = new List<string>();

            // For example, 20000 characters give pieces of 9500, 9500 and 1000; an empty builder
            // gives an empty list.
            for (int i = 0; i < str.Length; i += MAX_PACKAGE_SIZE)
            {
                dataPackages.Add(str.ToString(i, Math.Min(MAX_PACKAGE_SIZE, str.Length - i)));
            }

            return dataPackages;
        }

        public static int AddPackagesToDictionary(Dictionary<string, string> dictionary, System.Text.StringBuilder key, System.Text.StringBuilder str, int maxNumPackagesSupported, bool appendNumKeyIntoData)
        {
            List<string> dataPackages = SplitByLength(str);

            // Nothing is written when the count reaches the limit, so a limit of 10 allows at most
            // 9 pieces; the count is returned either way so the caller can detect this.
            if (dataPackages.Count < maxNumPackagesSupported)
            {
                string keyStr = key.ToString();

                if (appendNumKeyIntoData)
                {
                    // Prefixes the piece count to the first piece, so with 3 pieces its data
                    // becomes 3 followed by the original text, making it longer than
                    // MAX_PACKAGE_SIZE.
                    dataPackages[0] = dataPackages.Count + dataPackages[0];
                }

                for (int i = 0; i < dataPackages.Count; ++i)
                {
                    // Keys are the base key followed by the index, such as save0, save1 and save2.
                    string indexedKeyStr = keyStr + i;

                    if (!dictionary.ContainsKey(indexedKeyStr))
                    {
                        dictionary.Add(indexedKeyStr, string.Empty);
                    }

                    dictionary[indexedKeyStr] = dataPackages[i];
                }
            }

            return dataPackages.Count;
        }
    }
}
