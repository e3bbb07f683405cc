/*
 * Wraps scene variable view models as VarElement objects for the UI: CreateVarElement picks the
 * wrapper by the view model's type, the base class reads name, caption and explanation, and each
 * subclass forwards its settings to the typed view model and raises a change notification on every
 * setter. Read-only values such as durations and source sizes pass straight through without
 * notifications.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.ViewModels.PhotoMovie;


namespace Quarovan.WPFLib.AppHandler
{
	public abstract class VarElement : NotificationObject
	{
		#region private
		/// <summary>
		/// The variable's view model; each subclass keeps the same object in its own typed field.
		/// </summary>
		private ResourceViewModelBase _target;
		#endregion // private

		#region constructors
		public VarElement(ResourceViewModelBase target)
		{
			_target = target;
		}
		#endregion // constructors

		#region static

		/// <summary>
		/// Type tests run in this order and the first match wins; anything else returns null, which
		/// AttachVariable treats as no wrapper. Example: a SceneDoubleRefViewModel becomes a
		/// DoubleVarElement.
		/// </summary>
		public static VarElement CreateVarElement(object target)
		{
			if (target as SceneStringRefViewModel != null)
			{
				return new StringVarElement(target as SceneStringRefViewModel);
			}
			else if (target as SceneDoubleRefViewModel != null)
			{
				return new DoubleVarElement(target as SceneDoubleRefViewModel);
			}
			else if (target as SceneImageVariableViewModel != null)
			{
				return new ImageVarElement(target as SceneImageVariableViewModel);
			}
			else if (target as SceneStockImageViewModel != null)
			{
				return new StockImageElement(target as SceneStockImageViewModel);
			}
			else
			{
				return null;
			}
		}
		#endregion // static


		#region Property

		public string Name
		{
			// Name comes from the view model's ObjectName, which ChildSceneElement's name lookups
			// compare against.
			get { return _target.ObjectName; }
		}

		public string Caption
		{
			// Caption and Explanation are read by property name, and the as-cast gives null when
			// the value is not a string.
			get { return _target.GetPropValue("Caption") as string; }
		}

		public string Explanation
		{
			get { return _target.GetPropValue("Explanation") as string; }
		}
		#endregion // Property
	}

	/// <summary>
	/// 変数定義としてテキストがある時、SceneVariableで指定した
	/// エレメントからとりだします。UIに出して値の変更が可能です
	/// </summary>
	public class StringVarElement : VarElement
	{
		#region private
		/// <summary>
		/// Typed reference to the same object as the base target, so Value can be read without
		/// casts.
		/// </summary>
		private SceneStringRefViewModel _target;
		#endregion // private


		public StringVarElement(SceneStringRefViewModel target)
			: base(target)
		{
			_target = target;
		}


		#region Property

		public string Value
		{
			// Writes go straight to the scene view model, and only the Value notification is
			// raised here.
			get { return _target.Value; }
			set
			{
				_target.Value = value;
				RaisePropertyChanged("Value");
			}
		}
		#endregion // Property
	}

	/// <summary>
	/// 変数定義として実数値がある時、SceneVariableで指定した
	/// エレメントからとりだします。UIに出して値の変更が可能です
	/// </summary>
	public class DoubleVarElement : VarElement
	{
		#region private
		private SceneDoubleRefViewModel _target;
		#endregion // private

		public DoubleVarElement(SceneDoubleRefViewModel target)
			: base(target)
		{
			_target = target;
		}

		#region Property

		public double Value
		{
			// Same pass-through as StringVarElement.Value, for a double.
			get { return _target.Value; }
			set
			{
				_target.Value = value;
				RaisePropertyChanged("Value");
			}
		}

		#endregion // Property
	}

	/// <summary>
	/// 変数定義として画像がある時、SceneVariableで指定した
	/// エレメントからとりだします。UIからソース画像を変更することが出来ます．
	/// </summary>
	public class ImageVarElement : VarElement
	{

		#region private
		/// <summary>
		/// Typed reference to the image variable; every property below forwards to it.
		/// </summary>
		private SceneImageVariableViewModel _target;
		#endregion // private

		public ImageVarElement(SceneImageVariableViewModel target)
			: base(target)
		{
			_target = target;
		}


		#region Property

		public string Source
		{
			get { return _target.Source; }
			set
			{
				// Changing Source raises only Source; derived read-only values such as
				// CalcDuration, SourceDuration, SourceWidth and SourceHeight are not announced by
				// this wrapper.
				_target.Source = value;
				RaisePropertyChanged("Source");
			}
		}

		public long BeginPosition
		{
			get { return _target.BeginPosition; }
			set
			{
				_target.BeginPosition = value;
				RaisePropertyChanged("BeginPosition");
			}
		}

		public double Pitch
		{
			get { return _target.Pitch; }
			set
			{
				_target.Pitch = value;
				RaisePropertyChanged("Pitch");
			}
		}
		public bool ClipImage
		{
			get { return _target.ClipImage; }
			set
			{
				_target.ClipImage = value;
				RaisePropertyChanged("ClipImage");
			}
		}


		public double BaseImageScale
		{
			// BaseImageScale, BaseImageTranslate and BaseImageRotate each write one setting of the
			// view model and announce only that property.
			get { return _target.BaseImageScale; }
			set { _target.BaseImageScale = value;
				RaisePropertyChanged("BaseImageScale");
			}
		}

		public Point BaseImageTranslate
		{
			get { return _target.BaseImageTranslate; }
			set
			{
				_target.BaseImageTranslate = value;
				RaisePropertyChanged("BaseImageTranslate");
			}
		}

		public double BaseImageRotate
		{
			get { return _target.BaseImageRotate; }
			set
			{
				_target.BaseImageRotate = value;
				RaisePropertyChanged("BaseImageRotate");
			}
		}

		public RotateMode SourceRotate
		{
			get { return _target.SourceRotate; }
			set
			{
				_target.SourceRotate = value;
				RaisePropertyChanged("SourceRotate");
			}
		}

		public Thickness SourceTrimming
		{
			get { return _target.SourceTrimming; }
			set
			{
				_target.SourceTrimming = value;
				RaisePropertyChanged("SourceTrimming");
			}
		}

		public StretchMode Stretch
		{
			get { return _target.Stretch; }
			set
			{
				_target.Stretch = value;
				RaisePropertyChanged("Stretch");
			}
		}

		public ObjectAlignHorz StretchHorzAlign
		{
			get { return _target.StretchHorzAlign; }
			set
			{
				_target.StretchHorzAlign = value;
				RaisePropertyChanged("StretchHorzAlign");
			}
		}

		public ObjectAlignVert StretchVertAlign
		{
			get { return _target.StretchVertAlign; }
			set
			{
				_target.StretchVertAlign = value;
				RaisePropertyChanged("StretchVertAlign");
			}
		}

		/// <summary>
		/// エフェクトは基底クラスで定義してるからシーン変数には直接かかれてないよ
		/// </summary>
		public System.Collections.ICollection Effects
		{
			get { return _target.Effects; }
		}

		public long CalcDuration
		{
			// The read-only values from here on are read live from the view model, and none raise
			// notifications from this wrapper.
			get { return _target.CalcDuration; }
		}

		public long SourceDuration
		{
			get { return _target.SourceDuration; }
		}

		public double SourceWidth
		{
			get { return _target.SourceWidth; }
		}

		public double SourceHeight 
		{ 
			get { return _target.SourceHeight;}
		}
  
		public bool IsSeeking 
		{
			get { return _target.IsSeeking; }
		}
		
		public double SourceFramerate 
		{
			get { return _target.SourceFramerate; }
		}
		
		public string SourceFormat
		{
			get { return _target.SourceFormat; }
		}
		#endregion // Property


	}

	/// <summary>
	/// 変数定義として画像ストックがある時、SceneVariableで指定した
	/// エレメントからとりだします。UIからソース画像を変更することが出来ます．
	/// </summary>
	public class StockImageElement : VarElement
	{

		#region private
		/// <summary>
		/// Stock image variant: it has most of ImageVarElement's settings, but has IsLoop and lacks
		/// the base image scale, translate, rotate, clip and stretch settings.
		/// </summary>
		private SceneStockImageViewModel _target;
		#endregion // private

		public StockImageElement(SceneStockImageViewModel target)
			: base(target)
		{
			_target = target;
		}


		#region Property

		public string Source
		{
			get { return _target.Source; }
			set
			{
				// As in ImageVarElement, setting Source announces only Source.
				_target.Source = value;
				RaisePropertyChanged("Source");
			}
		}

		public long BeginPosition
		{
			get { return _target.BeginPosition; }
			set
			{
				_target.BeginPosition = value;
				RaisePropertyChanged("BeginPosition");
			}
		}
		public double Pitch
		{
			get { return _target.Pitch; }
			set
			{
				_target.Pitch = value;
				RaisePropertyChanged("Pitch");
			}
		}

		public RotateMode SourceRotate
		{
			get { return _target.SourceRotate; }
			set
			{
				_target.SourceRotate = value;
				RaisePropertyChanged("SourceRotate");
			}
		}

		public Thickness SourceTrimming
		{
			get { return _target.SourceTrimming; }
			set
			{
				_target.SourceTrimming = value;
				RaisePropertyChanged("SourceTrimming");
			}
		}

		public bool IsLoop
		{
			// IsLoop forwards to the stock image view model like the other settings.
			get { return _target.IsLoop; }
			set
			{
				_target.IsLoop = value;
				RaisePropertyChanged("IsLoop");
			}
		}

		/// <summary>
		/// エフェクトは基底クラスで定義してるからシーン変数には直接かかれてないよ
		/// </summary>
		public System.Collections.ICollection Effects
		{
			get { return _target.Effects; }
		}

		public long CalcDuration
		{
			// Read live from the view model on each access, with no notification from this
			// wrapper.
			get { return _target.CalcDuration; }
		}

		public long SourceDuration
		{
			get { return _target.SourceDuration; }
		}

		public double SourceWidth
		{
			get { return _target.SourceWidth; }
		}

		public double SourceHeight
		{
			get { return _target.SourceHeight; }
		}

		public bool IsSeeking
		{
			get { return _target.IsSeeking; }
		}

		public double SourceFramerate
		{
			get { return _target.SourceFramerate; }
		}

		public string SourceFormat
		{
			get { return _target.SourceFormat; }
		}
		#endregion // Property


	}



}
