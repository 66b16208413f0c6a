/*
 * Packs a list of MAC addresses into one Base64 text and back. ToBase64 writes each address as
 * text followed by a newline, adds one random 16-bit offset to every ASCII byte, and stores that
 * offset as the first word. FromBase64 reads the offset from the first word, undoes the shift and
 * splits the lines back into MAC objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Minolin.Core.SDK.Welnebex
{
    static class Extensions
    {
        /// <summary>
        /// ==> پیشوند برای تبدیل کلید های کاربر به رشته
        /// </summary>
        /// <param name="macs">شماره شبکه</param>
        public static string ToBase64(this IEnumerable<MAC> macs)
        {
            StringBuilder prvStr = new StringBuilder();
            foreach (var i in macs)
            {
                prvStr.Append(i.ToString());
                prvStr.Append("\n");
            }
            var bData = Encoding.ASCII.GetBytes(prvStr.ToString());

            // There is one word per byte plus a leading word for the offset. For one address, 17
            // characters and a newline give 18 bytes, 19 words and 38 bytes before Base64.
            ushort[] word = new ushort[bData.Length + 1];
            Random r = new Random((int)(DateTime.Now.Ticks & 0x7fffffff));
            ushort rnd = (ushort)((r.Next() % 65535) - 0x100);
            word[0] = rnd;
            for (int i = 0; i < bData.Length; i++)
            {
                // The sum is cast to ushort, so it wraps modulo 65536; subtracting the same offset
                // in FromBase64 restores the byte.
                word[i + 1] = (ushort)(bData[i] + rnd);
            }
            string Value = Convert.ToBase64String(word.
                SelectMany(n => BitConverter.GetBytes(n)).ToArray());
            return Value;
        }

        /// <summary>
        /// ==> پیشویند بازسازی کلید های کاربر از متن
        /// </summary>
        /// <param name="macs">متن کلید کدشده</param>
        public static IEnumerable<MAC> FromBase64(this string macs)
        {
            var bData = Convert.FromBase64String(macs);
            var word = new byte[bData.Length / 2];
            var random = BitConverter.ToUInt16(bData, 0);
            for (int i = 0; i < bData.Length / 2; i++)
            {
                // Word 0 holds the offset itself, so it becomes zero here and is skipped by
                // starting the text at index 1.
                word[i] = (byte)(BitConverter.ToUInt16(bData, i * 2) - random);
            }
            var bData1 = Encoding.ASCII.GetString(word,1,word.Length - 1);
            var splits = bData1.Split('\n');
            var result = new List<MAC>();
            foreach (var item in splits)
            {
                // The newline after the last address leaves an empty final piece, which is skipped
                // here.
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                result.Add((MAC)item);
            }
            return result;
        }
    }
}
