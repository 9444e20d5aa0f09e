using System;

namespace VelviNex.BuildTool.Core.EventEngine
{
    /// <summary>
    /// Reversible substitution for rule text. Encrypt and Decrypt each rebuild the same table from
    /// Key, so both must keep Key and TableSize unchanged or stored rules will not round-trip.
    /// </summary>
    public static class RuleEncryption
    {
        private const string Key = "{00000000-0000-0000-0000-000000000000}";
        private const int TableSize = 127;


        #region Static code
        /// <summary>
        /// Any failure, including null input, yields null instead of an exception, so callers must
        /// check for null.
        /// </summary>
        public static string DecryptRuleText(string encryptedText)
        {
            try
            {
                return Decrypt(Key, encryptedText);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decrypt a string encrypted by the function: Encrypt().
        /// </summary>
        /// <param name="key">Secret key.</param>
        /// <param name="data">String to be decrypted.</param>
        /// <returns>As string.</returns>
        private static string Decrypt(string key, string data)
        {
            char[] translationTable = SetupTranslationTable(key);
            int keyLength = key.Length;
            char[] dataChars = data.ToCharArray();

            for (int i = 0; i < dataChars.Length; i++)
            {
                // 0x1E and 0x1F are what Encrypt writes for line feed and carriage return, outside
                // the shifted range, so line breaks survive.
                if (data[i] == 0x1E)
                {
                    dataChars[i] = '\n';
                }
                else if (data[i] == 0x1F)
                {
                    dataChars[i] = '\r';
                }
                else
                {
                    int ch = data[i];
                    // Subtracts exactly the shift Encrypt added for the same position, taken from
                    // the key character at i % keyLength.
                    ch -= ConvertCharHex(key[i % keyLength]);
                    // Undoes the 95 wrap in Encrypt, 95 being the width of 32..126; e.g. with
                    // shift 5, stored 34 gives 29, then 124.
                    if (ch < 32)
                    {
                        ch += 95;
                    }
                    // An index outside 0..126 throws here, which DecryptRuleText turns into null.
                    dataChars[i] = translationTable[ch];
                }
            }
            return new string(dataChars);
        }

        /// <summary>
        /// Returns null on any failure, including null input.
        /// </summary>
        public static string EncryptRuleText(string plainText)
        {
            try
            {
                return Encrypt(Key, plainText);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypt a string (or plaintext).
        /// </summary>
        /// <param name="key">Secret key.</param>
        /// <param name="data">String to be encrypted.</param>
        /// <returns>As string.</returns>
        private static string Encrypt(string key, string data)
        {
            char[] translationTable = SetupTranslationTable(key);
            int keyLength = key.Length;
            char[] dataChars = data.ToCharArray();

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == '\n')
                {
                    dataChars[i] = (char)0x1E;
                }
                else if (data[i] == '\r')
                {
                    dataChars[i] = (char)0x1F;
                }
                else
                {
                    int ch = FindIndex(translationTable, data[i]);
                    ch += ConvertCharHex(key[i % keyLength]);
                    // Wraps by 95 so output stays in 32..126; e.g. table index 124 with shift 5
                    // gives 129, stored as 34.
                    if (ch > (TableSize - 1))
                    {
                        ch -= 95;
                    }
                    dataChars[i] = (char)ch;
                }
            }
            return new string(dataChars);
        }

        /// <summary>
        /// Convert hex char to int.
        /// </summary>
        /// <param name="c">HEX character.</param>
        /// <returns></returns>
        private static int ConvertCharHex(char c)
        {
            // A..F give 10..15, digits 0..9 and '-' 0; any other character gives a value outside
            // 0..15.
            if (c > '9')
            {
                return c - 65 + 10;
            } // A...F
            if (c == '-')
            {
                return 0;
            }
            return c - 48; // 0...9
        }

        /// <summary>
        /// Find vacancy element in translation table.
        /// </summary>
        /// <param name="translationTable">Reference to translation table.</param>
        /// <returns></returns>
        private static int FindVacancy(char[] translationTable)
        {
            for (int i = 32; i < TableSize; i++)
            {
                if (translationTable[i] == 0)
                {
                    return i;
                }
            }
            // Reached only when 32..126 are all filled.
            return 0;
        }

        /// <summary>
        /// Find position of char in translation table or return 0 if not containing.
        /// </summary>
        /// <param name="translationTable">Reference to translation table.</param>
        /// <param name="c">Character to find.</param>
        /// <returns></returns>
        private static int FindIndex(char[] translationTable, char c)
        {
            for (int i = 32; i < TableSize; i++)
            {
                if (translationTable[i] == c)
                {
                    return i;
                }
            }
            // 0 means the character is not in 32..126 of the table.
            return 0;
        }

        /// <summary>
        /// Initialize a cipher table.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns></returns>
        private static char[] SetupTranslationTable(string key)
        {
            // The first loop places key-derived values, skipping control values and repeats; the
            // second adds every unused value in 32..126 in ascending order, so slots 32..126 hold
            // each of 32..126 exactly once, which is what lets Decrypt invert Encrypt.
            char[] translationTable = new char[TableSize];

            // cipher parameters
            int[] steps = new int[] { 8, 1, 7, 2, 9, 6, 3, 10, 4, 11, 5, 12 };

            // Marks each character value already placed in the table.
            bool[] progress = new bool[TableSize];

            /* Fill defined characters, also avoiding defined control characters
             * 32 (space) ... 126 (tilde).
             */
            int index = 32;
            for (int i = 0; i < steps.Length; i++)
            {
                for (int j = 0; j < key.Length; j++)
                {
                    // E.g. hex value 3 with step 8 at j = 5 gives (24 + 5) % 127 = 29, below 32,
                    // so it is skipped.
                    int ch = (ConvertCharHex(key[j]) * steps[i] + j) % TableSize;
                    if (ch > 31 && index < TableSize && !progress[ch])
                    {
                        translationTable[index++] = (char)ch;
                        progress[ch] = true;
                    }
                }
            }

            // fill undefined characters
            for (int i = 32; i < TableSize; i++)
            {
                if (!progress[i])
                {
                    translationTable[FindVacancy(translationTable)] = (char)i;
                }
            }
            return translationTable;
        }
        #endregion
    }
}
