using System.Windows;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public enum PlayStatus
	{
		/// <summary>
		/// Not attached yet.
		/// </summary>
		Initial,			//アタッチもしていない場合
		Stop,				//停止している
		/// <summary>
		/// Previewing without changes.
		/// </summary>
		Preview,			//ちぇいんじなしでプレビュー中
		/// <summary>
		/// Creating without changes.
		/// </summary>
		PreRender,			//ちぇいんじなしで作成中
		/// <summary>
		/// Interrupted state.
		/// </summary>
		StopPreRender,		//中断状態
	}
}
