/*
 * Filters a CAudioEncodeCollection of encoder settings by requested channel count, sampling rate
 * and bit depth. A value of 0 (Ignore) on the request side, or 0 in an element's own field, acts
 * as a wildcard. ParamPick returns every element that passes the three tests, in collection order.
 * GetParamPickMatch returns the index of the first such element that also passes an
 * exact-or-wildcard bitrate test. GetParamPickNearest works the same way but falls back to the
 * element with the closest bitrate. All three walk the collection by index through GetCount and
 * GetElement, and all three throw BasicException when the collection is null.
 */
namespace Quarovan.WPFLib.Audio
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using Quarovan.WPFLibCore;
    using Quarovan.WPFLib.Common;

    /// <summary>
    /// 音声エンコードプロパティ用のヘルパ
    /// </summary>
    public static class AudioEncodeParamPicker
    {
        /// <summary>
        /// "Ignore"に相当する値
        /// </summary>
        public const int Ignore = 0;

        /// <summary>
        /// 44k
        /// </summary>
        public const int Sample44K = 44100;

        /// <summary>
        /// 48k
        /// </summary>
        public const int Sample48K = 48000;

        /// <summary>
        /// 条件でマッチさせる組み合わせを抽出する
        /// </summary>
        /// <param name="collection">エンコードリスト</param>
        /// <param name="channels">指定のチャネル数 0は任意</param>
        /// <param name="sampling">指定のサンプリングレート 0は任意</param>
        /// <param name="bits">指定のビット数 0は任意</param>
        /// <returns></returns>
        public static CAudioEncodeElement[] ParamPick(CAudioEncodeCollection collection, int channels, int sampling, int bits)
        {
            if (collection == null)
            {
                throw new BasicException(BasicErrorCode.NullPointerException, "collection", typeof(AudioEncodeParamPicker));
            }

            List<CAudioEncodeElement> list = new List<CAudioEncodeElement>();

            uint count = collection.GetCount();
            for (uint ii = 0; ii < count; ii++)
            {
                CAudioEncodeElement element = collection.GetElement(ii);
                // Each test passes when the request is Ignore, the element field is 0, or the two
                // are equal. For example, requesting 2 channels keeps elements with 2 or 0
                // channels and drops those with 1.
                if (channels == Ignore || element.Channels == 0 || channels == element.Channels)
                {
                    if (sampling == Ignore || element.SamplesPerSec == 0 || sampling == element.SamplesPerSec)
                    {
                        if (bits == Ignore || element.BitsPerSample == 0 || bits == element.BitsPerSample)
                        {
                            list.Add(element);
                        }
                    }
                }
            }

            // An empty collection, or one where no element passes, yields an empty array rather
            // than null.
            return list.ToArray();
        }

        /// <summary>
        /// 条件に一致するインデックスを取得する
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="channels"></param>
        /// <param name="sampling"></param>
        /// <param name="bits"></param>
        /// <param name="bitrate"></param>
        /// <returns></returns>
        public static int GetParamPickMatch(CAudioEncodeCollection collection, int channels, int sampling, int bits, int bitrate)
        {
            if (collection == null)
            {
                throw new BasicException(BasicErrorCode.NullPointerException, "collection", typeof(AudioEncodeParamPicker));
            }

            uint count = collection.GetCount();
            for (uint ii = 0; ii < count; ii++)
            {
                CAudioEncodeElement element = collection.GetElement(ii);
                if (channels == Ignore || element.Channels == 0 || channels == element.Channels)
                {
                    if (sampling == Ignore || element.SamplesPerSec == 0 || sampling == element.SamplesPerSec)
                    {
                        if (bits == Ignore || element.BitsPerSample == 0 || bits == element.BitsPerSample)
                        {
                            // A hit needs a nonzero requested bitrate that either equals the
                            // element's bitrate or meets an element bitrate of 0. The first such
                            // element in collection order wins.
                            if (bitrate != Ignore)
                            {
                                if (bitrate == element.Bitrate)
                                {
                                    return (int)ii;
                                }

                                if (element.Bitrate == 0)
                                {
                                    // エンコーダ指定が無い場合も無条件的に通す
                                    return (int)ii;
                                }
                            }
                        }
                    }
                }
            }

            // -1 means no element passed every test, which includes the case of an empty
            // collection.
            return -1;
        }

        /// <summary>
        /// 条件に一致するインデックスを取得する
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="channels"></param>
        /// <param name="sampling"></param>
        /// <param name="bits"></param>
        /// <param name="bitrate"></param>
        /// <returns></returns>
        public static int GetParamPickNearest(CAudioEncodeCollection collection, int channels, int sampling, int bits, int bitrate)
        {
            if (collection == null)
            {
                throw new BasicException(BasicErrorCode.NullPointerException, "collection", typeof(AudioEncodeParamPicker));
            }

            uint count = collection.GetCount();
            long min = long.MaxValue;
            int indexMin = -1;

            for (uint ii = 0; ii < count; ii++)
            {
                CAudioEncodeElement element = collection.GetElement(ii);
                if (channels == Ignore || element.Channels == 0 || channels == element.Channels)
                {
                    if (sampling == Ignore || element.SamplesPerSec == 0 || sampling == element.SamplesPerSec)
                    {
                        if (bits == Ignore || element.BitsPerSample == 0 || bits == element.BitsPerSample)
                        {
                            // An exact or wildcard bitrate match returns at once, so the
                            // nearest-distance tracking below only decides when no element matches
                            // this way.
                            if (bitrate != Ignore)
                            {
                                if (bitrate == element.Bitrate)
                                {
                                    return (int)ii;
                                }

                                if (element.Bitrate == 0)
                                {
                                    // エンコーダ指定が無い場合も無条件的に通す
                                    return (int)ii;
                                }
                            }

                            // 最も近いものを探す
                            if (indexMin < 0)
                            {
                                // The first element that passes the filters seeds the minimum, so
                                // indexMin stays -1 only when nothing passed.
                                indexMin = (int)ii;
                                min = Math.Abs((bitrate - element.Bitrate));
                            }
                            else
                            {
                                long val = Math.Abs((bitrate - element.Bitrate));
                                // Strict less-than keeps the earlier index on ties. Example: a
                                // request of 128 with candidates 96, 192 and 112 gives distances
                                // 32, 64 and 16, so the index of 112 is returned. With Ignore as
                                // the request, the distance is the element's own bitrate, so the
                                // lowest bitrate wins.
                                if (val < min)
                                {
                                    indexMin = (int)ii;
                                    min = val;
                                }
                            }
                        }
                    }
                }
            }

            return indexMin;
        }

    }
}
