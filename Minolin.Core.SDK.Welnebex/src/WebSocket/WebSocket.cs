/*
 * Sends and receives WebSocket protocol version 13 frames over an already connected Socket,
 * awaiting the socket's Begin/End calls through CTask. ReceiveAsync loops over reads and feeds
 * each chunk to DecodingVersion13. That method parses the frame header into _MessageHeader on the
 * first chunk and unmasks the payload bytes, and the header stays set across reads until the frame
 * is complete. Bytes past the current frame, or an incomplete header, are parked in
 * _OtherMessageData and joined with the next read. Pings get a pong, a close frame or an empty
 * read ends the loop, and SendAsync frames outgoing data with EncodingVersion13.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal class WebSocket
    {
        /// <summary>
        /// This is the size of each socket read. A frame larger than this arrives over several loop
        /// iterations and is assembled into a result sized from the header's PayloadLength.
        /// </summary>
        private const int BUFFER_LENGTH = 5 * 1024;
        private readonly Socket _Socket;
        private readonly byte _Version;
        /// <summary>
        /// Holds the header of the frame currently being received, including its ReceiveLength
        /// progress counter. It is null between frames, set by DecodingVersion13 once a complete
        /// header is buffered, and cleared when a data frame completes or a ping is answered.
        /// </summary>
        private WebSocketMessageHeader _MessageHeader;
        /// <summary>
        /// Holds bytes already read but not yet processed: either the tail past the end of the
        /// previous frame or a header that was still incomplete. The next loop iteration uses them
        /// before reading the socket again.
        /// </summary>
        private byte[] _OtherMessageData;
        /// <summary>
        /// Refreshed when a data frame completes, when a chunk decodes to nothing, or after a pong
        /// has been sent; it is exposed read-only through LastTimeSocketCheck.
        /// </summary>
        public DateTime _LastTimeSocketCheck;
        public event SystemLog OnLogSystem;

        /// <summary>
        /// The connection starts in the Open state. The version is only checked when sending or
        /// receiving, and anything other than 13 throws there.
        /// </summary>
        public WebSocket(Socket socket, string key, byte version)
        {
            Key = key;
            _Socket = socket;
            _Version = version;
            State = WebSocketState.Open;
            _MessageHeader = null;
            _OtherMessageData = null;
            OnLogSystem = null;
        }
        /// <summary>
        /// Returns the payload of the next complete text or binary frame and handles control frames
        /// along the way. It returns null when the socket is not connected, when the peer sends a
        /// close frame, or when a read yields nothing.
        /// </summary>
        public async Task<byte[]> ReceiveAsync()
        {
            OnLogSystem?.Invoke($"ReceiveAsync start {Key}", SystemLogType.Info);
            byte[] result = null;
            var Buffer = new byte[BUFFER_LENGTH];
            do
            {
                // A split can leave Buffer as a shorter array, so a full-size one is allocated
                // again before the next read.
                if (Buffer.Length < BUFFER_LENGTH)
                {
                    Buffer = new byte[BUFFER_LENGTH];
                }
                // Null marks a failed read, because EndReceive's exception is swallowed in the
                // callback. Both null and 0 later send the loop to Close(false).
                int? Size = 0;
                if (_OtherMessageData == null)
                {
                    OnLogSystem?.Invoke($"ReceiveAsync Internal ReceiveAsync start  {Key}", SystemLogType.Info);
                    CTask<int?> cTaskReceive = new CTask<int?>(n =>
                    {
                        OnLogSystem?.Invoke($"ReceiveAsync Internal ReceiveAsync resturn  {Key}", SystemLogType.Info);
                        int? s = null;
                        try
                        {
                            // AsyncState is the socket passed as the state argument of
                            // BeginReceive.
                            s = (n.AsyncState as Socket)?.EndReceive(n);
                        }
                        catch (Exception)
                        { }
                        return s;
                    });
                    if (_Socket.Connected)
                    {
                        _Socket.BeginReceive(Buffer, 0, BUFFER_LENGTH, SocketFlags.None,
                            cTaskReceive.AsyncCallback, _Socket);
                        Size = await cTaskReceive;
                    }
                    else
                    {
                        // A socket that is no longer connected ends the receive with null, without
                        // changing State.
                        return null;
                    }

                    if (Size != null && Size == 0)
                    {
                        OnLogSystem?.Invoke($"Receive WebSocket {Key} Size Zero", SystemLogType.Info);
                    }
                }
                else
                {
                    OnLogSystem?.Invoke($"OtherMessageData Join  {Key}", SystemLogType.Info);
                    // Leftover bytes are handled in one of three ways. A whole buffered frame is
                    // processed without reading, a buffered header whose frame is incomplete is
                    // joined with a new read, and an incomplete header is also joined with a new
                    // read.
                    if (WebSocketMessageHeader.IsCompleteHeader(_OtherMessageData))
                    {
                        WebSocketMessageHeader socketMessageHeader = _OtherMessageData;
                        // The leftover already holds the whole frame, for example a TotalLength of
                        // 10 within 30 leftover bytes, so no socket read happens in this
                        // iteration.
                        if ((int)socketMessageHeader.TotalLength <= _OtherMessageData.Length)
                        {
                            OnLogSystem?.Invoke($"OtherMessageData - 1 Part Receive {Key} OtherMessageData Length:{_OtherMessageData.Length} TotalLength:{socketMessageHeader.TotalLength}", SystemLogType.Info);
                            if (_OtherMessageData.Length > Buffer.Length)
                            {
                                Buffer = new byte[_OtherMessageData.Length];
                            }
                            Array.Copy(_OtherMessageData, 0, Buffer, 0, _OtherMessageData.Length);
                            Size = _OtherMessageData.Length;
                            // In that example the 20 bytes after the frame become the new
                            // leftover, while Size still covers all 30 bytes. The data and ping
                            // branches below recompute the same tail from TotalLength.
                            if ((int)socketMessageHeader.TotalLength != _OtherMessageData.Length)
                            {
                                _OtherMessageData = new byte[_OtherMessageData.Length - (int)socketMessageHeader.TotalLength];
                                Array.Copy(Buffer, (int)socketMessageHeader.TotalLength, _OtherMessageData, 0, (Size.Value - (int)socketMessageHeader.TotalLength));
                            }
                            else
                            {
                                _OtherMessageData = null;
                            }
                            OnLogSystem?.Invoke($"OtherMessageData - 1  Part Copy {Key}", SystemLogType.Info);
                        }
                        else
                        {
                            CTask<int?> cTaskReceive = new CTask<int?>(n =>
                                {
                                    int? s = null;
                                    try
                                    {
                                        s = (n.AsyncState as Socket)?.EndReceive(n);
                                    }
                                    catch (Exception)
                                    { }
                                    return s;
                                });
                            if (_Socket.Connected)
                            {
                                _Socket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None,
                                    cTaskReceive.AsyncCallback, _Socket);
                                Size = await cTaskReceive;
                            }
                            else
                            {
                                return null;
                            }

                            if (Size != null && Size == 0)
                            {
                                OnLogSystem?.Invoke($"Receive WebSocket {Key} Size Zero", SystemLogType.Info);
                            }


                            if (Size != null)
                            {
                                OnLogSystem?.Invoke($"OtherMessageData - 1 Join Receive {Key} Size:{Size.Value} OtherMessageData Length:{_OtherMessageData.Length}", SystemLogType.Info);
                                // The new bytes are appended after the leftover, so the frame
                                // header stays at offset 0 for decoding. For example, 3 leftover
                                // bytes plus a 100-byte read give a 103-byte Buffer. On a failed
                                // read the leftover is kept, and the null Size leads to
                                // Close(false).
                                byte[] bufferJoin = new byte[Size.Value + _OtherMessageData.Length];
                                Array.Copy(_OtherMessageData, 0, bufferJoin, 0, _OtherMessageData.Length);
                                Array.Copy(Buffer, 0, bufferJoin, _OtherMessageData.Length, Size.Value);
                                Size = bufferJoin.Length;
                                Buffer = bufferJoin;
                                _OtherMessageData = null;
                                OnLogSystem?.Invoke($"OtherMessageData - 1  Join Copy {Key}", SystemLogType.Info);
                            }
                        }

                    }
                    else
                    {
                        // The leftover does not yet hold a full header, so more bytes are read and
                        // joined in the same way.
                        CTask<int?> cTaskReceive = new CTask<int?>(n =>
                        {
                            int? s = null;
                            try
                            {
                                s = (n.AsyncState as Socket)?.EndReceive(n);
                            }
                            catch (Exception)
                            { }
                            return s;
                        });
                        if (_Socket.Connected)
                        {
                            _Socket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None,
                                cTaskReceive.AsyncCallback, _Socket);
                            Size = await cTaskReceive;
                        }
                        else
                        {
                            return null;
                        }

                        if (Size != null && Size == 0)
                        {
                            OnLogSystem?.Invoke($"Receive WebSocket {Key} Size Zero", SystemLogType.Info);
                        }

                        if (Size != null)
                        {
                            OnLogSystem?.Invoke($"OtherMessageData Join Receive {Key} Size:{Size.Value} OtherMessageData Length:{_OtherMessageData.Length}", SystemLogType.Info);
                            byte[] bufferJoin = new byte[Size.Value + _OtherMessageData.Length];
                            Array.Copy(_OtherMessageData, 0, bufferJoin, 0, _OtherMessageData.Length);
                            Array.Copy(Buffer, 0, bufferJoin, _OtherMessageData.Length, Size.Value);
                            Size = bufferJoin.Length;
                            Buffer = bufferJoin;
                            _OtherMessageData = null;
                            OnLogSystem?.Invoke($"OtherMessageData Join Receive {Key}", SystemLogType.Info);
                        }
                    }
                }


                switch (_Version)
                {
                    case 13:
                    {
                        // Only a read or join that produced bytes is decoded; null or zero goes to
                        // the Close(false) branch.
                        if (Size != null && Size > 0)
                        {
                            // A header is already in progress and this read runs past the end of
                            // its frame. For example, with 2888 bytes left and a Size of 5120,
                            // 2888 bytes stay in Buffer and the other 2232 are parked in
                            // _OtherMessageData for the next frame.
                            if (_MessageHeader != null && (int)_MessageHeader.ReceiveLengthLeft < Size)
                            {
                                OnLogSystem?.Invoke($"Data Receive Split  {Key} ReceiveLengthLeft : {_MessageHeader.ReceiveLengthLeft} Size:{Size}", SystemLogType.Info);
                                byte[] bufferSplit = new byte[_MessageHeader.ReceiveLengthLeft];
                                _OtherMessageData = new byte[Size.Value - (int)_MessageHeader.ReceiveLengthLeft];
                                Array.Copy(Buffer, (int)_MessageHeader.ReceiveLengthLeft, _OtherMessageData, 0, (Size.Value - (int)_MessageHeader.ReceiveLengthLeft));
                                Array.Copy(Buffer, 0, bufferSplit, 0, (int)_MessageHeader.ReceiveLengthLeft);
                                Buffer = bufferSplit;
                                Size = bufferSplit.Length;
                                OnLogSystem?.Invoke($"Data Receive Split  {Key} End", SystemLogType.Info);
                            }
                            // Returns this chunk's unmasked payload bytes. It returns null when no
                            // complete header is buffered yet, and in that case _MessageHeader
                            // stays null.
                            byte[] part = DecodingVersion13(Buffer, (ulong)Size);

                            if (_MessageHeader != null)
                            {
                                if (_MessageHeader.OpCode == WebSocketDataType.Binary || _MessageHeader.OpCode == WebSocketDataType.Text)
                                {
                                    if (_MessageHeader.ReceiveLengthLeft == 0)
                                    {
                                        OnLogSystem?.Invoke($"ReceiveAsync  {Key} Text", SystemLogType.Info);
                                        // The whole frame arrived in one chunk, so any bytes after
                                        // TotalLength belong to the next frame and are kept.
                                        if (result == null && Size != null)
                                        {
                                            if ((int)_MessageHeader.TotalLength < Size)
                                            {
                                                _OtherMessageData = new byte[Size.Value - (int)_MessageHeader.TotalLength];
                                                Array.Copy(Buffer, (int)_MessageHeader.TotalLength, _OtherMessageData, 0, _OtherMessageData.Length);
                                            }
                                            result = part;
                                        }
                                        else if (part != null && result != null)
                                        {
                                            // ReceiveLength already counts this chunk's Size plus
                                            // the header, so subtracting them gives the payload
                                            // offset where this chunk starts. Example, for an
                                            // 8000-byte payload with an 8-byte header: a first
                                            // chunk of 5120 bytes yields 5112 payload bytes and a
                                            // ReceiveLength of 5120. A second chunk of 2888 bytes
                                            // raises ReceiveLength to 8008, and 8008 - (2888 + 8)
                                            // = 5112.
                                            Array.Copy(part, 0,
                                                  result, ((int)_MessageHeader.ReceiveLength - (Size + _MessageHeader.HeaderLength)).Value, part.Length);
                                        }
                                        OnLogSystem?.Invoke($"ReceiveAsync return", SystemLogType.Info);
                                        // Clearing the header lets the next call start on a new
                                        // frame.
                                        _MessageHeader = null;
                                        _LastTimeSocketCheck = DateTime.Now;
                                        return result;
                                    }
                                    else if (part != null)
                                    {
                                        OnLogSystem?.Invoke($"ReceiveAsync  {Key} Part PayloadLength:{_MessageHeader.PayloadLength} result:{result?.Length} ReceiveLength:{_MessageHeader.ReceiveLength} HeaderLength:{_MessageHeader.HeaderLength} Size:{Size} part:{part.Length}", SystemLogType.Info);
                                        // This is the first chunk of a frame larger than one read.
                                        // The result is allocated at the full PayloadLength and
                                        // filled in as later chunks arrive at their offsets.
                                        if (result == null)
                                        {
                                            result = new byte[_MessageHeader.PayloadLength];
                                            Array.Copy(part, 0, result, 0, part.Length);
                                            _OtherMessageData = null;
                                        }
                                        else
                                        {
                                            Array.Copy(part, 0,
                                           result, (int)_MessageHeader.ReceiveLength - ((Size + _MessageHeader.HeaderLength).Value), part.Length);
                                        }
                                    }
                                    else
                                    {
                                        _LastTimeSocketCheck = DateTime.Now;
                                    }

                                }
                                else if (_MessageHeader.OpCode == WebSocketDataType.Ping)
                                {
                                    await Task.Delay(10);
                                    // Bytes after the ping frame are kept for the next iteration
                                    // before the header is cleared.
                                    if (Size != null && _MessageHeader != null &&
                                        Size > (int)_MessageHeader.TotalLength)
                                    {
                                        _OtherMessageData = new byte[Size.Value - (int)_MessageHeader.TotalLength];
                                        Array.Copy(Buffer, (int)_MessageHeader.TotalLength, _OtherMessageData, 0,
                                            (Size.Value - (int)_MessageHeader.TotalLength));
                                    }
                                    _MessageHeader = null;
                                    // The pong carries the ping's payload back unmasked and is
                                    // sent before the loop reads again.
                                    var sendHeader = new WebSocketMessageHeader();
                                    sendHeader.OpCode = WebSocketDataType.Pong;
                                    sendHeader.PayloadLength = (ulong)(part?.Length ?? 0);
                                    byte[] pong = ((byte[])sendHeader).Concat(part ?? new byte[0]).ToArray();

                                    OnLogSystem?.Invoke($"ReceiveAsync Internal SendAsync start - 2 - {Key}", SystemLogType.Info);
                                    CTask<int?> cTaskSend = new CTask<int?>(n =>
                                    {
                                        OnLogSystem?.Invoke($"ReceiveAsync Internal SendAsync Return - 2 - {Key}", SystemLogType.Info);
                                        int? s = null;
                                        try
                                        {
                                            s = (n.AsyncState as Socket)?.EndSend(n);
                                        }
                                        catch (Exception)
                                        { }
                                        return s;
                                    });
                                    // A failed send is swallowed in the callback, and the loop
                                    // carries on.
                                    _Socket.BeginSend(pong, 0, pong.Length, SocketFlags.None,
                                       cTaskSend.AsyncCallback, _Socket);

                                    await cTaskSend;
                                    _LastTimeSocketCheck = DateTime.Now;
                                }
                                else if (_MessageHeader.OpCode == WebSocketDataType.Close)
                                {
                                    // A close frame ends the loop: State leaves Open and the
                                    // socket is disconnected without reuse, so the do-while exits
                                    // and null is returned.
                                    State = WebSocketState.Close;
                                    await _Socket.DisconnectAsync(false);
                                }
                                else
                                {
                                    throw new Exception($"the _MeassageHeader OpCode {_MessageHeader.OpCode} of websoket Not Implemant ---- " + _MessageHeader.ToString());
                                }

                            }
                            else
                            {
                                // No complete header is buffered yet, so all bytes are parked and
                                // the next iteration joins them with more data.
                                _OtherMessageData = new byte[Size.Value];
                                Array.Copy(Buffer, 0, _OtherMessageData, 0, Size.Value);
                            }
                        }
                        else
                        {
                            // A zero-byte or failed read closes without sending a close frame.
                            // State becomes Close, so the loop exits and null is returned.
                            await Close(false);
                        }

                        break;
                    }
                    default:
                        throw new Exception($"the version {_Version} of websoket Not suport");
                }
            } while (State == WebSocketState.Open);
            return null;
        }
        /// <summary>
        /// The public close sends a close frame before disconnecting.
        /// </summary>
        public Task<bool> Close()
        {
            return Close(true);
        }
        /// <summary>
        /// With sendCloseCode set, only a header is sent, with FIN set, opcode Close and no
        /// payload. It is sent through the header's byte[] conversion and is TotalLength bytes
        /// long. The socket is then disconnected with reuse allowed if it is still connected, and
        /// State is set to Close. This ends a running receive loop after its current iteration.
        /// </summary>
        private async Task<bool> Close(bool sendCloseCode)
        {
            if (sendCloseCode)
            {
                WebSocketMessageHeader httpMessage = new WebSocketMessageHeader();
                httpMessage.FinalFragment = true;
                httpMessage.OpCode = WebSocketDataType.Close;
                httpMessage.PayloadLength = 0;
                httpMessage.RSV1 = false;
                httpMessage.RSV2 = false;
                httpMessage.RSV3 = false;
                CTask<int?> cTaskSend = new CTask<int?>(n =>
                {
                    OnLogSystem?.Invoke($"ReceiveAsync Internal SendAsync Return - 3 -  {Key}", SystemLogType.Info);
                    return (n.AsyncState as Socket)?.EndSend(n);
                });
                _Socket.BeginSend(httpMessage, 0, (int)httpMessage.TotalLength, SocketFlags.None,
                   cTaskSend.AsyncCallback, _Socket);
                await cTaskSend;
            }
            if (_Socket.Connected)
            {
                await _Socket.DisconnectAsync(true);
            }
            State = WebSocketState.Close;
            return true;
        }
        /// <summary>
        /// Sends the data as one unfragmented, unmasked text frame and completes once EndSend has
        /// returned. Versions other than 13 throw before anything is sent.
        /// </summary>
        public async Task SendAsync(byte[] data)
        {
            OnLogSystem?.Invoke($"SendAsync Start  {Key}", SystemLogType.Info);
            switch (_Version)
            {
                case 13:
                    {
                        data = EncodingVersion13(data, true, true, false);
                        break;
                    }
                default:
                    throw new Exception($"the version {_Version} of websoket Not suport");
            }
            OnLogSystem?.Invoke($"SendAsync Internal SendAsync Start {Key}", SystemLogType.Info);
            CTask<int?> cTaskSend = new CTask<int?>(n =>
            {
                OnLogSystem?.Invoke($"SendAsync Internal SendAsync Return {Key}", SystemLogType.Info);
                return (n.AsyncState as Socket)?.EndSend(n);
            });
            _Socket.BeginSend(data, 0, data.Length, SocketFlags.None,
                               cTaskSend.AsyncCallback
                            , _Socket);
            await cTaskSend;
            OnLogSystem?.Invoke($"SendAsync Return {Key}", SystemLogType.Info);
        }
        /// <summary>
        /// Unmasks one chunk. With no header in progress, it parses a header from the start of the
        /// buffer and decodes from HeaderLength. Otherwise the chunk is pure payload continuing the
        /// current frame. The masked paths advance ReceiveLength, and the caller uses it to place
        /// and finish the frame.
        /// </summary>
        private byte[] DecodingVersion13(byte[] dataBuffer, ulong size)
        {
            if (_MessageHeader == null)
            {
                // There are too few bytes for a header, so nothing is decoded and the caller parks
                // the bytes.
                if (!WebSocketMessageHeader.IsCompleteHeader(dataBuffer, (int)size))
                {
                    _MessageHeader = null;
                    return null;
                }
                _MessageHeader = dataBuffer;
                if (_MessageHeader.PayloadLength != 0 || _MessageHeader.IsMask)
                {
                    if (_MessageHeader.IsMask && _MessageHeader.Mask != null)
                    {
                        byte[] dataReturn = null;
                        // If the whole frame is in this chunk, exactly PayloadLength bytes are
                        // decoded. Otherwise everything after the header is decoded, for example
                        // 5120 - 8 = 5112 bytes.
                        if (_MessageHeader.TotalLength <= size)
                        {
                            dataReturn = new byte[_MessageHeader.PayloadLength];
                        }
                        else
                        {
                            dataReturn = new byte[size - _MessageHeader.HeaderLength];
                        }
                        // ReceiveLength counts the header and payload bytes consumed, capped at
                        // what the frame still needs.
                        if (size > (_MessageHeader.ReceiveLengthLeft))
                        {
                            _MessageHeader.ReceiveLength +=  (_MessageHeader.ReceiveLengthLeft);
                        }
                        else
                        {
                            _MessageHeader.ReceiveLength += size;
                        }

                        // Payload byte i is read at offset HeaderLength + i and XORed with mask
                        // byte i % 4.
                        for (uint i = 0; i < (ulong)dataReturn.LongLength && i < (ulong)_MessageHeader.PayloadLength; i++)
                        {
                            dataReturn[i] = (byte)(dataBuffer[(int)i + (int)_MessageHeader.HeaderLength] ^ _MessageHeader.Mask[(int)(i % 4)]);
                        }
                        return dataReturn;
                    }
                    else
                    {
                        byte[] dataReturn = new byte[size - _MessageHeader.HeaderLength];
                        Array.Copy(dataBuffer, (int)_MessageHeader.HeaderLength, dataReturn, 0, dataReturn.Length);
                        return dataReturn;
                    }
                }
            }
            else
            {
                if (_MessageHeader.IsMask && _MessageHeader.Mask != null)
                {
                    byte[] dataReturn = null;
                    if (_MessageHeader.ReceiveLengthLeft < size)
                    {
                        dataReturn = new byte[_MessageHeader.ReceiveLengthLeft];
                    }
                    else
                    {
                        dataReturn = new byte[size];
                    }
                    ulong totalLength = (ulong)(_MessageHeader.TotalLength);
                    // The mask phase continues from the payload bytes already decoded. For
                    // example, after a first chunk of 5122 bytes with an 8-byte header, 5114
                    // payload bytes are done and 5114 % 4 = 2, so this chunk's first byte uses
                    // Mask[2].
                    var start = ((_MessageHeader.ReceiveLength - _MessageHeader.HeaderLength)) % 4;
                    _MessageHeader.ReceiveLength += size;
                    for (ulong i = 0; i < totalLength && i < size; i++)
                    {
                        dataReturn[i] = (byte)(dataBuffer[i] ^ _MessageHeader.Mask[(i + start) % 4]);
                    }
                    return dataReturn;
                }
                else
                {
                    byte[] dataReturn = new byte[_MessageHeader.ReceiveLengthLeft];
                    Array.Copy(dataBuffer, 0, dataReturn, 0, (int)_MessageHeader.ReceiveLengthLeft);
                    return dataReturn;
                }
            }
            // Reached when the parsed header has a zero payload and no mask, so an empty unmasked
            // frame yields null.
            return null;
        }
        /// <summary>
        /// Builds an RFC 6455 frame. The first byte carries FIN (0x80) and the text (0x01) or
        /// binary (0x02) opcode. The second byte carries the mask flag and a length that is either
        /// inline or 126/127 followed by extended length bytes.
        /// </summary>
        private byte[] EncodingVersion13(byte[] data, bool IsText, bool finalPart, bool IsMask)
        {
            byte FirstByte = 0;
            byte secondByte = 0;
            byte[] lengthBytes = null;
            if (finalPart)
            {
                FirstByte = 0x80;
            }
            if (IsText)
            {
                FirstByte |= 0x01;
            }
            else
            {
                FirstByte |= 0x02;
            }
            var mask = new byte[4];
            if (IsMask)
            {
                Random random = new Random();
                for (ushort i = 0; i < 4; i++)
                {
                    mask[i] = (byte)random.Next(0, 0xff);
                }
            }

            // Lengths up to 125 bytes are inline; for example, 10 bytes give a second byte of 0x0A
            // and a 12-byte frame. Lengths from 126 to 32767 bytes use 0x7E plus two bytes, and
            // larger payloads use 0x7F plus eight bytes.
            if (data.Length > 32767)
            {
                secondByte = (byte)((IsMask ? 0x80 : 0x0) | 0x7f);
                lengthBytes = BitConverter.GetBytes((long)data.Length);
            }
            else if (data.Length > 125)
            {
                secondByte = (byte)((IsMask ? 0x80 : 0x0) | 0x7e);
                lengthBytes = BitConverter.GetBytes((UInt16)data.Length);
            }
            else
            {
                secondByte = (byte)((IsMask ? 0x80 : 0x0) | data.Length);
            }

            var newdata = new byte[data.Length + 2 + (lengthBytes != null ? lengthBytes.Length : 0) + (IsMask ? 4 : 0)];
            newdata[0] = FirstByte;
            newdata[1] = secondByte;
            if (lengthBytes != null)
            {
                for (int i = 0; i < lengthBytes.Length; i++)
                {
                    // BitConverter's bytes are written in reverse order into indices
                    // lengthBytes.Length + 1 down to 2. With the little-endian output BitConverter
                    // gives on common hardware, a length of 300 becomes 0x01 at index 2 and 0x2C
                    // at index 3.
                    newdata[lengthBytes.Length + 1 - i] = lengthBytes[i];
                }
            }

            if (IsMask)
            {
                // add mask key
                var length = (lengthBytes != null ? lengthBytes.Length : 0) + 6;
                for (int i = 2; i < length; i++)
                {
                    newdata[i] = mask[i - 2];
                }
                // add mask data
                for (int i = length; i < data.Length + length; i++)
                {
                    newdata[i] = (byte)(data[i - length] ^ mask[i % 4]);
                }
            }
            else
            {
                // The unmasked payload starts right after the two header bytes and any extended
                // length bytes, at index 2, 4 or 10.
                var h = (lengthBytes != null ? lengthBytes.Length : 0) + 2;
                // add unmasked data
                for (int i = 0; i < data.Length; i++)
                {
                    newdata[i + h] = data[i];
                }
            }
            return newdata;
        }

        /// <summary>
        /// Identifier given at construction; it appears in every log message.
        /// </summary>
        public string Key { get; }
        /// <summary>
        /// Set to Open by the constructor and to Close by the close paths; ReceiveAsync keeps
        /// looping only while it is Open.
        /// </summary>
        public WebSocketState State { get; private set; }

        public DateTime LastTimeSocketCheck => _LastTimeSocketCheck;
    }
}
