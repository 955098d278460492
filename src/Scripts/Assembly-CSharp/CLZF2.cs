/*
 * Compresses and decompresses byte arrays in an LZF-style stream. The stream mixes literal runs,
 * where a control byte of 0..31 copies 1..32 bytes, with back references, which hold a 3-bit
 * length code, a 13-bit offset and an optional extra length byte. Compress finds repeats through a
 * 3-byte hash table that remembers the last position seen for each hash, and writes into an
 * oversized scratch buffer that is trimmed at the end. Decompress replays the stream into a buffer
 * grown by Reserve up to maxSize, throwing on truncated or out-of-range data. Null or empty input
 * yields an empty array in both directions.
 */
using System;

public static class CLZF2
{
    private const int HLOG = 14;
    /// <summary>
    /// HSIZE is 16384 hash slots.
    /// </summary>
    private const int HSIZE = 1 << HLOG;
    /// <summary>
    /// MAX_LIT (32) is the longest literal run. MAX_OFF (8192) is the farthest back a 13-bit offset
    /// reaches. MAX_REF (264) is the longest match: length code 7 plus an extra byte of 255 gives
    /// 262, plus the stored bias of 2.
    /// </summary>
    private const int MAX_LIT = 1 << 5;
    private const int MAX_OFF = 1 << 13;
    private const int MAX_REF = (1 << 8) + (1 << 3);

    public static byte[] Compress(byte[] inputBytes)
    {
        if (inputBytes == null || inputBytes.Length == 0)
        {
            return new byte[0];
        }
        int inputLength = inputBytes.Length;
        // Sized for the worst case of all literals, which needs one control byte per 32 bytes,
        // plus slack. For example, 100 input bytes get a 119-byte buffer.
        byte[] output = new byte[inputLength + inputLength / MAX_LIT + 16];
        int[] hashTable = new int[HSIZE];
        // -1 marks an empty slot so that position 0 can still be a valid reference.
        for (int i = 0; i < HSIZE; i++)
        {
            hashTable[i] = -1;
        }

        int inputIndex = 0;
        int outputIndex = 0;
        int literalCount = 0;
        // A control byte is reserved ahead of the literals it will count and is filled in when the
        // run ends.
        int literalControlIndex = outputIndex++;

        while (inputIndex < inputLength)
        {
            int matchLength = 0;
            int offset = 0;
            // A match needs three bytes, so the last two positions of the input are always emitted
            // as literals.
            if (inputIndex + 2 < inputLength)
            {
                int hashSlot = Hash(inputBytes, inputIndex);
                int reference = hashTable[hashSlot];
                // The slot is overwritten whether or not it matches, so it always holds the most
                // recent occurrence. Because of hash collisions, a candidate is confirmed only by
                // comparing bytes.
                hashTable[hashSlot] = inputIndex;
                // The stored offset is the distance minus one, so the immediately preceding byte
                // has offset 0.
                offset = inputIndex - reference - 1;
                if (reference >= 0 && offset < MAX_OFF
                    && inputBytes[reference] == inputBytes[inputIndex]
                    && inputBytes[reference + 1] == inputBytes[inputIndex + 1]
                    && inputBytes[reference + 2] == inputBytes[inputIndex + 2])
                {
                    // A match may overlap the current position, but it never runs past the end of
                    // the input or past MAX_REF.
                    int maxLength = Math.Min(MAX_REF, inputLength - inputIndex);
                    matchLength = 3;
                    while (matchLength < maxLength && inputBytes[reference + matchLength] == inputBytes[inputIndex + matchLength])
                    {
                        matchLength++;
                    }
                }
            }

            if (matchLength >= 3)
            {
                if (literalCount > 0)
                {
                    output[literalControlIndex] = (byte)(literalCount - 1);
                }
                else
                {
                    // With no pending literals, the reserved control slot is handed back by
                    // stepping the output index back.
                    outputIndex--;
                }

                // The length is stored minus 2, so a match of 3 or more yields a nonzero top field
                // that Decompress can tell apart from a literal control. Codes 1..6 share a byte
                // with the top 5 offset bits. A 20-byte match gives code 18, written as 7 followed
                // by an extra byte of 11.
                int lengthCode = matchLength - 2;
                if (lengthCode < 7)
                {
                    output[outputIndex++] = (byte)((lengthCode << 5) | (offset >> 8));
                }
                else
                {
                    output[outputIndex++] = (byte)((7 << 5) | (offset >> 8));
                    output[outputIndex++] = (byte)(lengthCode - 7);
                }
                output[outputIndex++] = (byte)(offset & 0xff);

                // Positions inside the match are hashed as well, so later data can refer back to
                // them.
                int matchEnd = inputIndex + matchLength;
                inputIndex++;
                while (inputIndex < matchEnd)
                {
                    if (inputIndex + 2 < inputLength)
                    {
                        hashTable[Hash(inputBytes, inputIndex)] = inputIndex;
                    }
                    inputIndex++;
                }

                literalCount = 0;
                literalControlIndex = outputIndex++;
            }
            else
            {
                output[outputIndex++] = inputBytes[inputIndex++];
                literalCount++;
                // A full run of 32 closes its control byte with 31 and reserves a new slot.
                if (literalCount == MAX_LIT)
                {
                    output[literalControlIndex] = (byte)(MAX_LIT - 1);
                    literalCount = 0;
                    literalControlIndex = outputIndex++;
                }
            }
        }

        // The trailing reserved slot is either filled or dropped, so the output never ends with an
        // empty control byte.
        if (literalCount > 0)
        {
            output[literalControlIndex] = (byte)(literalCount - 1);
        }
        else
        {
            outputIndex--;
        }

        byte[] result = new byte[outputIndex];
        Buffer.BlockCopy(output, 0, result, 0, outputIndex);
        return result;
    }

