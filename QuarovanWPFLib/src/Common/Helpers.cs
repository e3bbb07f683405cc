/*
 * Small helpers with no shared state: a delay and ratio pair, a deterministic pseudo-random
 * sequence, tests on shader results and tests on character codes. SolidRandomGenerator keeps its
 * state per instance and advances it on every read of IntValue. Its static Hash is also called
 * directly by WiggleEase to get a fixed value for each seed and index.
 */
using System;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// 文字ごとの遅延時間と時間の倍率
    /// </summary>
    public class DelayAndRatio
    {
        public DelayAndRatio(long delay, double ratio)
        {
            Delay = delay;
            Ratio = ratio;
        }

        public long Delay { get; private set; }
        public double Ratio { get; private set; }
    }

    /// <summary>
    /// キーから決まる乱数列(描画のたびに同じ順になるよう、xorshift32を自前で持つ)
    /// </summary>
    public class SolidRandomGenerator
    {
        private uint _state;
        private readonly int _count;

        /// <summary>
        /// The key is passed through Hash and the low bit is then set, so the same key and count
        /// always give the same sequence.
        /// </summary>
        public SolidRandomGenerator(int key, int count)
        {
            // xorshift needs a non-zero state.
            _state = Hash((uint)key) | 1;
            _count = count;
        }

        /// <summary>
        /// 次の値(0..count-1)
        /// </summary>
        public int IntValue
        {
            // Each read advances the state, so two reads give two values. A count of 6 yields
            // values 0 to 5, and a count of 0 makes the modulo throw DivideByZeroException.
            get
            {
                _state ^= _state << 13;
                _state ^= _state >> 17;
                _state ^= _state << 5;
                return (int)(_state % (uint)_count);
            }
        }

        /// <summary>
        /// 32bitの混ぜ合わせ(同じ入力には常に同じ値)
        /// </summary>
        internal static uint Hash(uint x)
        {
            // Uses only shifts, xors and multiplications that wrap in 32 bits in the default
            // unchecked context, so the result depends on x alone and never throws.
            x ^= x >> 16;
            x *= 0x7feb352du;
            x ^= x >> 15;
            x *= 0x846ca68bu;
            x ^= x >> 16;
            return x;
        }
    }

    /// <summary>
    /// ピクセルシェーダーの実行結果の判定
    /// </summary>
    public static class ShaderResultCalc
    {
        /// <summary>
        /// 何も描かれない(完全透明)
        /// </summary>
        public static bool IsShaderTransparent(ShaderResult result)
        {
            return result == ShaderResult.Transparent;
        }

        /// <summary>
        /// テクスチャを経由してシェーダーを掛ける必要がある
        /// </summary>
        public static bool IsShaderEffective(ShaderResult result)
        {
            // Force counts as effective too, so both results go through the texture pass.
            return result == ShaderResult.Effective || result == ShaderResult.Force;
        }
    }

    /// <summary>
    /// 文字コードの判定
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 制御文字(U+0000..U+001F, U+007F..U+009F)
        /// </summary>
        public static bool IsControl(long ch)
        {
            // Takes a long so that any code point fits; negative values also count as control.
            return ch < 0x20 || (ch >= 0x7F && ch < 0xA0);
        }

        public static int CombineSurrogate(char lead, char trail)
        {
            return char.ConvertToUtf32(lead, trail);
        }

        public static bool IsSurrogateLead(this char ch)
        {
            return char.IsHighSurrogate(ch);
        }

        public static bool IsSurrogateTrail(this char ch)
        {
            return char.IsLowSurrogate(ch);
        }
    }
}
