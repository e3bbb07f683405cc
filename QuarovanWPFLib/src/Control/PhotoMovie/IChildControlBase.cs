/*
 * A disposable contract for child controls that repeats much of IBasicChildControl. It adds a WPF
 * DataContext, a settable parent CanvasControl, contents duration and rendering scale. It also
 * adds rendering set-up against a CD2DRenderTarget, drawing with a DesignMatrix4x4, and animation
 * recalculation and cache release. Resource checks into a list of strings, point hit testing, and
 * preparing the next frame at a time complete it.
 */
using System;
using Quarovan.WPFLibCore;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Behavior;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
	public interface IChildControlBase : IDisposable
	{
		// DesignerItemの継承　WPF専用
		object DataContext { get; set; }

		// DesignerItemの相当箇所　共通インタフェース
		void DoUpdate();
		void   AddAnimation( string name, AnimationAction add );
		void RemoveAnimation( string name, AnimationAction remove );
		/// <summary>
		/// The out parameter is typed IBasicChildControl, so resolved targets use the other control
		/// contract.
		/// </summary>
		string GetAnimationTarget( string name, out IBasicChildControl target );
		object GetValue( DependencyProperty dp );
		string ObjectName { get; }
		bool AnimationDirty { get; set; }
		CanvasControl ParentCanvas { get; set; }
		long Duration { get; }
		long ContentsDuration { get; }
		Size GetRenderingScale();
		void StandBy( StandByControlParam param );
		void StandByRunningPreview( long time );
		void ReleaseResource( StandByControlParam param );
		void CalcSetUp( CD2DRenderTarget rendertarget );	
		void DoRender( CD2DRenderTarget rendertargt, DesignMatrix4x4 matrix );
		void RecalcAnimation();
		void ReleaseCache();

		void ResourceCheck(List<string> checklist);
		object GetControl(string name);
		DependencyObject HitTest( Point pt );
		/// <summary>
		/// This returns a bool, unlike StandByRunningPreview, which also takes a time.
		/// </summary>
		bool StandByNextFrame( long time );
	}
}
