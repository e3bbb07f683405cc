/*
 * Wraps an audio model element for data binding. Attach type-checks the object it is given, and
 * Parse stores it and builds one animation view model per model animation. Most properties read
 * and write straight through to the stored model and raise change notification, so they need
 * Attach to have run first. Before output, RecalcLists copies the order of the view-model
 * animations back into the model. OutputBody leaves the writing to the model, and GetViewModel
 * searches this object and then its animations by name.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using AudioModel = Quarovan.WPFLib.Model.PhotoMovie.Audio;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// Pictureが返してくれるangryUselessと日々格闘するViewModelクラス
    /// </summary>
    public class AudioViewModel : PencilViewModelBase , IBasicViewModel
    {
        #region データ

		/// <summary>
		/// Shared 1×1 size, returned by MyLogicalSize and by both CalcSize overloads.
		/// </summary>
		private static Size _normsize=new Size(1.0f,1.0f);
		private AudioModel _audioelement;
		private ObservableCollection<IBasicViewModel> _animations;
		/// <summary>
		/// Held only in the view model, not on the audio model, unlike the other timing values.
		/// </summary>
		private long _sourceduration = 0;
		
        #endregion

        #region コンストラクタ

        /// <summary>
        /// 特にやることはありません。Scene()以上！。
        /// </summary>
        /// <param name="handler">コンテキスト</param>
        public AudioViewModel(ContextHandlerViewModel handler)
        {
			Handler=handler;
			Animations=new ObservableCollection<IBasicViewModel>();
        }

        #endregion

        #region パブリックメソッド

		/// <summary>
		/// Rejects a null argument, or one that is not an Audio model, with PhotoMovieException
		/// before handing the model to Parse. The cast error carries the argument's runtime type
		/// name.
		/// </summary>
		public void Attach(object elm)
		{
			if(elm==null)
			{
				throw new PhotoMovieException(BasicErrorCode.ArgIsNull, "elm", GetType());
			}
			AudioModel el=elm as AudioModel;
			if(el==null)
			{
				throw new PhotoMovieException(BasicErrorCode.InvalidCast, elm.GetType().FullName, GetType());
			}
			Parse(el);
		}

		/// <summary>
		/// Stores the model first, then builds a fresh animation collection. Each entry's view
		/// model is created from the model's TargetViewModel name. It must derive from
		/// AnimationViewModelBase, otherwise an exception is thrown before it is attached.
		/// </summary>
		protected virtual void Parse(AudioModel elm)
		{
			if(elm==null)
			{
				throw new PhotoMovieException(BasicErrorCode.ArgIsNull, "elm", GetType());
			}
			_audioelement=elm;

			//Animations
			ObservableCollection<IBasicViewModel> animes=new ObservableCollection<IBasicViewModel>();
			foreach(WPFLib.Model.PhotoMovie.IBasicModelElement item in elm.Animations)
			{
				IBasicViewModel vm=CreateViewModel(item.TargetViewModel);
				if(vm is AnimationViewModelBase)
				{
					vm.Attach(item);
					animes.Add(vm);
				}
				else
				{
					throw new PhotoMovieException(BasicErrorCode.InvalidVMObject, "(AnimationViewModelBase):" + vm.GetType().FullName, GetType());
				}
			}
			// The collection is swapped in only after every animation is built, so one change
			// notification covers the whole list.
			Animations=animes;
		}

		/// <summary>
		/// Copies the model, then creates a new view model chosen by the copy's TargetViewModel and
		/// attaches the copy to it. The result is null when that view model is not a
		/// PencilViewModelBase.
		/// </summary>
		protected override PencilViewModelBase CloneBody()
		{
			WPFLib.Model.PhotoMovie.IBasicModelElement mdl=_audioelement.Clone();
			IBasicViewModel ret=ObjectCreator.CreateViewModel(mdl.TargetViewModel, Handler);
			ret.Attach(mdl);
			return ret as PencilViewModelBase;
		}

		protected IBasicViewModel CreateViewModel(string viewmodelname)
		{
			return ObjectCreator.CreateViewModel(viewmodelname, Handler);
		}

		protected override void OutputBody(System.Xml.XPath.IXPathNavigable dest, System.Xml.XmlDocument xmldoc)
		{
			_audioelement.Output(dest, xmldoc);
		}

		/// <summary>
		/// Clears the model's animation list and refills it in view-model order, so any reordering
		/// in Animations reaches the model. Each animation refreshes its own lists before its
		/// AttachedModel is read.
		/// </summary>
		public override void RecalcLists()
		{
			_audioelement.Animations.Clear();
			foreach(IBasicViewModel model in Animations)
			{
				model.RecalcLists();
				WPFLib.Model.PhotoMovie.IBasicModelElement item=model.AttachedModel as WPFLib.Model.PhotoMovie.IBasicModelElement;
				_audioelement.Animations.Add(item);
			}
		}

		/// <summary>
		/// Depth-first search: this object is checked first, then each animation is asked in order,
		/// and the first non-null hit is returned. Returns null when nothing matches.
		/// </summary>
		public IBasicViewModel GetViewModel(string name)
		{
			if(ObjectName==name)
			{
				return this;
			}
			foreach(IBasicViewModel model in Animations)
			{
				if(model!=null)
				{
					IBasicViewModel ret=model.GetViewModel(name);
					if(ret!=null)
					{
						return ret;
					}
				}
			}
			return null;
		}

		public IBasicViewModel GetViewModel(string name, string prop)
		{
			// Same search, but this object matches only if ViewModelHelper also finds a property
			// named prop on it.
			if(ObjectName==name && ViewModelHelper.GetPropType(this, prop)!=null)
			{
				return this;
			}
			foreach(IBasicViewModel model in Animations)
			{
				if(model!=null)
				{
					IBasicViewModel ret=model.GetViewModel(name, prop);
					if(ret!=null)
					{
						return ret;
					}
				}
			}
			return null;
		}
		#endregion

        #region プロパティ
		public IBasicViewModel Parent { get; set; }
		/// <summary>
		/// Both overloads ignore their arguments and return the shared 1×1 size.
		/// </summary>
		public System.Windows.Size CalcSize(System.Windows.Size sz)
		{
			return _normsize;
		}

		public System.Windows.Size CalcSize(System.Windows.Size sz, System.Windows.Size canvassize)
		{
			return _normsize;
		}

		public System.Windows.Size MyLogicalSize
		{
			get
			{
				return _normsize;
			}
		}

		/// <summary>
		/// handlerプロパティへの参照です
		/// </summary>
		protected ContextHandlerViewModel Handler { get; set; }

		/// <summary>
		/// アタッチされるコントロールの仕様を記す文字列。
		/// ちなみに仮仕様です
		/// </summary>
		public virtual string TargetControl
		{
			get { return "AudioContext"; }
		}

		/// <summary>
		/// アタッチされるモデルの仕様を記す文字列。
		/// ちなみにこれも仮仕様
		/// </summary>
		public virtual string TargetModel
		{
			get { return "Audio"; }
		}

		/// <summary>
		/// アタッチされたModelを幻想ではなしに返す
		/// </summary>
		public override object AttachedModel
		{
			get
			{
				return _audioelement;
			}
		}

		#region プロパティ

		public string ObjectName
		{
			get
			{
				return _audioelement.Name;
			}
			set
			{
			}
		}

		[Converter(typeof(BoolConverter))]
		public bool Active
		{
			get
			{
				return _audioelement.Active;
			}
			set
			{
				_audioelement.Active=value;
				RaisePropertyChanged("Active");
			}
		}

		public ObservableCollection<IBasicViewModel> Animations
		{
			get { return _animations; }
			private set { _animations=value; RaisePropertyChanged("Animations"); }
		}

		/// <summary>
		/// Each setter writes to the model before raising notification, so bound readers see the
		/// new value.
		/// </summary>
		[Converter(typeof(TimeToLongConverter))]
		public long BeginTime
		{
			get { return _audioelement.BeginTime; }
			set { _audioelement.BeginTime=value; RaisePropertyChanged("BeginTime"); }
		}

		[Converter(typeof(TimeToLongConverter))]
		public long Duration
		{
			get { return _audioelement.Duration; }
			set { _audioelement.Duration=value; RaisePropertyChanged("Duration"); }
		}

		[Converter(typeof(TimeToLongConverter))]
		public long BeginPosition
		{
			get { return _audioelement.BeginPosition; }
			set { _audioelement.BeginPosition=value; RaisePropertyChanged("BeginPosition"); }
		}

		public string Source
		{
			get { return _audioelement.Source; }
			set { _audioelement.Source=value; RaisePropertyChanged("Source"); }
		}

		[Converter(typeof(TimeToLongConverter))]
		public long SourceDuration
		{
			get { return _sourceduration; }
			set { _sourceduration=value; RaisePropertyChanged("SourceDuration"); }
		}

		[Converter(typeof(DoubleConverter))]
		public double BaseVolume
		{
			get { return _audioelement.BaseVolume; }
			set { _audioelement.BaseVolume=value; RaisePropertyChanged("BaseVolume"); }
		}

		[Converter(typeof(BoolConverter))]
		public bool Loop
		{
			get { return _audioelement.Loop; }
			set { _audioelement.Loop=value; RaisePropertyChanged("Loop"); }
		}
		#endregion
		#endregion
	}
}
