/*
 * Declares AnimationCreateDelegate, which builds an AnimationAction from a view model. It also
 * declares IBasicChildControl, a disposable contract for child controls. That contract covers
 * updating, adding and removing named animations, resolving an animation target, reading
 * dependency properties, and stand-by and release driven by StandByControlParam.
 */
using System;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Control.PhotoMovie;

namespace Quarovan.WPFLib.Control
{
	public delegate AnimationAction AnimationCreateDelegate(Quarovan.WPFLib.ViewModels.PencilViewModelBase viewmodel);
	public interface IBasicChildControl : IDisposable
	{
		void DoUpdate();
		void   AddAnimation( string name, AnimationAction add );
		void RemoveAnimation( string name, AnimationAction remove );
		/// <summary>
		/// The resolved control comes back through the out parameter, and a string comes back as
		/// the return value.
		/// </summary>
		string GetAnimationTarget( string name, out IBasicChildControl target );
		object GetValue( DependencyProperty dp );
		string ObjectName { get; }
		bool AnimationDirty { get; set; }
		long Duration { get; }
		bool Active { get; set; }
		void StandBy( StandByControlParam param );
		void ReleaseResource( StandByControlParam param );
		object ActualValueGetter(string prop);
		object GetControl(string name);

		// ここからはアニメーションの存在を把握するためのAPI群
		long AnimationTime{get;}
		long AnimationDuration{get;}
		Quarovan.WPFLib.Common.AnimationLoopType ActiveAnimationLoop{get;}
		int ActiveAnimationLoopCount{get;}
		long ActiveAnimationLoopTime{get;}
        /// <summary>
        /// These per-stage members take a PlayStage and sit beside the unstaged timing members
        /// above.
        /// </summary>
        long AnimationTimeByStage(PlayStage stage);
        long AnimationDurationByStage(PlayStage stage);
        AnimationLoopType ActiveAnimationLoopByStage(PlayStage stage);
        int ActiveAnimationLoopCountByStage(PlayStage stage);
        long ActiveAnimationLoopTimeByStage(PlayStage stage);
	}
}
