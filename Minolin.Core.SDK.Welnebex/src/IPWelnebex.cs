
/*
 * Holds an IPv4 address as four bytes in dotted order. It can be built from four bytes, a packed
 * 32-bit value or a dotted string, and read back as the IIP bytes, a packed uint or dotted text.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public class IPWelnebex : IIP
    {
        private byte prvNetOne;
        private byte prvNetTwo;
        private byte prvHostOne;
        private byte prvHostTwo;
        public IPWelnebex(byte netone, byte nettwo, byte hostone, byte hosttwo)
        {
            prvNetOne = netone;
            prvNetTwo = nettwo;
            prvHostOne = hostone;
            prvHostTwo = hosttwo;
        }
        /// <summary>
        /// The highest byte becomes the first octet: 0xC0A80001 gives 192.168.0.1.
        /// </summary>
        public IPWelnebex(uint ip)
        {
            prvNetOne = (byte)(ip >> 24);
            prvNetTwo = (byte)((ip >> 16) & 0xff);
            prvHostOne = (byte)((ip >> 8) & 0xff);
            prvHostTwo = (byte)(ip & 0xff);
        }
        /// <summary>
        /// Needs at least four dot-separated decimal parts: fewer throw IndexOutOfRangeException, a
        /// part outside 0..255 throws OverflowException, and parts after the fourth are ignored.
        /// </summary>
        public IPWelnebex(string ip)
        {
            string[] ips = ip.Split('.');
            prvNetOne = byte.Parse(ips[0]);
            prvNetTwo = byte.Parse(ips[1]);
            prvHostOne = byte.Parse(ips[2]);
            prvHostTwo = byte.Parse(ips[3]);
        }
        byte IIP.NetOne => prvNetOne;
        byte IIP.NetTwo => prvNetTwo;
        byte IIP.HostOne => prvHostOne;
        byte IIP.HostTwo => prvHostTwo;
        public uint IPAddress 
        { 
            get 
            {
                uint result = prvNetOne;
                result <<= 8;
                result |= prvNetTwo;
                result <<= 8;
                result |= prvHostOne;
                result <<= 8;
                result |= prvHostTwo;
                return result;
            } 
        }
        public override string ToString()
        {
            return $"{prvNetOne}.{prvNetTwo}.{prvHostOne}.{prvHostTwo}";
        }
        
    }
}
