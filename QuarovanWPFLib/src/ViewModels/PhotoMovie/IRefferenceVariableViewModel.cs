/*
 * The counterpart of IDefineVariableViewModel: it receives a defining view model to attach to or
 * to initialize from.
 */
using System.Windows.Media.Animation;
using System.Windows;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public interface IRefferenceVariableViewModel
	{
		void AttachTarget(IDefineVariableViewModel target);	// 参照先が判明した場合のイベント通知を受けるのはモデル側ね
		void InitializeByTarget(IDefineVariableViewModel target);
	}
}
