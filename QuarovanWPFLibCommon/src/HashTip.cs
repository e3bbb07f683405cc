/*
 * Pairs a stored object with a reference count that starts at 1; AddRef raises the count, and
 * Release lowers it and returns the new count.
 */
using System;

namespace Quarovan.WPFLib.Common
{
	internal class HashTip
	{
		public HashTip( Object target )
		{
			RefCount = 1;
			Value = target;
		}

		public void AddRef()
		{
			RefCount += 1;
		}

		/// <summary>
		/// Referenceカウンタを1つ下げる
		/// </summary>
		/// <returns> カウンタが 0 なら 0 それ以外は0以上の値</returns>
		public int Release()
		{
			RefCount -= 1;

			return RefCount;
		}

		public Int32 RefCount
		{
			get;
			private set;
		}

		public Object Value
		{
			get;
			private set;
		}
	}
}
