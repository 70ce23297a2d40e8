/*
 * Decompresses a Huffman-coded LZ77 stream. Decompress pulls 4096-byte chunks from an
 * InflateReader until it returns 0. InflateReader alternates between reading a block header and
 * reading that block's data. It uses BitReader for input read least significant bit first, and
 * OutputWindow as the history that back-references copy from. A block holds either stored bytes or
 * Huffman-coded literals and length/distance pairs, whose trees are fixed or are read from the
 * block itself. A match that does not fit the caller's buffer stays pending and is finished on the
 * next Read.
 */
using System;
using System.IO;

internal sealed class InflateUtils {
    public static void Decompress(Stream input, Stream output) {
        byte[] buffer = new byte[4096];
        InflateReader reader = new InflateReader(input);
        int read;

        // Read returns fewer bytes than requested only when the stream has ended, so 0 marks the
        // end.
        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0) {
            output.Write(buffer, 0, read);
        }
    }

    public sealed class InflateReader {
        private const int BlockTypeStored = 1;
        private const int BlockTypeFixed = 2;
        private const int BlockTypeDynamic = 6;
        private const int EndOfBlockSymbol = 256;
        private const int MaxLengthSymbol = 285;

        /// <summary>
        /// Circular history of the most recent 32769 output bytes; match distances count back from
        /// its write position.
        /// </summary>
        private OutputWindow mWindow = new OutputWindow(32769);
        private BitReader mBits;
        private HuffmanTreePair mTrees;
        private bool mIsFinalBlock;
        private int mStoredBytesRemaining;
        private long mBlockStartBits;
        private long mPositionBits;
        private bool mEndOfStream;
        /// <summary>
        /// Bytes of the current match still to be written, with mDistance as the match distance;
        /// nonzero only when a caller's buffer filled up partway through a match.
        /// </summary>
        private int mPendingLength;
        private bool mEndOfBlock;
        /// <summary>
        /// -1 means the next pass in Read must parse a block header first.
        /// </summary>
        private int mBlockType = -1;
        private int mDistance = -1;

        public InflateReader(Stream input) {
            mBits = new BitReader(input);
        }

        public int Read(byte[] buffer, int offset, int count) {
            if (count == 0) {
                return 0;
            }

            if (mEndOfStream) {
                return 0;
            }

            int total = 0;

            while (total < count) {
                // ReadBlockHeader returns false once the final block has already been consumed,
                // and that ends the stream.
                while (mBlockType < 0 && !mEndOfStream) {
                    mEndOfStream = !ReadBlockHeader();
                }

                if (mEndOfStream) {
                    break;
                }

                int read = ReadBlockData(buffer, offset + total, count - total);
                if (read > 0) {
                    total += read;
                } else {
                    // Zero bytes means the block is exhausted, either because its stored bytes are
                    // used up or because the end-of-block symbol was seen, so the next pass reads
                    // a new header.
                    mBlockType = -1;
                }
            }

            return total;
        }

        private bool ReadBlockHeader() {
            if (mIsFinalBlock) {
                return false;
            }

            mBlockStartBits = mBits.BitPosition;
            // One bit flags the final block, then three bits give the block type.
            mIsFinalBlock = mBits.ReadBits(1) > 0;
            mBlockType = mBits.ReadBits(3);

            if (mBlockType == BlockTypeStored) {
                // Stored data starts on a byte boundary, so any leftover bits are dropped before
                // the 16-bit length, which is XORed with a fixed mask.
                mBits.AlignToByte();
                int length = mBits.ReadBits(16) ^ 0x9C53;
                mStoredBytesRemaining = length;
                mTrees = null;
                // Setting mEndOfBlock keeps ReadBlockData out of the Huffman branch for a stored
                // block.
                mEndOfBlock = true;
            } else if (mBlockType == BlockTypeFixed) {
                mStoredBytesRemaining = 0;
                mTrees = HuffmanTables.FixedTrees;
                mEndOfBlock = false;
            } else if (mBlockType == BlockTypeDynamic) {
                HuffmanCode[] literalCodes;
                HuffmanCode[] distanceCodes;
                ReadDynamicCodes(mBits, out literalCodes, out distanceCodes);
                mStoredBytesRemaining = 0;
                mTrees = HuffmanTables.CreateTrees(literalCodes, distanceCodes);
                mEndOfBlock = false;
            }

            mPositionBits = mBits.BitPosition;
            return true;
        }

        private int ReadBlockData(byte[] buffer, int offset, int count) {
            int start = offset;

            if (mBlockType == BlockTypeStored) {
                if (mStoredBytesRemaining > 0) {
                    int length = Math.Min(count, mStoredBytesRemaining);
                    // Stored bytes come straight from the stream and are also added to the window,
                    // so later matches can refer back to them.
                    mBits.ReadBytes(buffer, offset, length);
                    mWindow.AddBytes(buffer, offset, length);
                    mStoredBytesRemaining -= length;
                    count -= length;
                    offset += length;
                }
            } else if (!mEndOfBlock) {
                // Finish a match left over from the previous call before decoding any new symbols.
                if (mPendingLength > 0) {
                    CopyMatch(buffer, ref offset, ref count);
                }

                while (count > 0) {
                    int symbol = DecodeSymbol(mBits, mTrees.LiteralTree);
                    mEndOfBlock = symbol == EndOfBlockSymbol;
                    if (mEndOfBlock) {
                        break;
                    }

                    // Symbols below 256 are literal bytes; 257 to 285 start a match, and the
                    // length's extra bits are read before the distance code.
                    if (symbol < EndOfBlockSymbol) {
                        buffer[offset++] = (byte)symbol;
                        mWindow.AddByte((byte)symbol);
                        count--;
                    } else if (symbol <= MaxLengthSymbol) {
                        int length = DecodeLength(mBits, symbol);
                        mDistance = DecodeDistance(mBits, mTrees.DistanceTree);
                        mPendingLength = length;
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }

            mPositionBits = mBits.BitPosition;
            return offset - start;
        }

        private void CopyMatch(byte[] buffer, ref int offset, ref int count) {
            int length = Math.Min(mPendingLength, count);
            // History is at most mDistance bytes long, so a longer match repeats it: length 5 and
            // distance 2 with history "ab" writes "ab", "ab", then "a".
            byte[] history = mWindow.GetBytes(mDistance, Math.Min(length, mDistance));
            count -= length;
            mPendingLength -= length;

            while (length > history.Length) {
                Array.Copy(history, 0, buffer, offset, history.Length);
                offset += history.Length;
                length -= history.Length;
                mWindow.AddBytes(history, 0, history.Length);
            }

            Array.Copy(history, 0, buffer, offset, length);
            offset += length;
            mWindow.AddBytes(history, 0, length);
        }

        /// <summary>
        /// Discards up to count bytes in 1024-byte steps; returns false only if the stream ends
        /// before count bytes are read.
        /// </summary>
        public bool Skip(int count) {
            byte[] buffer = new byte[1024];
            int read;

            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0) {
                count -= read;
            }

            return count <= 0;
        }

        public void SkipToEnd() {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0) {
            }
        }

        /// <summary>
        /// Walks one bit per level, 1 to One and 0 to Zero, until it reaches a leaf; if the path
        /// hits a null node, reading Value throws NullReferenceException.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, HuffmanNode node) {
            while (node != null && !node.IsLeaf) {
                node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
            }

            return node.Value;
        }

        /// <summary>
        /// The length is the symbol's base from HuffmanTables plus its extra bits, read as an
        /// unsigned number.
        /// </summary>
        private static int DecodeLength(BitReader reader, int symbol) {
            int baseLength;
            int extraBits;
            HuffmanTables.GetLengthBase(symbol, out baseLength, out extraBits);

            if (extraBits > 0) {
                return baseLength + reader.ReadBits(extraBits);
            }

            return baseLength;
        }

        private static int DecodeDistance(BitReader reader, HuffmanNode tree) {
            int symbol = DecodeSymbol(reader, tree);
            int baseDistance = HuffmanTables.DistanceBase[symbol];
            int extraBits = HuffmanTables.DistanceExtraBits[symbol];

            if (extraBits > 0) {
                int extra = reader.ReadBits(extraBits);
                return baseDistance + extra;
            }

            return baseDistance;
        }

        /// <summary>
        /// Header counts: 257 to 288 literal/length codes, 1 to 32 distance codes and 4 to 19
        /// code-length codes.
        /// </summary>
        private void ReadDynamicCodes(BitReader reader, out HuffmanCode[] literalCodes, out HuffmanCode[] distanceCodes) {
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = HuffmanTables.CodeLengthOrder;
            int[] codeLengths = new int[19];

            for (int i = 0; i < codeLengthCount; i++) {
                // Each code-length code length takes 3 bits (0 to 7) and arrives in
                // CodeLengthOrder; slots that are not sent stay 0.
                codeLengths[order[i]] = reader.ReadBits(3);
            }

            HuffmanNode codeLengthTree = HuffmanTables.CreateTree(HuffmanTables.CreateCodes(codeLengths));
            // One run of lengths covers both alphabets: the first literalCount entries go to
            // literal/length codes and the rest go to distance codes.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

            literalCodes = new HuffmanCode[literalCount];
            for (int i = 0; i < literalCount; i++) {
                literalCodes[i].Length = lengths[i];
            }
            HuffmanTables.AssignCodes(literalCodes);

            distanceCodes = new HuffmanCode[distanceCount];
            for (int i = 0; i < distanceCount; i++) {
                distanceCodes[i].Length = lengths[i + literalCount];
            }
            HuffmanTables.AssignCodes(distanceCodes);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths, 16 repeats the previous length 3 to 6 times, and 17 and 18
        /// skip 3 to 10 and 11 to 138 entries.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count) {
            int[] lengths = new int[count];
            int index = 0;

            while (index < count) {
                int symbol = DecodeSymbol(reader, tree);

                if (symbol < 16) {
                    lengths[index] = symbol;
                } else if (symbol == 16) {
                    int repeat = reader.ReadBits(2) + 3;
                    for (int i = 0; i < repeat; i++) {
                        lengths[index + i] = lengths[index - 1];
                    }
                    // Adding repeat - 1 here and then 1 at the loop's end advances index by
                    // exactly repeat; for example, symbol 18 with extra bits 5 skips 16 entries.
                    index += repeat - 1;
                } else if (symbol == 17) {
                    int repeat = reader.ReadBits(3) + 3;
                    // Skipped entries keep the 0 that the new array starts with.
                    index += repeat - 1;
                } else if (symbol == 18) {
                    int repeat = reader.ReadBits(7) + 11;
                    index += repeat - 1;
                }

                index++;
            }

            return lengths;
        }
    }

    /// <summary>
    /// mBuffer holds the loaded bytes, mBitIndex is the next unread bit, and mBitCount is how many
    /// bits are loaded.
    /// </summary>
    private sealed class BitReader {
        private uint mBuffer;
        private int mBitIndex;
        private int mBitCount;
        private Stream mStream;
        /// <summary>
        /// Total bits consumed, including bits dropped by AlignToByte.
        /// </summary>
        internal long BitPosition;

        internal BitReader(Stream stream) {
            mStream = stream;
        }

        internal int ReadBits(int count) {
            BitPosition += count;
            int needed = count - (mBitCount - mBitIndex);

            while (needed > 0) {
                // At end of stream ReadByte returns -1, and the checked cast throws
                // OverflowException.
                mBuffer = mBuffer | checked((uint)mStream.ReadByte()) << mBitCount;
                mBitCount += 8;
                needed -= 8;
            }

            // Example: with mBitCount 8, mBitIndex 5 and count 6, one more byte is loaded, bits 5
            // to 10 are returned, and the buffer then shifts by 11, leaving 5 bits.
            int result = (int)(mBuffer >> mBitIndex) & ((1 << count) - 1);
            mBitIndex += count;

            if (mBitCount == mBitIndex) {
                mBitCount = mBitIndex = 0;
                mBuffer = 0u;
                return result;
            }

            if (mBitIndex >= 8) {
                mBuffer >>= mBitIndex;
                mBitCount -= mBitIndex;
                mBitIndex = 0;
            }

            return result;
        }

        /// <summary>
        /// Drops every buffered bit, so the next read starts at the next byte of the stream.
        /// </summary>
        internal void AlignToByte() {
            if (mBitCount != mBitIndex) {
                BitPosition += mBitCount - mBitIndex;
            }

            mBitCount = mBitIndex = 0;
            mBuffer = 0u;
        }

        /// <summary>
        /// Reads from the stream directly, bypassing mBuffer, so the bit buffer must already be
        /// empty; it stops early if the stream ends.
        /// </summary>
        internal void ReadBytes(byte[] buffer, int offset, int count) {
            int total = 0;
            int read;
            while (total < count && (read = mStream.Read(buffer, offset + total, count - total)) > 0) {
                total += read;
            }
            BitPosition += total << 3;
        }
    }

    /// <summary>
    /// mPosition is the next slot to write; once Size bytes have been written, the buffer holds the
    /// latest Size bytes.
    /// </summary>
    private sealed class OutputWindow {
        private byte[] mBuffer;
        private int mPosition;
        internal int Size;
        /// <summary>
        /// Counts every byte ever added and is not capped by Size.
        /// </summary>
        internal long TotalWritten;

        internal OutputWindow(int size) {
            Size = size;
            mBuffer = new byte[size];
        }

        internal void AddByte(byte value) {
            mBuffer[mPosition++] = value;
            if (mPosition >= Size) {
                mPosition = 0;
            }

            TotalWritten++;
        }

        internal void AddBytes(byte[] data, int offset, int count) {
            TotalWritten += count;

            // Only the last Size bytes of a large write can survive, so they fill the buffer and
            // the position restarts at 0.
            if (count >= Size) {
                Array.Copy(data, offset + count - Size, mBuffer, 0, Size);
                mPosition = 0;
                return;
            }

            // Example: with Size 32769, mPosition 32760 and count 20, 9 bytes go to the end, 11 go
            // to the start, and mPosition becomes 11.
            if (mPosition + count > Size) {
                int firstPart = Size - mPosition;
                int secondPart = mPosition + count - Size;
                Array.Copy(data, offset, mBuffer, mPosition, firstPart);
                Array.Copy(data, offset + firstPart, mBuffer, 0, secondPart);
                mPosition = secondPart;
                return;
            }

            Array.Copy(data, offset, mBuffer, mPosition, count);
            mPosition += count;
            if (mPosition == Size) {
                mPosition = 0;
            }
        }

        /// <summary>
        /// Copies length bytes starting distance bytes before the write position; CopyMatch keeps
        /// length at most distance.
        /// </summary>
        internal byte[] GetBytes(int distance, int length) {
            byte[] result = new byte[length];

            if (mPosition < distance) {
                // Example: with mPosition 3, distance 5 and length 4, wrapped is 2, so 2 bytes
                // come from Size - 2 and 2 come from the start.
                int wrapped = distance - mPosition;
                if (wrapped >= length) {
                    Array.Copy(mBuffer, Size - wrapped, result, 0, length);
                    return result;
                }

                Array.Copy(mBuffer, Size - wrapped, result, 0, wrapped);
                Array.Copy(mBuffer, 0, result, wrapped, length - wrapped);
                return result;
            }

            Array.Copy(mBuffer, mPosition - distance, result, 0, length);
            return result;
        }
    }
}
