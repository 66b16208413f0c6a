/*
 * Builds and parses the header of a WebSocket frame. Byte _One carries FIN, RSV1–3 and the opcode.
 * Byte _Two carries the mask bit and a 7-bit length code, where 126 or 127 means a 2- or 8-byte
 * big-endian length follows, then an optional 4-byte mask. Outgoing headers are set through the
 * properties and CreateMask, then written out by the implicit byte[] conversion. Incoming bytes
 * are first tested with IsCompleteHeader and then turned into a header by the reverse conversion.
 */
using System.Security.Cryptography;

namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal class WebSocketMessageHeader
    {
        /// <summary>
        /// First wire byte: 0x80 is FIN, 0x40/0x20/0x10 are RSV1–3, and the low four bits are the
        /// opcode.
        /// </summary>
        byte _One;
        /// <summary>
        /// Second wire byte: 0x80 is the mask bit, and the low seven bits hold the length or the
        /// 126/127 marker.
        /// </summary>
        byte _Two;
        byte[]? _Mask;
        /// <summary>
        /// Bytes the header takes on the wire: 2, 4 or 10, plus 4 when masked.
        /// </summary>
        byte _HeaderLength;
        UInt64 _Length;
        /// <summary>
        /// Records the length encoding: Byte means the length is in _Two, UInt16 adds two bytes and
        /// UInt64 adds eight.
        /// </summary>
        TypeCode _LengthType;
        public bool FinalFragment
        {
            get { return (_One & 0x80) == 0x80; }
            set
            {
                // Each flag setter sets or clears only its own bit with a single-bit mask, leaving
                // the other flags and the opcode unchanged.
                if (value)
                    _One |= 0x80;
                else
                    _One &= 0x7F;
            }
        }
        public bool RSV1
        {
            get { return (_One & 0x40) == 0x40; }
            set
            {
                if (value)
                    _One |= 0x40;
                else
                    _One &= 0xBF;
            }
        }
        public bool RSV2
        {
            get { return (_One & 0x20) == 0x20; }
            set
            {
                if (value)
                    _One |= 0x20;
                else
                    _One &= 0xDF;
            }
        }
        public bool RSV3
        {
            get { return (_One & 0x10) == 0x10; }
            set
            {
                if (value)
                    _One |= 0x10;
                else
                    _One &= 0xEF;
            }
        }

        public WebSocketDataType OpCode
        {
            get { return (WebSocketDataType)(_One & 0x0F); }
            // Keeps the top four flag bits and ORs the opcode into the low four, so the value must
            // fit in four bits.
            set { _One = (byte)((_One & 0xF0) | (byte)value); }
        }
        public bool IsMask => (_Two & 0x80) == 0x80;
        public byte[]? Mask => _Mask;
        public byte HeaderLength => _HeaderLength;
        public TypeCode LengthType => _LengthType;

        public UInt64 PayloadLength
        {
            get { return _Length; }
            set
            {
                // The code is ORed into _Two without clearing earlier bits, so set the length once
                // while the low seven bits are still zero. Examples: 100 gives code 100 and a
                // 2-byte header; 1000 gives code 126 and a 4-byte header; 70000 gives code 127 and
                // a 10-byte header. Either order with CreateMask yields the same header length.
                if (value < 126)
                {
                    _Two |= (byte)value;
                    _HeaderLength = (byte)((IsMask ? 4 : 0) + 2);
                    _LengthType = TypeCode.Byte;
                }
                else if (value < 32767)
                {
                    // Reached for 126 through 32766; 32767 and above take the 8-byte branch.
                    _Two |= 126;
                    _HeaderLength = (byte)((IsMask ? 4 : 0) + 4);
                    _LengthType = TypeCode.UInt16;
                }
                else
                {
                    _Two |= 127;
                    _HeaderLength = (byte)((IsMask ? 4 : 0) + 10);
                    _LengthType = TypeCode.UInt64;
                }
                _Length = value;
            }
        }
        /// <summary>
        /// Whole frame size: for example, a 100-byte payload with a masked 6-byte header gives 106.
        /// </summary>
        public UInt64 TotalLength => _Length + _HeaderLength;
        /// <summary>
        /// Only the caller updates this counter as bytes arrive; nothing in this class changes it.
        /// </summary>
        public UInt64 ReceiveLength { get; set; }
        /// <summary>
        /// TotalLength minus ReceiveLength. It is unsigned, so it wraps to a huge value if more
        /// than TotalLength has been recorded.
        /// </summary>
        public UInt64 ReceiveLengthLeft => (_Length + _HeaderLength) - ReceiveLength;

        /// <summary>
        /// Sets the mask bit and draws four bytes from the cryptographic RandomNumberGenerator;
        /// GetInt32(0, 256) yields 0–255 per byte.
        /// </summary>
        public void CreateMask()
        {
            // The header grows only on the first call, so a second call swaps the key without
            // counting its four bytes twice.
            if (!IsMask)
            {
                _HeaderLength += 4;
            }

            _Two |= 0x80;
            UInt16 i = 0;
            _Mask = new byte[4];
            while (i < 4)
            {
                _Mask[i] = (Byte)RandomNumberGenerator.GetInt32(0, 256);
                i++;
            }
        }

        /// <summary>
        /// Writes _One, _Two, then the extended length most significant byte first, then the mask.
        /// On a little-endian machine BitConverter puts the low byte at index 0, so 1000 (0x03E8)
        /// is written as 0x03, 0xE8.
        /// </summary>
        public static implicit operator Byte[](WebSocketMessageHeader header)
        {
            // The buffer size comes from HeaderLength, so HeaderLength and the written fields must
            // agree.
            byte[] buffer = new byte[header.HeaderLength];
            int index = 0;
            buffer[index++] = header._One;
            buffer[index++] = header._Two;
            byte[] lengthBuffer = BitConverter.GetBytes(header._Length);
            // The Byte case adds nothing, since the length already sits in _Two.
            switch (header._LengthType)
            {
                case TypeCode.UInt16:
                    buffer[index++] = lengthBuffer[1];
                    buffer[index++] = lengthBuffer[0];
                    break;
                case TypeCode.UInt64:
                    buffer[index++] = lengthBuffer[7];
                    buffer[index++] = lengthBuffer[6];
                    buffer[index++] = lengthBuffer[5];
                    buffer[index++] = lengthBuffer[4];
                    buffer[index++] = lengthBuffer[3];
                    buffer[index++] = lengthBuffer[2];
                    buffer[index++] = lengthBuffer[1];
                    buffer[index++] = lengthBuffer[0];
                    break;
            }
            if (header.IsMask && header.Mask != null)
            {
                buffer[index++] = header.Mask[0];
                buffer[index++] = header.Mask[1];
                buffer[index++] = header.Mask[2];
                buffer[index++] = header.Mask[3];
            }

            return buffer;
        }
        /// <summary>
        /// Defaults to 0x81, which is FIN set with the Text opcode: unmasked, zero length and a
        /// 2-byte header.
        /// </summary>
        public WebSocketMessageHeader()
        {
            _One = 0x81;
            _Two = 0;
            _Mask = null;
            _HeaderLength = 2;
            _Length = 0;
            _LengthType = TypeCode.Byte;
        }
        /// <summary>
        /// Reads a header from the start of the array, which must already hold the whole header
        /// (see IsCompleteHeader); otherwise indexing past its end throws.
        /// </summary>
        public static implicit operator WebSocketMessageHeader(Byte[] header)
        {
            WebSocketMessageHeader temp = new WebSocketMessageHeader();
            temp._One = header[0];
            temp._Two = header[1];
            byte len = (byte)(temp._Two & 127);
            if (len == 127)
            {
                // Reverses bytes 2–9 into little-endian order, so 00 00 00 00 00 01 11 70 reads as
                // 70000.
                byte[] b = new byte[8] { header[9], header[8], header[7], header[6], header[5], header[4], header[3], header[2] };
                temp._HeaderLength = (byte)(temp.IsMask ? 14 : 10);
                temp._Length = BitConverter.ToUInt64(b, 0);
                temp._LengthType = TypeCode.UInt64;
            }
            else if (len == 126)
            {
                byte[] b = new byte[2] { header[3], header[2] };
                temp._HeaderLength = (byte)(temp.IsMask ? 8 : 4);
                temp._Length = BitConverter.ToUInt16(b, 0);
                temp._LengthType = TypeCode.UInt16;
            }
            else
            {
                temp._HeaderLength = (byte)(temp.IsMask ? 6 : 2);
                temp._Length = len;
                temp._LengthType = TypeCode.Byte;
            }
            if (temp.IsMask)
            {
                temp._Mask = new Byte[4];
                // The mask is the last four header bytes, starting at offset 2, 4 or 10.
                Array.Copy(header, temp._HeaderLength - 4, temp._Mask, 0, 4);
            }

            return temp;
        }

        /// <summary>
        /// Multi-line text of every field. Mask bytes are shown only when masked, as uppercase hex
        /// without padding, such as 0xA,0x1F.
        /// </summary>
        public override string ToString()
        {
            string masks = string.Empty;
            bool first = true;
            if (_Mask != null && IsMask)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (first)
                        masks += "0x" + _Mask[i].ToString("X");
                    else
                        masks += ",0x" + _Mask[i].ToString("X");
                    first = false;
                }
            }

            return $"FinalFragment : {FinalFragment}\r\nRSV1 : {RSV1}\r\nRSV2 : {RSV2}\r\nRSV3 : {RSV3}\r\nOpCode : {OpCode}\r\nIsMask : {IsMask}\r\n" +
                   $"Mask : {{ {masks} }}\r\nHeader Length : {_HeaderLength}\r\nPayload Length : {_Length}\r\nTotal Length : {TotalLength}";
        }

        /// <summary>
        /// Returns false while a partial buffer still needs bytes, and true once the full header is
        /// present; it never throws on a short array.
        /// </summary>
        public static bool IsCompleteHeader(Byte[]? header)
        {
            WebSocketMessageHeader temp = new WebSocketMessageHeader();
            if (header == null || header.Length == 0)
            {
                return false;
            }

            temp._One = header[0];
            if (header.Length < 2) // Need More Bytes
            {
                return false;
            }

            temp._Two = header[1];
            byte len = (byte)(temp._Two & 127);
            // Code 127 needs 10 bytes and 126 needs 4 before anything else is read; unmasked
            // headers are complete at that point.
            if (len == 127)
            {
                if (header.Length < 10) // Need More Bytes
                {
                    return false;
                }

                temp._HeaderLength = (byte)(temp.IsMask ? 14 : 10);
            }
            else if (len == 126)
            {
                if (header.Length < 4) // Need More Bytes
                {
                    return false;
                }

                temp._HeaderLength = (byte)(temp.IsMask ? 8 : 4);
            }
            else
            {
                temp._HeaderLength = (byte)(temp.IsMask ? 6 : 2);
            }

            // Masked headers need four more bytes than the unmasked length computed above.
            if (temp.IsMask)
            {
                if (header.Length < temp._HeaderLength) // Need More Bytes
                {
                    return false;
                }

                temp._Mask = new Byte[4];
                Array.Copy(header, temp._HeaderLength - 4, temp._Mask, 0, 4);
            }

            return true;
        }

        /// <summary>
        /// Here size is how many bytes of the buffer are actually filled, for when a larger receive
        /// buffer is passed; the extended length and the mask must both be within size.
        /// </summary>
        public static bool IsCompleteHeader(Byte[]? header, int size)
        {
            // The usable byte count is the smaller of header.Length and size. For example, a
            // 1024-byte receive buffer with size 3 and length code 126 gives false, since 4 bytes
            // are needed.
            WebSocketMessageHeader temp = new WebSocketMessageHeader();
            if (header == null || header.Length == 0 || size == 0)
            {
                return false;
            }

            temp._One = header[0];
            if (header.Length < 2 || size < 2) // Need More Bytes
            {
                return false;
            }

            temp._Two = header[1];
            byte len = (byte)(temp._Two & 127);
            // The header length is worked out from the first two bytes alone, then checked once
            // against both limits.
            if (len == 127)
            {
                temp._HeaderLength = (byte)(temp.IsMask ? 14 : 10);
            }
            else if (len == 126)
            {
                temp._HeaderLength = (byte)(temp.IsMask ? 8 : 4);
            }
            else
            {
                temp._HeaderLength = (byte)(temp.IsMask ? 6 : 2);
            }
            if (header.Length < temp._HeaderLength || size < temp._HeaderLength) // Need More Bytes
            {
                return false;
            }

            if (temp.IsMask)
            {
                temp._Mask = new Byte[4];
                Array.Copy(header, temp._HeaderLength - 4, temp._Mask, 0, 4);
            }

            return true;
        }

    }
}