    public static byte[] Decompress(byte[] inputBytes)
    {
        return Decompress(inputBytes, int.MaxValue);
    }

    public static byte[] Decompress(byte[] inputBytes, int maxSize)
    {
        if (inputBytes == null || inputBytes.Length == 0)
        {
            return new byte[0];
        }
        int inputLength = inputBytes.Length;
        // Initial capacity is twice the input length, at least 64, and never more than maxSize.
        byte[] output = new byte[Math.Min(Math.Max(inputLength * 2, 64), maxSize)];
        int inputIndex = 0;
        int outputIndex = 0;

        while (inputIndex < inputLength)
        {
            int control = inputBytes[inputIndex++];
            // Values below 32 are literal runs. Anything else carries a nonzero length code and is
            // a back reference.
            if (control < MAX_LIT)
            {
                int literalLength = control + 1;
                if (inputIndex + literalLength > inputLength)
                {
                    throw new FormatException("CLZF2: literal run past the end of the input");
                }
                output = Reserve(output, outputIndex + literalLength, maxSize);
                Buffer.BlockCopy(inputBytes, inputIndex, output, outputIndex, literalLength);
                inputIndex += literalLength;
                outputIndex += literalLength;
            }
            else
            {
                int length = control >> 5;
                if (inputIndex >= inputLength)
                {
                    throw new FormatException("CLZF2: back reference past the end of the input");
                }
                if (length == 7)
                {
                    // Length code 7 means the next byte adds to the length.
                    length += inputBytes[inputIndex++];
                    if (inputIndex >= inputLength)
                    {
                        throw new FormatException("CLZF2: back reference past the end of the input");
                    }
                }
                // The offset is rebuilt from the low 5 bits of the control and the next byte, plus
                // one, then subtracted from the current output position.
                int reference = outputIndex - ((control & 0x1f) << 8) - 1 - inputBytes[inputIndex++];
                length += 2;
                if (reference < 0)
                {
                    throw new FormatException("CLZF2: back reference before the start of the output");
                }
                output = Reserve(output, outputIndex + length, maxSize);
                // The copy goes byte by byte because source and destination may overlap. For
                // example, offset 0 with length 10 repeats the last byte ten times.
                for (int i = 0; i < length; i++)
                {
                    output[outputIndex++] = output[reference++];
                }
            }
        }

        byte[] result = new byte[outputIndex];
        Buffer.BlockCopy(output, 0, result, 0, outputIndex);
        return result;
    }

    private static int Hash(byte[] bytes, int index)
    {
        int value = (bytes[index] << 16) | (bytes[index + 1] << 8) | bytes[index + 2];
        // Packs three bytes into 24 bits and mixes them down to a 14-bit slot index.
        return ((value >> (24 - HLOG)) - value * 5) & (HSIZE - 1);
    }

    private static byte[] Reserve(byte[] buffer, int requiredSize, int maxSize)
    {
        if (requiredSize <= buffer.Length)
        {
            return buffer;
        }
        // Throws when decompressed data would exceed maxSize, which caps memory use for bad or
        // hostile input.
        if (requiredSize > maxSize)
        {
            throw new InvalidOperationException("CLZF2: decompressed data is larger than " + maxSize + " bytes");
        }
        int newSize = buffer.Length;
        while (newSize < requiredSize)
        {
            // Doubles the size until it is large enough, jumping straight to maxSize once doubling
            // would pass half of it, so the size never overflows int.
            newSize = newSize > maxSize / 2 ? maxSize : newSize * 2;
        }
        byte[] newBuffer = new byte[newSize];
        Buffer.BlockCopy(buffer, 0, newBuffer, 0, buffer.Length);
        return newBuffer;
    }
}
