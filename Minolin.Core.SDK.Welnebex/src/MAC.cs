/*
 * Holds a six-byte network hardware address both as bytes and as one 48-bit number, with byte 0 in
 * the highest bits. The byte indexer and FromString keep the two forms in step. Equality, hashing
 * and ordering use only the number, while ToString uses only the bytes. The implicit conversions
 * to and from string go through FromString and ToString.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// ==> آدرس دسترسی شبکه
    /// </summary>
    public class MAC : IComparable<MAC>
    {
        byte[] prvMacBytes;
        /// <summary>
        /// This is the big-endian form of the six bytes, so 01-02-03-04-05-06 is stored as
        /// 0x010203040506.
        /// </summary>
        long prvMacNumber;

        /// <summary>
        /// ==> آدرس دسترسی شبکه
        /// </summary>
        public MAC()
        {
            prvMacBytes = new byte[6];
        }

        /// <summary>
        /// ==> گیرنده و ذخیره یک بایت از آدرس شبکه
        /// </summary>
        /// <param name="Index">ایندکس بایت</param>
        public byte? this[int Index]
        {
            get
            {
                if (Index >= 0 && Index < 6)
                {
                    return prvMacBytes[Index];
                }
                return null;
            }

            // Out-of-range indexes and null values are ignored. Otherwise that byte's eight bits
            // in the number are masked out and replaced: for Index 0 the shift is 40 bits, and for
            // Index 5 there is none.
            set
            {
                if (Index >= 0 && Index < 6 && value != null)
                {
                    prvMacBytes[Index] = value.Value;
                    long prvValue = (long)value;
                    long prvMask = 0xff;
                    prvValue <<= (5 - Index) * 8;
                    prvMask <<= (5 - Index) * 8;
                    prvMacNumber = (prvMacNumber & ~prvMask) | (prvValue);
                }
            }
        }

        /// <summary>
        /// ==> پیمایش آدرس شبکه از متن
        /// </summary>
        /// <param name="mac">متن شبکه</param>
        public static MAC FromString(string mac)
        {
            // The pattern is not anchored, so the first run of six hex pairs anywhere in the text
            // is used, with optional spaces around each separator.
            Regex prvRegex = new Regex("(?<P1>[0-9,A-F,a-f]{2})\\s*[-,_,\\*]\\s*" +
                    "(?<P2>[0-9,A-F,a-f]{2})\\s*[-,_,\\*]\\s*" +
                    "(?<P3>[0-9,A-F,a-f]{2})\\s*[-,_,\\*]\\s*" +
                    "(?<P4>[0-9,A-F,a-f]{2})\\s*[-,_,\\*]\\s*" +
                    "(?<P5>[0-9,A-F,a-f]{2})\\s*[-,_,\\*]\\s*" +
                    "(?<P6>[0-9,A-F,a-f]{2})", RegexOptions.Compiled);
            Match match = prvRegex.Match(mac);
            if (match.Success)
            {
                MAC prvMac = new MAC();
                for (int i = 0; i < 6; i++)
                {
                    byte prvByte = byte.Parse(match.Groups[$"P{i + 1}"].Value,
                        System.Globalization.NumberStyles.HexNumber);
                    prvMac.prvMacBytes[i] = prvByte;
                    // Shifting the number left before or-ing in each byte puts the first pair in
                    // the highest byte, matching the indexer's layout.
                    prvMac.prvMacNumber <<= 8;
                    prvMac.prvMacNumber |= prvByte;
                }
                return prvMac;

            }
            else
                return null;
        }

        /// <summary>
        /// ==> متن آدرس دسترسی شبکه
        /// </summary>
        public override string ToString()
        {
            // The output is always uppercase two-digit hex joined by dashes, a form FromString
            // accepts, so the text round-trips.
            return $"{prvMacBytes[0]:X2}-{prvMacBytes[1]:X2}"
                + $"-{prvMacBytes[2]:X2}-{prvMacBytes[3]:X2}"
                + $"-{prvMacBytes[4]:X2}-{prvMacBytes[5]:X2}";
        }


        /// <summary>
        /// ==> مساوات چند آدرس دسترسی شبکه
        /// </summary>
        public override bool Equals(object obj)
        {
            // Anything that is not a MAC goes to object's reference equality.
            if (obj is MAC)
            {
                MAC mac = (MAC)obj;
                if (mac == null)
                    return false;
                return mac.prvMacNumber == this.prvMacNumber;
            }
            else
                return base.Equals(obj);

        }
        public bool Equals(MAC mac)
        {
            if (mac == null)
                return false;
            return mac.prvMacNumber == this.prvMacNumber;
        }
        public override int GetHashCode()
        {
            return prvMacNumber.GetHashCode();
        }

        /// <summary>
        /// A null or non-MAC argument compares as equal (0) rather than before or after.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is MAC)
            {
                MAC mac = (MAC)obj;
                if (mac == null)
                    return 0;
                return this.prvMacNumber.CompareTo(mac.prvMacNumber);
            }
            else
                return 0;
        }

        public int CompareTo(MAC other)
        {
            if (other == null)
                return 0;
            return this.prvMacNumber.CompareTo(other.prvMacNumber);
        }

        /// <summary>
        /// ==> مبدل ضمنی آدرس دسترسی از متن
        /// </summary>
        /// <param name="n">آدرس شبکه</param>
        public static implicit operator MAC(string n)
        {
            // Returns null when the text holds no address.
            return MAC.FromString(n);
        }

        /// <summary>
        /// ==> مبدل ضمنی آدرس دسترسی به متن
        /// </summary>
        /// <param name="n">آدرس شبکه</param>
        public static implicit operator string(MAC n)
        {
            return n.ToString();
        }
    }
}
