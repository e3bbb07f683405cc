/*
 * Reads a byte array sequentially through a single cursor, decoding 16- and 32-bit integers in the
 * byte order fixed at construction. Every read first checks that enough bytes remain. On success
 * it returns the value and advances the cursor by the bytes consumed. On failure it returns null
 * or ReadError and leaves the cursor where it was. Integer reads return long so that ReadError,
 * long.MaxValue, lies outside every short, ushort, int and uint result and cannot be mistaken for
 * data. Seek moves the cursor directly, and later reads continue from there.
 */
namespace Quarovan.WPFLib.Common
{
    // -----------------------------------------------------------------------------
    /// <summary>
    /// stream データブロック
    /// </summary>
    public class StreamDataBlock
    {
        /// <summary>
        /// エラー値
        /// </summary>
        public static readonly long ReadError = long.MaxValue;

        // ---------------------------------------------------------------------
        /// <summary>
        /// data block
        /// </summary>
        private byte[] _data = null;

        /// <summary>
        /// reading index
        /// </summary>
        private long _readindex = 0;

        /// <summary>
        /// is big endian
        /// </summary>
        private bool _isbigendian = true;

        // ---------------------------------------------------------------------
        /// <summary>
        /// create instance.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isbigendian"></param>
        internal StreamDataBlock(byte[] data, bool isbigendian)
        {
            // The array is kept by reference, not copied. The constructor is internal, so only
            // code in this assembly creates instances.
            _data = data;
            _isbigendian = isbigendian;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// seek
        /// </summary>
        public bool Seek(long position)
        {
            // Only positions inside the array, 0 to Length - 1, are accepted. Seeking to Length,
            // or anywhere in an empty array, fails and keeps the old position.
            if (position < 0 || position >= _data.Length)
            {
                return false;
            }
            _readindex = position;
            return true;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// get unit
        /// </summary>
        public byte[] GetByteArray(int length)
        {
            // A length of 0 passes this check and yields an empty array without moving the cursor.
            if (_readindex + length > _data.Length)
            {
                return null;
            }
            byte[] result = new byte[length];
            for (int i = 0; i < length; ++i)
            {
                result[i] = _data[_readindex + i];
            }
            _readindex += length;
            return result;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// get int16
        /// </summary>
        public long GetInt16()
        {
            if (_readindex + 2 > _data.Length)
            {
                return ReadError;
            }
            short result = 0;
            if (_isbigendian)
            {
                // Example: bytes FF FE read big-endian give (0xFF << 8) + 0xFE = 65534, which the
                // short cast turns into -2. Read little-endian, the same bytes give 0xFEFF, which
                // becomes -257.
                result = (short)((_data[_readindex] << 8) + (_data[_readindex + 1]));
            }
            else
            {
                result = (short)((_data[_readindex + 1] << 8) + (_data[_readindex]));
            }
            _readindex += 2;
            return result;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// get uint16
        /// </summary>
        public long GetUInt16()
        {
            if (_readindex + 2 > _data.Length)
            {
                return ReadError;
            }
            ushort result = 0;
            if (_isbigendian)
            {
                // With the same FF FE bytes this returns 65534, since the ushort cast keeps the
                // value positive.
                result = (ushort)((_data[_readindex] << 8) + (_data[_readindex + 1]));
            }
            else
            {
                result = (ushort)((_data[_readindex + 1] << 8) + (_data[_readindex]));
            }
            _readindex += 2;
            return result;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// get int32
        /// </summary>
        public long GetInt32()
        {
            if (_readindex + 4 > _data.Length)
            {
                return ReadError;
            }
            int result = 0;
            if (_isbigendian)
            {
                // The shifts are done in int, so a first byte of 0x80 or more makes the result
                // negative: 80 00 00 00 gives int.MinValue.
                result = (_data[_readindex] << 24)
                    + (_data[_readindex + 1] << 16)
                    + (_data[_readindex + 2] << 8)
                    + (_data[_readindex + 3]);
            }
            else
            {
                result = (_data[_readindex + 3] << 24)
                    + (_data[_readindex + 2] << 16)
                    + (_data[_readindex + 1] << 8)
                    + (_data[_readindex]);
            }
            _readindex += 4;
            return result;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// get uint32
        /// </summary>
        public long GetUInt32()
        {
            if (_readindex + 4 > _data.Length)
            {
                return ReadError;
            }
            uint result = 0;
            if (_isbigendian)
            {
                // Each byte is cast to uint before shifting so the top byte stays unsigned: 80 00
                // 00 00 gives 2147483648, which fits in the long return.
                result = ((uint)_data[_readindex] << 24)
                    + ((uint)_data[_readindex + 1] << 16)
                    + ((uint)_data[_readindex + 2] << 8)
                    + (_data[_readindex + 3]);
            }
            else
            {
                result = ((uint)_data[_readindex + 3] << 24)
                    + ((uint)_data[_readindex + 2] << 16)
                    + ((uint)_data[_readindex + 1] << 8)
                    + (_data[_readindex]);
            }
            _readindex += 4;
            return result;
        }
    }
}
