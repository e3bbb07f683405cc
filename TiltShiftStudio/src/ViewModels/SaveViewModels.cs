/*
 * Saves and loads projects. SaveDataStorage collects, from a MainViewModel, the sound and movie
 * settings, the current edit state, two editor flags and one EffectTipStorage per effect state,
 * then writes them as XML under a fixed root tag through SerializeSupport. The members it writes
 * are marked with Saved attributes that name a converter. Import checks the root element, reads
 * the values, clears source files that fail validation, and only then writes everything into the
 * view model and rebuilds the effect-state collection. SetInitial should run first, because it
 * publishes the starting state as the Default that new EffectTipStorage and EtcParam objects copy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Windows.Data;
using System.Xml.XPath;
using System.Xml;

using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Common;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace TiltShiftStudio.ViewModels
{
	/// <summary>
	/// Converts EasingParamater to and from its name. ConvertBack produces the name and Convert
	/// parses it back. Input of the wrong type or null falls back to Default.
	/// </summary>
	public class EasingParamaterConverter : IValueConverter
	{
		/// <summary>
		/// This is never assigned, so it holds the enum's zero value.
		/// </summary>
		private static readonly EasingParamater Default;

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!( value is EasingParamater))	return Default.ToString();
			return ((EasingParamater)value).ToString();
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			String str = value as String;
			if (str == null)	return Default;
			// Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
			// not in the enum; nothing catches it in this method.
			return Enum.Parse(typeof(EasingParamater), str);
		}
	}



	/// <summary>
	/// A flat snapshot of one effect state that can be saved: the tilt-shift, edge, contrast and
	/// brightness values, the base image transform, the easing, and the position in time.
	/// </summary>
	public class EffectTipStorage
	{
		private static EffectTipStorage _default;

		public EffectTipStorage()
		{
			// Default stays null until SetInitial runs; before that, every value keeps its type
			// default (0, the origin point, or the zero enum).
			if (Default != null)	// Copy initial state
			{
				Position = Default.Position;
				TiltScale = Default.TiltScale;
				TiltCenterPosition = Default.TiltCenterPosition;
				TiltFocusArea = Default.TiltFocusArea;
				TiltGradArea = Default.TiltGradArea;
				TiltDegree = Default.TiltDegree;
				TiltSaturation = Default.TiltSaturation;
				TiltHorzPosition = Default.TiltHorzPosition;
				TiltCircleRatio = Default.TiltCircleRatio;
				EdgeRadius = Default.EdgeRadius;
				Contrast = Default.Contrast;
				Brightness = Default.Brightness;
				ImageScale = Default.ImageScale;
				ImageTranslate = Default.ImageTranslate;
				ImageRotate = Default.ImageRotate;
				EasingParam = Default.EasingParam;
			}
		}

		public void Export(EffectStateViewModel vm)
		{
			Position = vm.StateTimeRatio;
			// GetPropValue returns object, and the unboxing cast throws InvalidCastException if
			// the effect holds the value as another type.
			TiltScale = (double)vm.TiltShiftEffect.GetPropValue("Scale");
			TiltCenterPosition = (double)vm.TiltShiftEffect.GetPropValue("CenterPosition");
			TiltFocusArea = (double)vm.TiltShiftEffect.GetPropValue("FocusArea");
			TiltGradArea = (double)vm.TiltShiftEffect.GetPropValue("GradArea");
			TiltDegree = (double)vm.TiltShiftEffect.GetPropValue("Degree");
			TiltSaturation = (double)vm.TiltShiftEffect.GetPropValue("Saturation");
			TiltHorzPosition = (double)vm.TiltShiftEffect.GetPropValue("HorzPosition");
			TiltCircleRatio = (double)vm.TiltShiftEffect.GetPropValue("CircleRatio");
			EdgeRadius = (double)vm.EdgeShadowEffect.GetPropValue("Radius");

			Contrast = (double)vm.ContrastEffect.GetPropValue("Contrast");
			Brightness = (double)vm.BrightnessEffect.GetPropValue("Brightness");
			ImageScale = vm.EffectState.BaseImageScale;
			ImageTranslate = vm.EffectState.BaseImageTranslate;
			ImageRotate = vm.EffectState.BaseImageRotate;
			EasingParam = vm.EasingParam;
		}

		public void Import(EffectStateViewModel vm)
		{
			// Writes back the same sixteen values that Export reads, so Export on one state
			// followed by Import on another copies all of them.
			vm.StateTimeRatio = Position;
			vm.EasingParam = EasingParam;
			vm.TiltShiftEffect.SetPropValue("Scale", TiltScale);
			vm.TiltShiftEffect.SetPropValue("CenterPosition", TiltCenterPosition);
			vm.TiltShiftEffect.SetPropValue("FocusArea", TiltFocusArea);
			vm.TiltShiftEffect.SetPropValue("GradArea", TiltGradArea);
			vm.TiltShiftEffect.SetPropValue("Degree", TiltDegree);
			vm.TiltShiftEffect.SetPropValue("Saturation", TiltSaturation);
			vm.TiltShiftEffect.SetPropValue("HorzPosition", TiltHorzPosition);
			vm.TiltShiftEffect.SetPropValue("CircleRatio", TiltCircleRatio);
			vm.EdgeShadowEffect.SetPropValue("Radius", EdgeRadius);

			vm.EffectState.BaseImageScale = ImageScale;
			vm.EffectState.BaseImageTranslate = ImageTranslate;
			vm.EffectState.BaseImageRotate = ImageRotate;

			vm.ContrastEffect.SetPropValue("Contrast", Contrast);
			vm.BrightnessEffect.SetPropValue("Brightness", Brightness);
		}


		/// <summary>
		/// Each saved property names the converter that turns it into text and back; ImageTranslate
		/// is the only Point and EasingParam the only enum.
		/// </summary>
		[SavedAttribute(typeof(DoubleConverter))]	public Double Position { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double TiltScale { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double TiltCenterPosition { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double TiltFocusArea { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double TiltGradArea { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double TiltDegree { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double TiltSaturation { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double TiltHorzPosition { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public double TiltCircleRatio { get; set; }

		[SavedAttribute(typeof(DoubleConverter))]	public Double	 EdgeRadius { get; set; }

		[SavedAttribute(typeof(DoubleConverter))]	public Double	 ImageScale { get; set; }
		[SavedAttribute(typeof(PointConverter))]	public Point	 ImageTranslate { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double	 ImageRotate { get; set; }

		[SavedAttribute(typeof(DoubleConverter))]	public Double Contrast { get; set; }
		[SavedAttribute(typeof(DoubleConverter))]	public Double Brightness { get; set; }

		[SavedAttribute(typeof(EasingParamaterConverter))]	public EasingParamater EasingParam { get; set; }


		/// <summary>
		/// Assigned by SetInitial; the constructors copy from it, so instances made before that
		/// call start at zero values.
		/// </summary>
		public static EffectTipStorage Default
		{
			get { return _default; }
			set { _default = value; }
		}
	}

	/// <summary>
	/// Saves two editor-wide settings from MainViewModel, whether the edge shadow is active and the
	/// tilt-shift focus type, and copies Default in its constructor the same way EffectTipStorage
	/// does.
	/// </summary>
	public class EtcParam
	{
		private static EtcParam _default;

		public EtcParam()
		{
			if (Default != null)	// Copy initial state
			{
				EdgeActive = Default.EdgeActive;
				FocusType = Default.FocusType;
			}
		}

		public void Export(MainViewModel vm)
		{
			EdgeActive = vm.EdgeShadowEffect.Active;
			FocusType = vm.TiltShiftEffect.FocusType;
		}

		public void Import(MainViewModel vm)
		{
			vm.EdgeShadowEffect.Active = EdgeActive;
			vm.TiltShiftEffect.FocusType = FocusType;
		}

		[SavedAttribute(typeof(BoolConverter))]						public Boolean	   EdgeActive { get; set; }
		[SavedAttribute(typeof(TiltShiftFocusTypeConverter))]		public TiltShiftFocusType FocusType { get; set; }

		public static EtcParam Default
		{
			get { return _default; }
			set { _default = value; }
		}
	}

	public class SaveDataStorage : IDisposable
	{
		public SaveDataStorage()
		{
			EffectParam = new List<EffectTipStorage>();
		}

		/// <summary>
		/// The finalizer passes false and so releases nothing; only an explicit Dispose disposes
		/// MovieSetting.
		/// </summary>
		~SaveDataStorage()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)		return;
			if (MovieSetting == null)	return;

			MovieSetting.Dispose();
			MovieSetting = null;
		}

		/// <summary>
		/// The root element name written on export and required on import.
		/// </summary>
		private String			XmlRootTag	{	get { return "TiltShiftStudio"; }	}

		[SavedElementAttribute]		public SoundSettingViewModel SoundSetting { get; private set; }
		[SavedElementAttribute]		public MovieSettingViewModel MovieSetting { get; private set; }
		[SavedElementAttribute(true)]	public EffectTipStorage EditingParam { get; set; }
		[SavedElementAttribute(true)]	public EtcParam EditEtcParam { get; set; }
		/// <summary>
		/// Created in the constructor; Export appends one entry per effect state, and Import
		/// rebuilds the effect states from its entries.
		/// </summary>
		[SavedElementAttribute]		public IList<EffectTipStorage> EffectParam { get; private set; }

		/// <summary>
		/// Snapshots filled by SetInitial; of these, Import reads only InitialSoundSetting, as the
		/// starting values for sound.
		/// </summary>
		private static SoundSettingViewModel InitialSoundSetting	{ get; set; }
		private static MovieSettingViewModel InitialMovieSetting		{ get; set; }
		private static EffectTipStorage InitialEffectParam			{ get; set; }
		private static EtcParam InitialEditEtcParam					{ get; set; }

		public void Export(String filename, MainViewModel vm)
		{
			// New objects are made on every call; SoundSetting comes from the view model's factory
			// by type name, and the cast to SoundSettingViewModel uses as.
			SoundSetting = vm.CreateViewModelObject(typeof(SoundSettingViewModel).Name) as SoundSettingViewModel;
			MovieSetting = new MovieSettingViewModel();
			EditingParam = new EffectTipStorage();
			EditEtcParam = new EtcParam();

			// The edit state is wrapped in an EffectStateViewModel so EffectTipStorage.Export can
			// read the current ImageVariable the same way it reads stored effect states.
			EffectStateViewModel effectStateVM = new EffectStateViewModel();

			SoundSetting.SetTargetValue(vm);
			MovieSetting.SetTargetValue(vm);

			effectStateVM.EffectState = vm.ImageVariable;
			EditingParam.Export(effectStateVM);
			EditEtcParam.Export(vm);

			foreach (EffectStateViewModel temp in vm.EffectStateCollection)
			{
				EffectTipStorage param = new EffectTipStorage();
				param.Export(temp);
				EffectParam.Add(param);
			}

			try
			{
				// A failed write is shown in an alert that does not block, with the full exception
				// text, and is not rethrown, so the caller gets no signal that the save failed.
				SerializeSupport.DumpProperty(filename, XmlRootTag, this);
			}
			catch (Exception exception)
			{
				new AlertWindow(Application.Current.MainWindow, Properties.Resources.Alert_FailProjectWrite, exception.ToString()).Show();
			}
		}

		public void Import(String filename, MainViewModel vm)
		{
			// Before the file is read, sound settings start from the SetInitial snapshot and movie
			// settings start from the current view model.
			SoundSetting = vm.CreateViewModelObject(typeof(SoundSettingViewModel).Name) as SoundSettingViewModel;
			MovieSetting = new MovieSettingViewModel();
			EditingParam = new EffectTipStorage();
			EditEtcParam = new EtcParam();

			List<String> errorList = new List<String>();

			EffectStateViewModel effectStateVM = new EffectStateViewModel();

			SoundSetting.SetInitialValue(InitialSoundSetting);
			MovieSetting.SetTargetValue(vm);

			XmlDocument xDoc = null;
			try
			{
				xDoc = new XmlDocument();
				// A null XmlResolver keeps Load from resolving external resources such as DTDs or
				// external entities.
				xDoc.XmlResolver = null;
				xDoc.Load(filename);
				XmlElement rootElem = xDoc.DocumentElement;

				// A root with another local name is turned into an exception so it reaches the
				// same invalid-file alert as a malformed file, before the view model is changed.
				if ((rootElem != null) &&
					(rootElem.LocalName != XmlRootTag))
				{
					throw new ArgumentException("XML Document Root isn't <" + XmlRootTag + ">");
				}
			}
			catch (Exception e)
			{
				new AlertWindow(Application.Current.MainWindow, Properties.Resources.Alert_IlligalTssFile, e.ToString()).ShowDialog();
				return;
			}

			try
			{
				// ReadProperty gathers problems in errorList; only the first message is shown and
				// the load stops, leaving the view model untouched.
				SerializeSupport.ReadProperty(this, xDoc.DocumentElement, errorList);
				if (errorList.Count != 0)
				{
					new AlertWindow(Application.Current.MainWindow, Properties.Resources.Alert_ReadPropertyError, errorList[0]).ShowDialog();
					return;
				}
			}
			catch (Exception e)
			{
				new AlertWindow(Application.Current.MainWindow, Properties.Resources.Alert_IlligalTssFile, e.ToString()).ShowDialog();
				return;
			}

			// A missing or invalid source image does not stop the load: the path is cleared and
			// NoExistSourceFile is set on the view model.
			if (!String.IsNullOrEmpty(MovieSetting.SourceFile))
			{
				try
				{
					if (!ImageValidator.IsValid(MovieSetting.SourceFile))
					{
						MovieSetting.SourceFile = "";
						vm.NoExistSourceFile = true;
					}
				}
				catch (CommonException e)
				{
					MovieSetting.SourceFile = "";
					vm.NoExistSourceFile = true;
					// A CommonException from the validator is handled like an invalid file; other
					// exception types propagate out of Import.
					Console.WriteLine(e.Message);
				}
			}

			if (!String.IsNullOrEmpty(SoundSetting.SourceFile))
			{
				try
				{
					// An invalid sound file is reported in an alert that does not block and is
					// cleared, and loading goes on without sound.
					if (!AudioValidator.IsValid(SoundSetting.SourceFile))
					{
						new AlertWindow(Application.Current.MainWindow, Properties.Resources.Alert_IlligalSoundFile, Properties.Resources.Header_Error + SoundSetting.SourceFile).Show();
						SoundSetting.SourceFile = "";
					}
				}
				catch (CommonException e)
				{
					new AlertWindow(Application.Current.MainWindow, Properties.Resources.Alert_IlligalSoundFile, e.ToString()).Show();
					SoundSetting.SourceFile = "";
				}
			}

			effectStateVM.EffectState = vm.ImageVariable;

			// Nothing reaches the view model before this point, after all reading and validation;
			// from here on, the project's values replace the current ones.
			SoundSetting.WriteBack(vm);
			MovieSetting.WriteBack(vm);
			EditingParam.Import(effectStateVM);
			EditEtcParam.Import(vm);

			// Effect states are rebuilt from scratch: each one gets a clone of the current
			// ImageVariable, then has its saved values applied; the direct cast throws if
			// ImageVariable is not a PencilViewModelBase.
			vm.EffectStateCollection.Clear();

			foreach (EffectTipStorage temp in EffectParam)
			{
				EffectStateViewModel newVm = new EffectStateViewModel();
				newVm.EffectState = ((PencilViewModelBase)vm.ImageVariable).Clone() as SceneImageVariableExtViewModel;
				temp.Import(newVm);
				vm.EffectStateCollection.Add(newVm);
			}
		}

		/// <summary>
		/// Call this with the view model in its starting state. It builds the Initial snapshots the
		/// way Export does and sets the effect and EtcParam snapshots as Default.
		/// InitialEffectParam is created while Default may still be null, and Export then fills in
		/// all of its values.
		/// </summary>
		public static void SetInitial(MainViewModel vm)
		{
			InitialSoundSetting = vm.CreateViewModelObject(typeof(SoundSettingViewModel).Name) as SoundSettingViewModel;
			InitialMovieSetting = new MovieSettingViewModel();
			InitialEffectParam = new EffectTipStorage();
			InitialEditEtcParam = new EtcParam();

			EffectStateViewModel effectStateVM = new EffectStateViewModel();

			InitialSoundSetting.SetTargetValue(vm);
			InitialMovieSetting.SetTargetValue(vm);

			effectStateVM.EffectState = vm.ImageVariable;
			InitialEffectParam.Export(effectStateVM);
			InitialEditEtcParam.Export(vm);

			EffectTipStorage.Default = InitialEffectParam;
			EtcParam.Default = InitialEditEtcParam;
		}
	}
}
