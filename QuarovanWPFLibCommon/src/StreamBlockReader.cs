/*
 * Reads an already opened binary stream sequentially in fixed-size blocks, wrapping each block
 * with a byte-order flag. Position and length come straight from the stream, so Seek and
 * GetDataBlock share the stream's current position, and the stream must support seeking and
 * Length.
 */
using System.IO;

namespace Quarovan.WPFLib.Common {
    /// <summary>
    /// バイナリストリームをシーケンシャルに読む。
    /// </summary>
    public class StreamBlockReader {
        /// <summary>
        /// StreamBlockReaderを作成する。
        /// </summary>
        /// <param name="stream">オープンしたストリームを渡す。</param>
        /// <returns>作成したStreamBlockReaderを返す。streamがnullの場合はnull。</returns>
        public static StreamBlockReader CreateReader(Stream stream) {
            // A null stream gives a null reader rather than an exception, so callers must check
            // the result.
            if (stream == null) return null;
            return new StreamBlockReader(stream);
        }

        //Readerを作成する際には、Openは終了している前提
        protected StreamBlockReader(Stream stream) {
            _stream = stream;
        }

        /// <summary>
        /// 現在読み込んでいるポイントを指定した位置に移動する。ただし範囲は超えられない。
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool Seek(long position) {
            // Valid targets are 0 through Length-1. Seeking exactly to the end is refused, and for
            // an empty stream every seek fails.
            if (position < 0 || position >= Length) return false;
            return (_stream.Seek(position, SeekOrigin.Begin) == position);
        }

        /// <summary>
        /// 一応デフォルトはビックエンディアン
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public StreamDataBlock GetDataBlock(int length) {
            return GetDataBlock(length, true);
        }

        /// <summary>
        /// 指定したデータ長分データを取得し、DataBlockを返す。
        /// 残りが足りなくてチャンクを読めない場合、nullが返る。
        /// </summary>
        /// <param name="length">=数</param>
        /// <returns></returns>
        public StreamDataBlock GetDataBlock(int length, bool isbigendian) {
            // Refuses a block that would run past the end. For example, at position 8 of a 10-byte
            // stream, a length of 4 gives 12 > 10, so the result is null and the position does not
            // move.
            if (CurrentPosition + length > Length) return null;

            byte[] readbuf = new byte[length];

            // A short read also returns null, but the position has already advanced by however
            // many bytes were read.
            if (_stream.Read(readbuf, 0, length) != length) return null;

            return new StreamDataBlock(readbuf, isbigendian);
        }

        /// <summary>
        /// チャンクの開始位置。
        /// </summary>
        public long CurrentPosition { get { return _stream.Position; } }

        /// <summary>
        /// ストリーム全体の大きさ
        /// </summary>
        public long Length { get { return _stream.Length; } }

        private Stream _stream;
    }
}
