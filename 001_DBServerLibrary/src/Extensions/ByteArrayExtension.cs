namespace DBServerLibrary.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Finds the UTF-8 bytes of a text pattern inside a byte array.
    /// </summary>
    public static class ByteArrayExtension {
        /// <summary>
        /// First position of the pattern at or after start, or -1 when there is none.
        /// </summary>
        public static int Index(this byte[] data, string pattern, int start) {
            var bytes = Encoding.UTF8.GetBytes(pattern);
            for (int i = Math.Max(start, 0); i <= data.Length - bytes.Length; i++) {
                int j = 0;
                while (j < bytes.Length && data[i + j] == bytes[j]) {
                    j++;
                }
                if (j == bytes.Length) {
                    return i;
                }
            }
            return -1;
        }

        public static IEnumerable<int> IndexOfAll(this byte[] data, string pattern) {
            var positions = new List<int>();
            for (int i = data.Index(pattern, 0); i >= 0; i = data.Index(pattern, i + 1)) {
                positions.Add(i);
            }
            return positions;
        }
    }
}
