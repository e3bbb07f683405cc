/*
 * Event argument carrying one string, fixed at construction and read-only afterwards.
 */
using System;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	/// <summary>
	/// 文字列を運ぶイベント引数
	/// </summary>
	public class StringEventArgs : EventArgs
	{
		public StringEventArgs(string data)
		{
			Value = data;
		}
		public string Value { get; private set; }
	}
}
