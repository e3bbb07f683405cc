using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using Microsoft.Win32;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Views.PhotoMovie;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace TiltShiftStudio.ViewModels
{
    public class MainViewModel : ContextHandlerViewModel
    {
        #if DEBUG
            private static double _canvasdesignsize = 1024;
            private static double _canvaspreviewsize = 480;
        #else
            private static double _canvasdesignsize = 1024;
            private static double _canvaspreviewsize = 480;
        #endif
            private bool _canresetselectedkeyframa = true;
            public MainViewModel()
            {
                CanvasWidth = _canvasdesignsize;
                CanvasHeight = _canvasdesignsize;
                SerialNumber = -1;
                DirtySelectedState = false;
                EffectStateCollection = new ObservableCollection<EffectStateViewModel>();
                EffectStateCollection.CollectionChanged += EffectStateCollection_CollectionChanged;
                PropertyChanged += ChangedMyPropertyHandler;
                CommonException.RaiseReportDelegateFunc = new RaiseReportDelegate(TiltShiftStudio.ViewModels.MainViewModel.RaiseReportHandler);
                ParamSaveFileName = "";
                FramePriority = true;
                EffectEnable = true;
                IsInfoTest = CheckInfomationTestMode();
                if (NetworkInterface.GetIsNetworkAvailable() == true)
                {
                    worker.DoWork += WorkerDoWork;
                    worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
                    worker.RunWorkerAsync();
                }
            }
            ~MainViewModel()
            {
                Dispose(false);
            }
            protected override void Dispose(bool disposing)
            {
                if (disposing == true)
                {
                    if (worker != null)
                    {
                        worker.Dispose();
                        worker = null;
                    }
                }
                base.Dispose(disposing);
            }

            public static bool RaiseReportHandler(CommonException exception, string message)
            {
                if ((exception.Code == 0) && (exception.ExtCode == 1000))
                {
                    (new AlertWindow(Application.Current.MainWindow, exception.Message, TiltShiftStudio.Properties.Resources.Alert_InitD3DError + "\n" + message)).ShowDialog();
                    Application.Current.Shutdown();
                }
                else
                {
                    (new AlertWindow(Application.Current.MainWindow, exception.Message, message)).ShowDialog();
                }
                return false;
            }

            private void AddAnimation(Hashtable targethash, PencilViewModelBase targetobject, ICollection<PencilViewModelBase> targetcollection, AnimationTimeParameter begintime, AnimationTimeParameter duration)
            {
                if (targetobject == null)
                {
                    return;
                }
                foreach (DictionaryEntry de in targethash)
                {
                    string key = de.Key as string;
                    if ((key != null) && (de.Value != null))
                    {
                        object defval = targetobject.GetPropValue(key);
                        AnimationViewModelBase am = CreateViewModelObject(de.Value.GetType().Name) as AnimationViewModelBase;
                        if (am != null)
                        {
                            am.BeginTime = begintime;
                            am.Duration = duration;
                            am.SetPropValue("From", defval);
                            am.SetPropValue("To", defval);
                            am.TargetName = key;
                            targetcollection.Add(am);
                        }
                    }
                }
            }

            private void AddAnimationDiff(Hashtable targethash, PencilViewModelBase targetobject, PencilViewModelBase prevobject, ICollection<PencilViewModelBase> targetcollection, AnimationTimeParameter begintime, AnimationTimeParameter duration, System.Windows.Media.Animation.KeySpline spline)
            {
                if ((targetobject == null) || (prevobject == null))
                {
                    return;
                }
                foreach (DictionaryEntry de in targethash)
                {
                    string key = de.Key as string;
                    if ((key != null) && (de.Value != null))
                    {
                        object to = targetobject.GetPropValue(key);
                        object from = prevobject.GetPropValue(key);
                        if (to.Equals(from) == false)
                        {
                            AnimationViewModelBase am = CreateViewModelObject(de.Value.GetType().Name) as AnimationViewModelBase;
                            if (am != null)
                            {
                                am.BeginTime = begintime;
                                am.Duration = duration;
                                am.SetPropValue("From", from);
                                am.SetPropValue("To", to);
                                am.TargetName = key;
                                if (spline != null)
                                {
                                    am.SetPropValue("Spline", spline);
                                }
                                targetcollection.Add(am);
                            }
                        }
                    }
                }
            }

            private void EffectStateCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                RecalcAnimationData();
            }

            private void UpdateAnimationData()
            {
                if (DirtySelectedState == true)
                {
                    RecalcAnimationData();
                }
                DirtySelectedState = false;
            }

            private bool DirtySelectedState { get; set; }

            private void RecalcAnimationData()
            {
                int count = EffectStateCollection.Count;
                List<EffectStateViewModel> sortedcollection = new List<EffectStateViewModel>();

                foreach (EffectStateViewModel sta in EffectStateCollection)
                {
                    sortedcollection.Add(sta);
                }
                sortedcollection.Sort((EffectStateViewModel x, EffectStateViewModel y) => x.StateTimeRatio - y.StateTimeRatio > 0 ? 1 : x.StateTimeRatio == y.StateTimeRatio ? 0 : -1);
                RestoreAnimation();
                if (count < 1)
                {
                    return;
                }
                EffectStateViewModel prev = sortedcollection[0];
                if (prev == null)
                {
                    return;
                }
                AnimationTimeParameter begintime = new AnimationTimeParameter(0);
                AnimationTimeParameter duration = new AnimationTimeParameter(prev.StateTimeRatio);
                AddAnimation(_tiltshiftedithash, prev.TiltShiftEffect, TiltShiftEffect.Animations, begintime, duration);
                AddAnimation(_edgeshadowedithash, prev.EdgeShadowEffect, EdgeShadowEffect.Animations, begintime, duration);
                AddAnimation(_imageedithash, prev.EffectState, ImageVariable.Animations, begintime, duration);
                AddAnimation(_contrasthash, prev.ContrastEffect, ContrastEffect.Animations, begintime, duration);
                AddAnimation(_brightnesshash, prev.BrightnessEffect, BrightnessEffect.Animations, begintime, duration);
                for (int index = 1; index < count; index++)
                {
                    EffectStateViewModel cur = sortedcollection[index];
                    if (cur == null)
                    {
                        break;
                    }
                    begintime = new AnimationTimeParameter(prev.StateTimeRatio);
                    duration = new AnimationTimeParameter(cur.StateTimeRatio - prev.StateTimeRatio);
                    AddAnimationDiff(_tiltshiftedithash, cur.TiltShiftEffect, prev.TiltShiftEffect, TiltShiftEffect.Animations, begintime, duration, prev.Spline);
                    AddAnimationDiff(_edgeshadowedithash, cur.EdgeShadowEffect, prev.EdgeShadowEffect, EdgeShadowEffect.Animations, begintime, duration, prev.Spline);
                    AddAnimationDiff(_imageedithash, cur.EffectState, prev.EffectState, ImageVariable.Animations, begintime, duration, prev.Spline);
                    AddAnimationDiff(_contrasthash, cur.ContrastEffect, prev.ContrastEffect, ContrastEffect.Animations, begintime, duration, prev.Spline);
                    AddAnimationDiff(_brightnesshash, cur.BrightnessEffect, prev.BrightnessEffect, BrightnessEffect.Animations, begintime, duration, prev.Spline);
                    prev = cur;
                }
            }

            private void ChangedMyPropertyHandler(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "MyStatus")
                {
                    if (_canresetselectedkeyframa == true)
                    {
                        SelectedKeyFrameIndex = -1;
                    }
                    UpdateAnimationData();
                    CalcCanvasSize();
                    if ((MyStatus == PlayStatus.Preview) && (IsPlaying == false))
                    {
                        IsPlaying = true;
                    }
                    else if ((MyStatus != PlayStatus.Preview) && (IsPlaying == true))
                    {
                        IsPlaying = false;
                    }
                    switch (MyStatus)
                    {
                        case PlayStatus.Stop:
                            AttachActualData();
                            ActiveEditAnimation(true);
                            break;
                        case PlayStatus.Preview:
                        case PlayStatus.PreRender:
                            ActiveEditAnimation(false);
                            break;
                    }
                }
                else if (e.PropertyName == "TriggerTimeChanged")
                {
                    if (_canresetselectedkeyframa == true)
                    {
                        SelectedKeyFrameIndex = -1;
                    }
                    if (MyStatus == PlayStatus.Stop)
                    {
                        UpdateAnimationData();
                        ActiveEditAnimation(false);
                        AttachActualData();
                        ActiveEditAnimation(true);
                    }
                    else
                    {
                        AttachActualData();
                    }
                }
                else if (e.PropertyName == "SelectedKeyFrameIndex")
                {
                    if (SelectedKeyFrame == null)
                    {
                        return;
                    }
                    _canresetselectedkeyframa = false;
                    long placetime = (long)(Duration * SelectedKeyFrame.StateTimeRatio);
                    TriggerTime = placetime;
                    _canresetselectedkeyframa = true;
                }
            }

            private void InitEditAnimation(ICollection<PencilViewModelBase> collection, object target, Hashtable addhash)
            {
                foreach (PencilViewModelBase pvm in collection)
                {
                    AnimationViewModelBase am = pvm as AnimationViewModelBase;
                    if (am != null)
                    {
                        PropertyInfo pi = target.GetType().GetProperty(am.TargetName);
                        if (pi != null)
                        {
                            object val = pi.GetValue(target, null);
                            am.SetPropValue("From", val);
                            am.SetPropValue("To", val);
                            addhash.Add(am.TargetName, am);
                        }
                    }
                }
            }

            private void InitEditAnimation()
            {
                _tiltshiftedithash.Clear();
                _edgeshadowedithash.Clear();
                _imageedithash.Clear();
                _contrasthash.Clear();
                _brightnesshash.Clear();
                InitEditAnimation(TiltShiftEffect.Animations, TiltShiftEffect, _tiltshiftedithash);
                InitEditAnimation(EdgeShadowEffect.Animations, EdgeShadowEffect, _edgeshadowedithash);
                InitEditAnimation(ImageVariable.Animations, ImageVariable, _imageedithash);
                InitEditAnimation(ContrastEffect.Animations, ContrastEffect, _contrasthash);
                InitEditAnimation(BrightnessEffect.Animations, BrightnessEffect, _brightnesshash);
                TiltShiftEffect.PropertyChanged += EffectPropertyChanged;
                EdgeShadowEffect.PropertyChanged += EffectPropertyChanged;
                ImageVariable.PropertyChanged += EffectPropertyChanged;
                ContrastEffect.PropertyChanged += EffectPropertyChanged;
                BrightnessEffect.PropertyChanged += EffectPropertyChanged;
            }

            private void RestoreAnimation(ICollection<PencilViewModelBase> collection, Hashtable targethash)
            {
                collection.Clear();
                foreach (DictionaryEntry de in targethash)
                {
                    PencilViewModelBase pvm = de.Value as PencilViewModelBase;
                    if (pvm != null)
                    {
                        collection.Add(pvm);
                    }
                }
            }

            private void RestoreAnimation()
            {
                if (TiltShiftEffect != null)
                {
                    RestoreAnimation(TiltShiftEffect.Animations, _tiltshiftedithash);
                }
                if (EdgeShadowEffect != null)
                {
                    RestoreAnimation(EdgeShadowEffect.Animations, _edgeshadowedithash);
                }
                if (ImageVariable != null)
                {
                    RestoreAnimation(ImageVariable.Animations, _imageedithash);
                }
                if (ContrastEffect != null)
                {
                    RestoreAnimation(ContrastEffect.Animations, _contrasthash);
                }
                if (BrightnessEffect != null)
                {
                    RestoreAnimation(BrightnessEffect.Animations, _brightnesshash);
                }
            }

            private void ActiveEditAnimation(Hashtable targethash, bool value)
            {
                foreach (DictionaryEntry de in targethash)
                {
                    AnimationViewModelBase am = de.Value as AnimationViewModelBase;
                    if (am != null)
                    {
                        am.Active = value;
                    }
                }
            }

            private void ActiveEditAnimation(bool value)
            {
                ActiveEditAnimation(_tiltshiftedithash, value);
                ActiveEditAnimation(_edgeshadowedithash, value);
                ActiveEditAnimation(_imageedithash, value);
                ActiveEditAnimation(_contrasthash, value);
                ActiveEditAnimation(_brightnesshash, value);
            }

            private bool EffectPropertyAttach(Hashtable targethash, object target, string propname, PencilViewModelBase keyframetarget)
            {
                PencilViewModelBase am = targethash[propname] as PencilViewModelBase;
                if (am == null)
                {
                    return false;
                }
                PropertyInfo pi = target.GetType().GetProperty(propname);
                if (pi == null)
                {
                    return false;
                }
                object val = pi.GetValue(target, null);
                am.SetPropValue("From", val);
                am.SetPropValue("To", val);
                if (keyframetarget != null)
                {
                    keyframetarget.SetPropValue(propname, val);
                }
                return true;
            }

            private void EffectPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                if (sender == null)
                {
                    return;
                }
                if (SelectedKeyFrame != null)
                {
                    try
                    {
                        if (EffectPropertyAttach(_tiltshiftedithash, sender, args.PropertyName, SelectedKeyFrame.TiltShiftEffect) == true)
                        {
                            return;
                        }
                        if (EffectPropertyAttach(_edgeshadowedithash, sender, args.PropertyName, SelectedKeyFrame.EdgeShadowEffect) == true)
                        {
                            return;
                        }
                        if (EffectPropertyAttach(_imageedithash, sender, args.PropertyName, SelectedKeyFrame.EffectState) == true)
                        {
                            return;
                        }
                        if (EffectPropertyAttach(_contrasthash, sender, args.PropertyName, SelectedKeyFrame.ContrastEffect) == true)
                        {
                            return;
                        }
                        EffectPropertyAttach(_brightnesshash, sender, args.PropertyName, SelectedKeyFrame.BrightnessEffect);
                    }
                    finally
                    {
                        DirtySelectedState = true;
                    }
                }
                else
                {
                    if (EffectPropertyAttach(_tiltshiftedithash, sender, args.PropertyName, null) == true)
                    {
                        return;
                    }
                    if (EffectPropertyAttach(_edgeshadowedithash, sender, args.PropertyName, null) == true)
                    {
                        return;
                    }
                    if (EffectPropertyAttach(_imageedithash, sender, args.PropertyName, null) == true)
                    {
                        return;
                    }
                    if (EffectPropertyAttach(_contrasthash, sender, args.PropertyName, null) == true)
                    {
                        return;
                    }
                    EffectPropertyAttach(_brightnesshash, sender, args.PropertyName, null);
                }
            }

            private void AttachActualData(Hashtable targethash, PencilViewModelBase target)
            {
                if (target == null)
                {
                    return;
                }
                foreach (DictionaryEntry de in targethash)
                {
                    if (target.ActualDelegate != null)
                    {
                        object val = target.ActualDelegate((string)de.Key);
                        target.SetPropValue((string)de.Key, val);
                    }
                }
            }

            private void AttachActualData()
            {
                AttachActualData(_tiltshiftedithash, TiltShiftEffect);
                AttachActualData(_edgeshadowedithash, EdgeShadowEffect);
                AttachActualData(_imageedithash, ImageVariable);
                AttachActualData(_contrasthash, ContrastEffect);
                AttachActualData(_brightnesshash, BrightnessEffect);
            }

            public void Initialize()
            {
                Scene = GetViewModel("RenderScene") as SceneViewModel;
                if (Scene == null)
                {
                    return;
                }
                Audio = GetViewModel("BGM") as AudioExtViewModel;
                if (Audio == null)
                {
                    return;
                }
                LogoImage = Scene.GetViewModel("Logo") as PencilViewModelBase;
                ImageVariable = Scene.VariableHash["Canvas.Image01"] as SceneImageVariableExtViewModel;
                ImageVariable.PropertyChanged += ImageView_PropertyChanged;
                TiltShiftEffect = ImageVariable.GetViewModel("TiltShiftEffect") as TiltShiftEffectViewModel;
                TiltShiftEffect.PropertyChanged += TiltShiftEffect_PropertyChanged;
                EdgeShadowEffect = ImageVariable.GetViewModel("EdgeShadowEffect") as EffectViewModelBase;
                BrightnessEffect = ImageVariable.GetViewModel("BrightnessEffect") as EffectViewModelBase;
                ContrastEffect = ImageVariable.GetViewModel("ContrastEffect") as EffectViewModelBase;
                OnEndPreview += OnEndPreviewHandler;
                OnEndOutput += OnEndOutputHandler;
                ActiveVignette = EdgeShadowEffect.Active;
                InitEditAnimation();
                Duration = 0;
            }

            protected virtual void ResetParam()
            {
                EffectStateCollection.Clear();
                if (ImageVariable != null)
                {
                    ImageVariable.PropertyChanged -= ImageView_PropertyChanged;
                    ImageVariable.PropertyChanged -= EffectPropertyChanged;
                }
                if (TiltShiftEffect != null)
                {
                    TiltShiftEffect.PropertyChanged -= TiltShiftEffect_PropertyChanged;
                    TiltShiftEffect.PropertyChanged -= EffectPropertyChanged;
                }
                if (EdgeShadowEffect != null)
                {
                    EdgeShadowEffect.PropertyChanged -= EffectPropertyChanged;
                }
                OnEndPreview -= OnEndPreviewHandler;
                OnEndOutput -= OnEndOutputHandler;
                NoExistSourceFile = false;
                ImageVariable = null;
                TiltShiftEffect = null;
                EdgeShadowEffect = null;
                BrightnessEffect = null;
                ContrastEffect = null;
            }

            private void OnEndPreviewHandler(object sender, EventArgs args)
            {
                TriggerTime = 0;
                DoStop();
            }

            private void OnEndOutputHandler(object sender, EventArgs args)
            {
                ActiveEditAnimation(true);
                EffectEnableOperation(EffectEnable);
            }

            public void PlayVideo()
            {
                if (MyStatus != PlayStatus.Preview)
                {
                    SelectedKeyFrameIndex = -1;
                    DoPlay();
                }
            }

            public void PauseVideo()
            {
                if (MyStatus == PlayStatus.Preview)
                {
                    DoStop();
                }
            }

            private void ImageView_PropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                if ((sender == null) || (args == null))
                {
                    return;
                }
                SceneImageVariableExtViewModel imagevariable = sender as SceneImageVariableExtViewModel;
                if ((imagevariable == null) || (ImageVariable != imagevariable))
                {
                    return;
                }
                if ((args.PropertyName == "SourceWidth") || (args.PropertyName == "SourceHeight"))
                {
                    CalcCanvasSize();
                    return;
                }
                if (args.PropertyName == "SourceDuration")
                {
                    ImageVariable.BeginPosition = 0;
                    ImageVariable.EndPosition = ImageVariable.SourceDuration;
                    if (ImageVariable.SourceDuration == 0)
                    {
                        ImageFadeInAnimation.Active = false;
                        ImageFadeOutAnimation.Active = false;
                    }
                    else
                    {
                        ImageFadeInAnimation.Active = true;
                        ImageFadeOutAnimation.Active = true;
                    }
                }
                if ((args.PropertyName == "SourceDuration") || (args.PropertyName == "EndPosition") || (args.PropertyName == "Pitch"))
                {
                    long duration = (long)((ImageVariable.EndPosition - ImageVariable.BeginPosition) / ImageVariable.Pitch);
                    Duration = duration;
                    Scene.Duration = duration;
                    Audio.Duration = duration;
                    CalcImageFadeOutBegin();
                    CalcAudioFadeOutBegin();
                }
            }

            public void CalcFadeOutParam()
            {
                CalcImageFadeOutBegin();
                CalcAudioFadeOutBegin();
            }

            private void CalcImageFadeOutBegin()
            {
                if (ImageFadeOutAnimation == null)
                {
                    return;
                }
                if (ImageFadeOutDuration == 0)
                {
                    ImageFadeOutAnimation.Active = false;
                }
                else
                {
                    ImageFadeOutAnimation.Active = true;
                }
                ImageFadeOutAnimation.BeginTime = new AnimationTimeParameter(Duration - ImageFadeOutDuration);
            }

            private void CalcAudioFadeOutBegin()
            {
                if (AudioFadeOutAnimation == null)
                {
                    return;
                }
                if (AudioFadeOutDuration == 0)
                {
                    AudioFadeOutAnimation.Active = false;
                }
                else
                {
                    AudioFadeOutAnimation.Active = true;
                }
                long begintime = Audio.EndPosition - Audio.BeginPosition;
                if (begintime > Duration)
                {
                    begintime = Duration;
                }
                begintime -= AudioFadeOutDuration;
                AudioFadeOutAnimation.BeginTime = new AnimationTimeParameter(begintime);
            }

            private void TiltShiftEffect_PropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                if ((sender == null) || (args == null))
                {
                    return;
                }
                TiltShiftEffectViewModel tiltshift = sender as TiltShiftEffectViewModel;
                if ((tiltshift == null) || (TiltShiftEffect != tiltshift))
                {
                    return;
                }
                if (args.PropertyName == "Degree")
                {
                    double startx, starty, endx, endy;
                    if (Math.Atan(RenderAspect) / Math.PI > Math.Abs(tiltshift.Degree))
                    {
                        tiltshift.ClipSize = Math.Abs(1.0 / Math.Cos(tiltshift.Degree * Math.PI));
                        startx = -Math.Tan(tiltshift.Degree * Math.PI) / RenderAspect * 0.5 + 0.5;
                        starty = 0.0;
                        endx = Math.Tan(tiltshift.Degree * Math.PI) / RenderAspect * 0.5 + 0.5;
                        endy = 1.0;
                    }
                    else
                    {
                        tiltshift.ClipSize = Math.Abs(RenderAspect / Math.Sin(tiltshift.Degree * Math.PI));
                        if (tiltshift.Degree > 0)
                        {
                            startx = 0.0;
                            endx = 1.0;
                            starty = -RenderAspect * Math.Tan((0.5 - tiltshift.Degree) * Math.PI) * 0.5 + 0.5;
                            endy = RenderAspect * Math.Tan((0.5 - tiltshift.Degree) * Math.PI) * 0.5 + 0.5;
                        }
                        else
                        {
                            startx = 1.0;
                            endx = 0.0;
                            starty = RenderAspect * Math.Tan((0.5 - tiltshift.Degree) * Math.PI) * 0.5 + 0.5;
                            endy = -RenderAspect * Math.Tan((0.5 - tiltshift.Degree) * Math.PI) * 0.5 + 0.5;
                        }
                    }
                    startx = startx * 2.0 - 0.5;
                    endx = endx * 2.0 - 0.5;
                    starty = starty * 2.0 - 0.5;
                    endy = endy * 2.0 - 0.5;
                    GradStartPos = new Point(startx, starty);
                    GradEndPos = new Point(endx, endy);
                }
            }

            private void CalcCanvasSize()
            {
                if (MyStatus == PlayStatus.Preview)
                {
                    CanvasSizePreview();
                }
                else if (MyStatus == PlayStatus.Stop)
                {
                    CanvasSizeDesign();
                }
            }

            private void CanvasSizePreview()
            {
                if (ImageVariable == null)
                {
                    return;
                }
                if ((ImageVariable.SourceWidth <= 0) || (ImageVariable.SourceHeight <= 0))
                {
                    CanvasWidth = _canvaspreviewsize;
                    CanvasHeight = _canvaspreviewsize;
                    return;
                }
                if (ImageVariable.SourceWidth > ImageVariable.SourceHeight)
                {
                    CanvasWidth = _canvaspreviewsize;
                    CanvasHeight = _canvaspreviewsize * (ImageVariable.SourceHeight / ImageVariable.SourceWidth);
                    return;
                }
                CanvasHeight = _canvaspreviewsize;
                CanvasWidth = _canvaspreviewsize * (ImageVariable.SourceWidth / ImageVariable.SourceHeight);
            }

            private void CanvasSizeDesign()
            {
                if (ImageVariable == null)
                {
                    return;
                }
                if ((ImageVariable.SourceWidth <= 0) || (ImageVariable.SourceHeight <= 0))
                {
                    CanvasWidth = _canvasdesignsize;
                    CanvasHeight = _canvasdesignsize;
                    return;
                }
                if (ImageVariable.SourceWidth > ImageVariable.SourceHeight)
                {
                    CanvasWidth = _canvasdesignsize;
                    CanvasHeight = _canvasdesignsize * (ImageVariable.SourceHeight / ImageVariable.SourceWidth);
                    return;
                }
                CanvasHeight = _canvasdesignsize;
                CanvasWidth = _canvasdesignsize * (ImageVariable.SourceWidth / ImageVariable.SourceHeight);
            }

            private void CanvasSizeSource()
            {
                if (ImageVariable == null)
                {
                    return;
                }
                int width;
                if ((ImageVariable.SourceWidth <= 0) || (ImageVariable.SourceHeight <= 0))
                {
                    width = (int)_canvaspreviewsize;
                    CanvasHeight = _canvaspreviewsize;
                }
                else
                {
                    width = (int)ImageVariable.SourceWidth;
                    CanvasHeight = ImageVariable.SourceHeight;
                }
                width = (width + 7) / 8 * 8;
                CanvasWidth = width;
            }

            private void UpdateSerial()
            {
                bool logoactive = true;
                if (SerialNumber > 0)
                {
                    logoactive = false;
                }
                if (LogoImage != null)
                {
                    LogoImage.SetPropValue("Active", logoactive);
                }
            }

            public SceneViewModel Scene { get; private set; }
            public PencilViewModelBase LogoImage { get; private set; }
            private string ParamSaveFileName { get; set; }
            private AnimationViewModelBase _imagefadeinanimation = null;
            public AnimationViewModelBase ImageFadeInAnimation
            {
                get { return _imagefadeinanimation; }
                private set { _imagefadeinanimation = value; }
            }
            public long ImageFadeInDuration
            {
                get
                {
                    if (ImageFadeInAnimation == null)
                    {
                        return 0;
                    }
                    if (ImageFadeInAnimation.Duration.IsTimeRate == true)
                    {
                        return 0;
                    }
                    return ImageFadeInAnimation.Duration.TimeValue;
                }
                set
                {
                    if (ImageFadeInAnimation == null)
                    {
                        return;
                    }
                    ImageFadeInAnimation.Duration = new AnimationTimeParameter(value);
                }
            }
            private AnimationViewModelBase _imagefadeoutanimation = null;
            public AnimationViewModelBase ImageFadeOutAnimation
            {
                get { return _imagefadeoutanimation; }
                private set { _imagefadeoutanimation = value; }
            }
            public long ImageFadeOutDuration
            {
                get
                {
                    if (ImageFadeOutAnimation == null)
                    {
                        return 0;
                    }
                    if (ImageFadeOutAnimation.Duration.IsTimeRate == true)
                    {
                        return 0;
                    }
                    return ImageFadeOutAnimation.Duration.TimeValue;
                }
                set
                {
                    if ((ImageFadeOutAnimation == null) || (ImageVariable == null))
                    {
                        return;
                    }
                    ImageFadeOutAnimation.Duration = new AnimationTimeParameter(value);
                    CalcImageFadeOutBegin();
                }
            }
            private AnimationViewModelBase _audiofadeinanimation = null;
            public AnimationViewModelBase AudioFadeInAnimation
            {
                get { return _audiofadeinanimation; }
                private set { _audiofadeinanimation = value; }
            }
            public long AudioFadeInDuration
            {
                get
                {
                    if (AudioFadeInAnimation == null)
                    {
                        return 0;
                    }
                    if (AudioFadeInAnimation.Duration.IsTimeRate == true)
                    {
                        return 0;
                    }
                    return AudioFadeInAnimation.Duration.TimeValue;
                }
                set
                {
                    if (AudioFadeInAnimation == null)
                    {
                        return;
                    }
                    AudioFadeInAnimation.Duration = new AnimationTimeParameter(value);
                }
            }
            private AnimationViewModelBase _audiofadeoutanimation = null;
            public AnimationViewModelBase AudioFadeOutAnimation
            {
                get { return _audiofadeoutanimation; }
                private set { _audiofadeoutanimation = value; }
            }
            public long AudioFadeOutDuration
            {
                get
                {
                    if (AudioFadeOutAnimation == null)
                    {
                        return 0;
                    }
                    if (AudioFadeOutAnimation.Duration.IsTimeRate == true)
                    {
                        return 0;
                    }
                    return AudioFadeOutAnimation.Duration.TimeValue;
                }
                set
                {
                    if (AudioFadeOutAnimation == null)
                    {
                        return;
                    }
                    AudioFadeOutAnimation.Duration = new AnimationTimeParameter(value);
                }
            }

            private FrameworkElement _fileoutElement = null;
            public FrameworkElement FileOutElement
            {
                get
                {
                    return _fileoutElement;
                }
                set
                {
                    if (_fileoutElement == value)
                    {
                        return;
                    }
                    _fileoutElement = value;
                    OnPropertyChanged("FileOutElement");
                }
            }

            private string _serialText = "";
            public string SerialText
            {
                get
                {
                    return _serialText;
                }
                set
                {
                    if (_serialText == value)
                    {
                        return;
                    }
                    _serialText = value;
                    OnPropertyChanged("SerialText");
                }
            }
            private Int64 _serialNumber = -1;
            public Int64 SerialNumber
            {
                get
                {
                    return _serialNumber;
                }
                set
                {
                    if (_serialNumber == value)
                    {
                        return;
                    }
                    _serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
            private bool _isPlaying;
            public bool IsPlaying
            {
                get
                {
                    return _isPlaying;
                }
                set
                {
                    if (_isPlaying == value)
                    {
                        return;
                    }
                    _isPlaying = value;
                    OnPropertyChanged("IsPlaying");
                }
            }
            private bool _noExistSourceFile;
            public bool NoExistSourceFile
            {
                get
                {
                    return _noExistSourceFile;
                }
                set
                {
                    if (_noExistSourceFile == value)
                    {
                        return;
                    }
                    _noExistSourceFile = value;
                    OnPropertyChanged("NoExistSourceFile");
                }
            }
            private bool _isBlurSetting = false;
            public bool IsBlurSetting
            {
                get
                {
                    return _isBlurSetting;
                }
                set
                {
                    if (_isBlurSetting == value)
                    {
                        return;
                    }
                    _isBlurSetting = value;
                    OnPropertyChanged("IsBlurSetting");
                }
            }
            private bool _alwaysViewFocusGuide;
            public bool AlwaysViewFocusGuide
            {
                get
                {
                    return _alwaysViewFocusGuide;
                }
                set
                {
                    if (_alwaysViewFocusGuide == value)
                    {
                        return;
                    }
                    _alwaysViewFocusGuide = value;
                    OnPropertyChanged("AlwaysViewFocusGuide");
                }
            }
            private int _selectedKeyFrameIndex = -1;
            public int SelectedKeyFrameIndex
            {
                get
                {
                    return _selectedKeyFrameIndex;
                }
                set
                {
                    if (_selectedKeyFrameIndex == value)
                    {
                        return;
                    }
                    _selectedKeyFrameIndex = value;
                    OnPropertyChanged("SelectedKeyFrameIndex");
                }
            }
            protected EffectStateViewModel SelectedKeyFrame
            {
                get
                {
                    if (SelectedKeyFrameIndex < 0)
                    {
                        return null;
                    }
                    return EffectStateCollection[SelectedKeyFrameIndex];
                }
            }
            private Point _gradstartpos = new Point(0.5, -0.5);
            public Point GradStartPos
            {
                get
                {
                    return _gradstartpos;
                }
                set
                {
                    _gradstartpos = value;
                    OnPropertyChanged("GradStartPos");
                }
            }
            private Point _gradendpos = new Point(0.5, 1.5);
            public Point GradEndPos
            {
                get
                {
                    return _gradendpos;
                }
                set
                {
                    _gradendpos = value;
                    OnPropertyChanged("GradEndPos");
                }
            }
            private double _focusLineOffsetStart = 0;
            public double FocusLineOffsetStart
            {
                get
                {
                    return _focusLineOffsetStart;
                }
                set
                {
                    _focusLineOffsetStart = value;
                    OnPropertyChanged("FocusLineOffsetStart");
                }
            }
            private double _focusLineOffsetEnd = 0.005;
            public double FocusLineOffsetEnd
            {
                get
                {
                    return _focusLineOffsetEnd;
                }
                set
                {
                    _focusLineOffsetEnd = value;
                    OnPropertyChanged("FocusLineOffsetEnd");
                }
            }
            private double _gradLineOffsetStart = 0.014;
            public double GradLineOffsetStart
            {
                get
                {
                        return _gradLineOffsetStart;
                }
                set
                {

                    _gradLineOffsetStart = value;
                    OnPropertyChanged("GradLineOffsetStart");
                }
            }
            private double _gradLineOffsetEnd = 0.010;
            public double GradLineOffsetEnd
            {
                get
                {
                    return _gradLineOffsetEnd;
                }
                set
                {
                    _gradLineOffsetEnd = value;
                    OnPropertyChanged("GradLineOffsetEnd");
                }
            }
            private string _infoText = "";
            public string InfoText
            {
                get
                {
                    return _infoText;
                }
                set
                {
                    if (_infoText == value)
                    {
                        return;
                    }
                    _infoText = value;
                    OnPropertyChanged("InfoText");
                }

            }
            private string _updateUrlText = "http://updates.example/tss/";
            public string UpdateUrlText
            {
                get
                {
                    return _updateUrlText;
                }
                set
                {
                    if (_updateUrlText == value)
                    {
                        return;
                    }
                    _updateUrlText = value;
                    OnPropertyChanged("UpdateUrlText");
                }
            }
            private ObservableCollection<WebInfo> _webInfoCollection = new ObservableCollection<WebInfo>();
            public ObservableCollection<WebInfo> WebInfoCollection
            {
                get
                {
                    return _webInfoCollection;
                }
                set
                {
                    if (_webInfoCollection == value)
                    {
                        return;
                    }
                    _webInfoCollection = value;
                    OnPropertyChanged("WebInfoCollection");
                }
            }
            private WebInfo _currentInfo = new WebInfo();
            public WebInfo CurrentInfo
            {
                get
                {
                    return _currentInfo;
                }
                set
                {
                    if (_currentInfo == value)
                    {
                        return;
                    }
                    _currentInfo = value;
                    OnPropertyChanged("CurrentInfo");
                }
            }
            private string _advertiseText = "";
            public string AdvertiseText
            {
                get
                {
                    return _advertiseText;
                }
                set
                {
                    if (_advertiseText == value)
                    {
                        return;
                    }
                    _advertiseText = value;
                    OnPropertyChanged("AdvertiseText");
                }
            }
            private string _purchaseURL = "";
            public string PurchaseURL
            {
                get
                {
                    return _purchaseURL;
                }
                set
                {
                    if (_purchaseURL == value)
                    {
                        return;
                    }
                    _purchaseURL = value;
                    OnPropertyChanged("PurchaseURL");
                }
            }
            private ObservableCollection<EffectStateViewModel> _effectStateCollection;
            public ObservableCollection<EffectStateViewModel> EffectStateCollection
            {
                get
                {
                    return _effectStateCollection;
                }
                set
                {
                    _effectStateCollection = value;
                    OnPropertyChanged("EffectStateCollection");
                }
            }

            private SceneImageVariableExtViewModel _imagevariable = null;
            public SceneImageVariableExtViewModel ImageVariable
            {
                get
                {
                    return _imagevariable;
                }
                private set
                {
                    _imagevariable = value;
                    if (_imagevariable != null)
                    {
                        ImageFadeInAnimation = _imagevariable.GetViewModel("FadeIn") as AnimationViewModelBase;
                        ImageFadeOutAnimation = _imagevariable.GetViewModel("FadeOut") as AnimationViewModelBase;
                    }
                    OnPropertyChanged("ImageVariable");
                }
            }
            private TiltShiftEffectViewModel _tiltshifteffect = null;
            public TiltShiftEffectViewModel TiltShiftEffect
            {
                get
                {
                    return _tiltshifteffect;
                }
                private set
                {
                    _tiltshifteffect = value;
                    OnPropertyChanged("TiltShiftEffect");
                }
            }
            private EffectViewModelBase _edgeshadoweffect = null;
            public EffectViewModelBase EdgeShadowEffect
            {
                get
                {
                    return _edgeshadoweffect;
                }
                private set
                {
                    _edgeshadoweffect = value;
                    OnPropertyChanged("EdgeShadowEffect");
                }
            }
            private EffectViewModelBase _brightnesseffect = null;
            public EffectViewModelBase BrightnessEffect
            {
                get
                {
                    return _brightnesseffect;
                }
                set
                {
                    _brightnesseffect = value;
                    OnPropertyChanged("BrightnessEffect");
                }
            }
            private EffectViewModelBase _contrasteffect = null;
            public EffectViewModelBase ContrastEffect
            {
                get
                {
                    return _contrasteffect;
                }
                set
                {
                    _contrasteffect = value;
                    OnPropertyChanged("ContrastEffect");
                }
            }
            private AudioExtViewModel _audio = null;
            public AudioExtViewModel Audio
            {
                get
                {
                    return _audio;
                }
                set
                {
                    _audio = value;
                    if (_audio != null)
                    {
                        AudioFadeInAnimation = _audio.GetViewModel("FadeIn") as AnimationViewModelBase;
                        AudioFadeOutAnimation = _audio.GetViewModel("FadeOut") as AnimationViewModelBase;
                    }
                    OnPropertyChanged("Audio");
                }
            }
            MovieExportViewModel _expoertVM = new MovieExportViewModel();
            public MovieExportViewModel ExpoertVM
            {
                get
                {
                    return _expoertVM;
                }
                set
                {
                    _expoertVM = value;
                    OnPropertyChanged("ExpoertVM");
                }
            }

            private ImageFormat _outputimageformat = ImageFormat.ImageJPEG;
            public ImageFormat OutputImageFormat
            {
                get
                {
                    return _outputimageformat;
                }
                set
                {
                    _outputimageformat = value;
                    OnPropertyChanged("OutputImageFormat");
                }
            }
            uint _outputimageheight = 0;
            public uint OutputImageHeight
            {
                get
                {
                    return _outputimageheight;
                }
                set
                {
                    _outputimageheight = value;
                    if (ImageVariable.SourceHeight > 0)
                    {
                        _outputimagewidth = (uint)(_outputimageheight * ImageVariable.SourceWidth / ImageVariable.SourceHeight);
                    }
                    else
                    {
                        _outputimagewidth = (uint)ImageVariable.SourceWidth;
                    }
                    OnPropertyChanged("OutputImageHeight");
                    OnPropertyChanged("OutputImageWidth");
                }
            }
            uint _outputimagewidth = 0;
            public uint OutputImageWidth
            {
                get
                {
                    return _outputimagewidth;
                }
                set
                {
                    _outputimagewidth = value;
                    if (ImageVariable.SourceWidth > 0)
                    {
                        _outputimageheight = (uint)(_outputimagewidth * ImageVariable.SourceHeight / ImageVariable.SourceWidth);
                    }
                    else
                    {
                        _outputimageheight = (uint)ImageVariable.SourceHeight;
                    }
                    OnPropertyChanged("OutputImageHeight");
                    OnPropertyChanged("OutputImageWidth");
                }
            }

            bool _isbusy = false;
            public bool IsBusy
            {
                get
                {
                    return _isbusy;
                }
                set
                {
                    if (_isbusy == value)
                    {
                        return;
                    }
                    _isbusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
            private bool _activevignette = true;
            public bool ActiveVignette
            {
                get
                {
                    return _activevignette;
                }
                set
                {
                    if (_activevignette == value)
                    {
                        return;
                    }
                    _activevignette = value;
                    if (EdgeShadowEffect != null)
                    {
                        EdgeShadowEffect.Active = _activevignette;
                    }                    
                    RaisePropertyChanged("ActiveVignette");
                }
            }
            private System.Windows.DragEventArgs _dropArgs = null;
            public System.Windows.DragEventArgs DropArgs
            {
                get
                {
                    return _dropArgs;
                }
                set
                {
                    if (_dropArgs == value)
                    {
                        return;
                    }
                    _dropArgs = value;
                    OnPropertyChanged("DropArgs");
                }
            }

            private bool _isInfoTest;
            public bool IsInfoTest
            {
                get
                {
                    return _isInfoTest;
                }
                set
                {
                    if (_isInfoTest == value)
                    {
                        return;
                    }
                    _isInfoTest = value;
                    OnPropertyChanged("IsInfoTest");
                }
            }

            BackgroundWorker worker = new BackgroundWorker();
            DispatcherTimer dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);

            private InteractionRequest<Confirmation> _confirmationRequest = new InteractionRequest<Confirmation>();
            private System.Collections.Hashtable _tiltshiftedithash = new Hashtable();
            private System.Collections.Hashtable _edgeshadowedithash = new Hashtable();
            private System.Collections.Hashtable _imageedithash = new Hashtable();
            private System.Collections.Hashtable _contrasthash = new Hashtable();
            private System.Collections.Hashtable _brightnesshash = new Hashtable();

            private Boolean _effectenable;
            public Boolean EffectEnable
            {
                get
                {
                    return _effectenable;
                }
                set
                {
                    if (_effectenable == value)
                    {
                        return;
                    }
                    _effectenable = value;
                    OnPropertyChanged("EffectEnable");
                    EffectEnableOperation(_effectenable);
                }
            }

            private void EffectEnableOperation(Boolean val)
            {
                if ((ImageVariable == null) || (ImageVariable.Effects == null))
                {
                    return;
                }
                foreach (PencilViewModelBase pvm in ImageVariable.Effects)
                {
                    pvm.SetPropValue("Active", val);
                }
                if (val == true)
                {
                    EdgeShadowEffect.Active = _activevignette;
                }
            }

            #region Commands
            private DelegateCommand exitCommand;
            public System.Windows.Input.ICommand ExitCommand
            {
                get
                {
                    if (exitCommand == null)
                    {
                        exitCommand = new DelegateCommand(this.Exit);
                    }
                    return exitCommand;
                }
            }

            private void Exit()
            {
                Application.Current.Shutdown();
            }
            
            private DelegateCommand _mediaSelectCommand;
            public System.Windows.Input.ICommand MediaSelectCommand
            {
                get
                {
                    if (_mediaSelectCommand == null)
                    {
                        _mediaSelectCommand = new DelegateCommand(this.MediaSelect);
                    }
                    return _mediaSelectCommand;
                }
            }

            public void MediaSelect()
            {
                DoStop();
                NoExistSourceFile = false;
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = TiltShiftStudio.Properties.Resources.InportFileFilter;
                if (dialog.ShowDialog() == true)
                {
                    string filepath = dialog.FileName;
                    try
                    {
                        if (ImageValidator.IsValid(filepath) == true)
                        {
                            CreateNew();
                            ImageVariable.Source = filepath;
                            TriggerTime = 0;
                            ExpoertVM.FileName = "";
                            ImageStocker.ForceGC();
                        }
                        else
                        {
                            AlertWindow aw = new AlertWindow(Application.Current.MainWindow, TiltShiftStudio.Properties.Resources.Alert_IlligalSourceFile, TiltShiftStudio.Properties.Resources.Header_Error + filepath);
                            aw.Show();
                        }
                    }
                    catch (CommonException ex)
                    {
                        AlertWindow aw = new AlertWindow(Application.Current.MainWindow, TiltShiftStudio.Properties.Resources.Alert_IlligalSourceFile, ex.ToString());
                        aw.Show();
                    }
                }
            }
            private DelegateCommand _focusSliderDragStartedCommand;
            public System.Windows.Input.ICommand FocusSliderDragStartedCommand
            {
                get
                {
                    if (_focusSliderDragStartedCommand == null)
                    {
                        _focusSliderDragStartedCommand = new DelegateCommand(FocusSliderDragStarted);
                    }
                    return _focusSliderDragStartedCommand;
                }
            }

            private void FocusSliderDragStarted()
            {
                IsBlurSetting = true;
            }

            private DelegateCommand _focusSliderDragCompletedCommand;
            public System.Windows.Input.ICommand FocusSliderDragCompletedCommand
            {
                get
                {
                    if (_focusSliderDragCompletedCommand == null)
                    {
                        _focusSliderDragCompletedCommand = new DelegateCommand(FocusSliderDragCompleted);
                    }
                    return _focusSliderDragCompletedCommand;
                }
            }
            private void FocusSliderDragCompleted()
            {
                if (AlwaysViewFocusGuide == true)
                {

                }
                else
                {
                    IsBlurSetting = false;
                }
            }
            private DelegateCommand _alwaysViewFocusGuideClickCommand;
            public System.Windows.Input.ICommand AlwaysViewFocusGuideClickCommand
            {
                get
                {
                    if (_alwaysViewFocusGuideClickCommand == null)
                    {
                        _alwaysViewFocusGuideClickCommand = new DelegateCommand(AlwaysViewFocusGuideClick);
                    }
                    return _alwaysViewFocusGuideClickCommand;
                }
            }

            private void AlwaysViewFocusGuideClick()
            {
                if (AlwaysViewFocusGuide == true)
                {
                    IsBlurSetting = true;
                }
                else
                {
                    IsBlurSetting = false;
                }
            }

            private DelegateCommand _mediaCueingCommand;
            public System.Windows.Input.ICommand MediaCueingCommand
            {
                get
                {
                    if (_mediaCueingCommand == null)
                    {
                        _mediaCueingCommand = new DelegateCommand(this.MediaCueing);
                    }
                    return _mediaCueingCommand;
                }
            }

            public void MediaCueing()
            {
                TriggerTime = 0;
                DoStop();
            }
            private List<EffectStateViewModel> GetSortedEffectCollection()
            {
                List<EffectStateViewModel> sortedcollection = new List<EffectStateViewModel>();

                foreach (EffectStateViewModel sta in EffectStateCollection)
                {
                    sortedcollection.Add(sta);
                }
                sortedcollection.Sort((EffectStateViewModel x, EffectStateViewModel y) => x.StateTimeRatio - y.StateTimeRatio > 0 ? 1 : x.StateTimeRatio == y.StateTimeRatio ? 0 : -1);
                return sortedcollection;
            }
            private DelegateCommand _jumpNextKeyCommand;
            public System.Windows.Input.ICommand JumpNextKeyCommand
            {
                get
                {
                    if (_jumpNextKeyCommand == null)
                    {
                        _jumpNextKeyCommand = new DelegateCommand(this.JumpNextKey);
                    }
                    return _jumpNextKeyCommand;
                }
            }
            public void JumpNextKey()
            {
                DoStop();
                var sortedcollection = GetSortedEffectCollection();
                foreach (EffectStateViewModel item in sortedcollection)
                {
                    long placetime = (long)(Duration * item.StateTimeRatio);
                    if (UITriggerTime < placetime)
                    {
                        TriggerTime = placetime;
                        SelectedKeyFrameIndex = EffectStateCollection.IndexOf(item);
                        return;
                    }
                }
                TriggerTime = Duration;
            }
            private DelegateCommand _jumpPrevKeyCommand;
            public System.Windows.Input.ICommand JumpPrevKeyCommand
            {
                get
                {
                    if (_jumpPrevKeyCommand == null)
                    {
                        _jumpPrevKeyCommand = new DelegateCommand(this.JumpPrevKey);
                    }
                    return _jumpPrevKeyCommand;
                }
            }
            public void JumpPrevKey()
            {
                long placetimeold = 0;
                var sortedcollection = GetSortedEffectCollection();
                int index = -1;
                DoStop();
                foreach (EffectStateViewModel item in sortedcollection)
                {
                    long placetime = (long)(Duration * item.StateTimeRatio);
                    if (UITriggerTime <= placetime)
                    {
                        break;
                    }
                    placetimeold = placetime;
                    index = EffectStateCollection.IndexOf(item);
                }
                TriggerTime = placetimeold;
                SelectedKeyFrameIndex = index;
            }
            private DelegateCommand _mediaPlayCommand;
            /// <summary>
            /// 再生コマンド
            /// </summary>
            public System.Windows.Input.ICommand MediaPlayCommand
            {
                get
                {
                    if (_mediaPlayCommand == null)
                    {
                        _mediaPlayCommand = new DelegateCommand(this.PlayVideo);
                    }
                    return _mediaPlayCommand;
                }
            }

            private DelegateCommand _mediaPauseCommand;
            /// <summary>
            /// 停止コマンド
            /// </summary>
            public System.Windows.Input.ICommand MediaPauseCommand
            {
                get
                {
                    if (_mediaPauseCommand == null)
                    {
                        _mediaPauseCommand = new DelegateCommand(this.PauseVideo);
                    }
                    return _mediaPauseCommand;
                }
            }

            #region Reset Command

            private DelegateCommand _saturationResetCommand;
            public System.Windows.Input.ICommand SaturationResetCommand
            {
                get
                {
                    if (_saturationResetCommand == null)
                    {
                        _saturationResetCommand = new DelegateCommand(this.SaturationReset);
                    }
                    return _saturationResetCommand;
                }
            }
            private void SaturationReset()
            {
                if (TiltShiftEffect != null)
                {
                    TiltShiftEffect.Saturation = 1.0;
                }
            }

            private DelegateCommand _contrastResetCommand;
            public System.Windows.Input.ICommand ContrastResetCommand
            {
                get
                {
                    if (_contrastResetCommand == null)
                    {
                        _contrastResetCommand = new DelegateCommand(this.ContrastReset);
                    }
                    return _contrastResetCommand;
                }
            }

            private void ContrastReset()
            {
                if (ContrastEffect != null)
                {
                    ContrastEffect.SetPropValue("Contrast", 0.0);
                }
            }

            private DelegateCommand _brightResetCommand;
            public System.Windows.Input.ICommand BrightResetCommand
            {
                get
                {
                    if (_brightResetCommand == null)
                    {
                        _brightResetCommand = new DelegateCommand(this.BrightReset);
                    }
                    return _brightResetCommand;
                }
            }

            private void BrightReset()
            {
                if (BrightnessEffect != null)
                {
                    BrightnessEffect.SetPropValue("Brightness", 0.0);
                }
            }

            private DelegateCommand _angleResetCommand;
            public System.Windows.Input.ICommand AngleResetCommand
            {
                get
                {
                    if (_angleResetCommand == null)
                    {
                        _angleResetCommand = new DelegateCommand(this.AngleReset);
                    }
                    return _angleResetCommand;
                }
            }

            private void AngleReset()
            {
                if (TiltShiftEffect != null)
                {
                    TiltShiftEffect.Degree = 0.0;
                }
            }

            private DelegateCommand _horizontalPanResetCommand;
            public System.Windows.Input.ICommand HorizontalPanResetCommand
            {
                get
                {
                    if (_horizontalPanResetCommand == null)
                    {
                        _horizontalPanResetCommand = new DelegateCommand(this.HorizontalPanReset);
                    }
                    return _horizontalPanResetCommand;
                }
            }

            private void HorizontalPanReset()
            {
                if (ImageVariable != null)
                {
                    Point pt = new Point(0, 0);
                    ImageVariable.BaseImageTranslate = pt;
                }
            }

            private DelegateCommand _verticalPanResetCommand;
            public System.Windows.Input.ICommand VertivalPanResetCommand
            {
                get
                {
                    if (_verticalPanResetCommand == null)
                    {
                        _verticalPanResetCommand = new DelegateCommand(this.VertivalPanReset);
                    }
                    return _verticalPanResetCommand;
                }
            }

            private void VertivalPanReset()
            {
                if (ImageVariable != null)
                {
                    Point pt = new Point(ImageVariable.BaseImageTranslate.X, 0);
                    ImageVariable.BaseImageTranslate = pt;
                }
            }

            private DelegateCommand<Object> _changeBlurTypeCommand;
            public System.Windows.Input.ICommand ChangeBlurTypeCommand
            {
                get
                {
                    if (_changeBlurTypeCommand == null)
                    {
                        _changeBlurTypeCommand = new DelegateCommand<Object>(this.ChangeBlurType);
                    }
                    return _changeBlurTypeCommand;
                }
            }
            void ChangeBlurType(Object param)
            {
                string paramstr = param as string;
                if (string.IsNullOrEmpty(paramstr) == true)
                {
                    return;
                }
                try
                {
                    object TypeObj = Enum.Parse(TiltShiftEffect.FocusType.GetType(), paramstr);
                    if (Enum.IsDefined(typeof(TiltShiftFocusType), TypeObj))
                    {
                        TiltShiftEffect.FocusType = (TiltShiftFocusType)TypeObj;
                    }
                }
                catch
                {

                }
            }
            private DelegateCommand _zoomResetCommand;
            public System.Windows.Input.ICommand ZoomResetCommand
            {
                get
                {
                    if (_zoomResetCommand == null)
                    {
                        _zoomResetCommand = new DelegateCommand(ZoomReset);
                    }
                    return _zoomResetCommand;
                }
            }
            private void ZoomReset()
            {
                if (ImageVariable != null)
                {
                    ImageVariable.BaseImageScale = 1.0;
                }
            }

            private DelegateCommand _rotateResetCommand;
            public System.Windows.Input.ICommand RotateResetCommand
            {
                get
                {
                    if (_rotateResetCommand == null)
                    {
                        _rotateResetCommand = new DelegateCommand(RotateReset);
                    }
                    return _rotateResetCommand;
                }
            }
            private void RotateReset()
            {
                if (ImageVariable != null)
                {
                    ImageVariable.BaseImageRotate = 0.0;
                }
            }
            #endregion
            private DelegateCommand _dropSourceFileCommand;
            public System.Windows.Input.ICommand DropSourceFileCommand
            {
                get
                {
                    if (_dropSourceFileCommand == null)
                    {
                        _dropSourceFileCommand = new DelegateCommand(this.DropSourceFile);
                    }
                    return _dropSourceFileCommand;
                }
            }

            public void DropSourceFile()
            {
                if (DropArgs == null)
                {
                    return;
                }
                string[] files = DropArgs.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                if ((files == null) || (files.Length < 1))
                {
                    return;
                }
                string filepath = files[0];
                DropArgs = null;

                try
                {
                    if (ImageValidator.IsValid(filepath) == true)
                    {
                        ImageVariable.Source = filepath;
                        NoExistSourceFile = false;
                        ImageStocker.ForceGC();
                    }
                    else
                    {
                        AlertWindow aw = new AlertWindow(Application.Current.MainWindow, TiltShiftStudio.Properties.Resources.Alert_IlligalDropFile, TiltShiftStudio.Properties.Resources.Header_Error + filepath);
                        aw.Show();
                    }
                }
                catch (CommonException ex)
                {
                    AlertWindow aw = new AlertWindow(Application.Current.MainWindow, TiltShiftStudio.Properties.Resources.Alert_IlligalDropFile, ex.ToString());
                    aw.Show();
                }
            }

            private DelegateCommand _addKeyFrameCommand;
            public System.Windows.Input.ICommand AddKeyframeCommand
            {
                get
                {
                    if (_addKeyFrameCommand == null)
                    {
                        _addKeyFrameCommand = new DelegateCommand(this.StateMarking);
                    }
                    return _addKeyFrameCommand;
                }
            }
            public void StateMarking()
            {
                DoStop();
                EffectStateViewModel sta = new EffectStateViewModel();
                if ((ImageVariable.SourceDuration > 0) && (EffectStateCollection != null))
                {
                    sta.StateTimeRatio =  (double)UITriggerTime / (double)Duration;
                    sta.EffectState = ImageVariable.Clone() as SceneImageVariableViewModel;
                    EffectStateCollection.Add(sta);
                    SelectedKeyFrameIndex = EffectStateCollection.Count - 1;
                }
            }

            private DelegateCommand _delKeyFrameCommand;
            public System.Windows.Input.ICommand DelKeyframeCommand
            {
                get
                {
                    if (_delKeyFrameCommand == null)
                    {
                        _delKeyFrameCommand = new DelegateCommand(this.DeleteMark);
                    }
                    return _delKeyFrameCommand;
                }
            }
            public void DeleteMark()
            {
                DoStop();
                EffectStateViewModel sta = new EffectStateViewModel();
                if ((ImageVariable.SourceDuration > 0) && (EffectStateCollection != null) && (SelectedKeyFrameIndex >= 0))
                {
                    int removeindex = SelectedKeyFrameIndex;
                    SelectedKeyFrameIndex = -1;
                    EffectStateCollection.RemoveAt(removeindex);
                }
            }
            private void WorkerDoWork(object sender, DoWorkEventArgs e)
            {
                XmlReader reader = null;
                try
                {
                    string url = TiltShiftStudio.Properties.Resources.VersionCheck_URL;
                    if (IsInfoTest == true)
                    {
                        url = TiltShiftStudio.Properties.Resources.VersionCheck_URL_TEST;
                    }
                    reader = XmlReader.Create(url);
                    XDocument xdoc = XDocument.Load(reader);
                    e.Result = xdoc;
                }
                catch (System.Net.WebException wex)
                {
                    System.Console.WriteLine(wex.Message);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                CheckCurrentVersion(e.Result as XDocument);
            }
            private void CheckCurrentVersion(XDocument xdoc)
            {
                if (xdoc == null)
                {
                    return;
                }
                var infos = from el in xdoc.Root.Elements("Message")
                            select el;
                try
                {
                    foreach (var info in infos)
                    {
                        XAttribute message = info.Attribute("Text");
                        XAttribute url = info.Attribute("Url");
                        if (message != null)
                        {
                            WebInfo webinfo = new WebInfo();
                            webinfo.MessageText = message.Value;
                            if (url != null)
                            {
                                webinfo.UrlText = url.Value;
                            }
                            WebInfoCollection.Add(webinfo);
                        }
                    }
                    if (WebInfoCollection.Count > 0)
                    {
                        var info = WebInfoCollection.First<WebInfo>();
                        if (info != null)
                        {
                            CurrentInfo = info;
                            dispatcherTimer.Interval = new TimeSpan(0, 1, 0);
                            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                            dispatcherTimer.Start();
                        }
                    }
                }
                catch (CommonException cex)
                {
                    System.Console.WriteLine(cex.Message);
                }
                catch
                {

                    System.Console.WriteLine("GetWebInfoError");
                }
                try
                {
                    XElement advertise = xdoc.Root.Element("Advertise");
                    if (advertise != null)
                    {
                        XAttribute message = advertise.Attribute("Text");
                        XAttribute url = advertise.Attribute("Url");
                        if (message != null)
                        {
                            AdvertiseText = message.Value;
                        }
                        if (url != null)
                        {
                            PurchaseURL = url.Value;
                        }
                    }
                }
                catch (CommonException cex)
                {
                    System.Console.WriteLine(cex.Message);
                }
                catch
                {

                    System.Console.WriteLine("AdInfoError");
                }
                try
                {
                    XElement recentversion = xdoc.Root.Element("RecentVersion");
                    if (recentversion != null)
                    {
                        XAttribute major = recentversion.Attribute("Major");
                        XAttribute minor = recentversion.Attribute("Minor");
                        XAttribute url = recentversion.Attribute("Url");
                        if ((major == null) || (minor == null))
                        {
                            return;
                        }
                        String[] verparts = System.Windows.Forms.Application.ProductVersion.Split('.');
                        int appmajorver = Int32.Parse(verparts[0], System.Globalization.CultureInfo.InvariantCulture);
                        int appminorver = Int32.Parse(verparts[1], System.Globalization.CultureInfo.InvariantCulture);
                        int webmajorver = Int32.Parse(major.Value, System.Globalization.CultureInfo.InvariantCulture);
                        int webminorver = Int32.Parse(minor.Value, System.Globalization.CultureInfo.InvariantCulture);
                        if (appmajorver > webmajorver)
                        {
                            return;
                        }
                        else if (appmajorver == webmajorver)
                        {
                            if (appminorver >= webminorver)
                            {
                                return;
                            }
                        }
                        InfoText = TiltShiftStudio.Properties.Resources.mess_ExistNewVersion + " " + String.Format("(Ver {0}.{1})", major.Value, minor.Value);
                        if (url != null)
                        {
                            UpdateUrlText = url.Value;
                        }
                    }
                }
                catch (CommonException cex)
                {
                    System.Console.WriteLine(cex.Message);
                }
                catch
                {
                    System.Console.WriteLine("VersionCheckError");
                }

            }

            private void dispatcherTimer_Tick(object sender, EventArgs e)
            {
                var index = WebInfoCollection.IndexOf(CurrentInfo);
                if (WebInfoCollection.Count > 0)
                {
                    var newindex = (index + 1) % WebInfoCollection.Count;
                    CurrentInfo = WebInfoCollection[newindex];
                }
            }

            private System.Windows.Input.ICommand _screenCaptureCommand;
            public System.Windows.Input.ICommand ScreenCaptureCommand
            {
                get
                {
                    if (_screenCaptureCommand == null)
                    {
                        _screenCaptureCommand = new DelegateCommand(this.ScreenCapture);
                    }
                    return _screenCaptureCommand;
                }
            }

            public void ScreenCapture()
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = ".jpg";
                dialog.Filter = "JPEG|*.jpg";
                DoStop();
                if (ImageVariable == null)
                {
                    return;
                }
                if ((ImageVariable.SourceWidth <= 0) || (ImageVariable.SourceHeight <= 0))
                {
                    return;
                }
                if (string.IsNullOrEmpty(ImageVariable.Source) == false)
                {
                    dialog.FileName = TiltShiftStudio.Properties.Resources.ExportHeadStr + Path.GetFileNameWithoutExtension(ImageVariable.Source);
                }
                if (dialog.ShowDialog().Value)
                {
                    string filepath = dialog.FileName;
                    try
                    {
                        int hDivCount = 96;
                        int vDivCount = 96;

                        WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);
                        System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(helper.Handle);
                        hDivCount = (int)(graphics.DpiX);
                        vDivCount = (int)(graphics.DpiY);
                        EffectEnableOperation(true);
                        try
                        {
                            CanvasSizeSource();
                            if ((CanvasWidth > 1024) || (CanvasHeight > 1024))
                            {
                                EngineControler.SetQualityMode(true);
                            }
                            WPFCanvasView wpfv = FileOutElement as WPFCanvasView;
                            BitmapSource currentBitmap = null;
                            if (wpfv == null)
                            {
                                RenderTargetBitmap rtb = new RenderTargetBitmap(
                                (int)(FileOutElement.ActualWidth * 96 / hDivCount), (int)(FileOutElement.ActualHeight * 96 / vDivCount),
                                hDivCount, vDivCount, // 画面と同じ解像度（ぼやけなくなる）
                                PixelFormats.Pbgra32  // アルファチャンネル付きで
                                );
                                rtb.Render(FileOutElement);
                                currentBitmap = rtb;
                            }
                            else
                            {
                                currentBitmap = wpfv.DirectRender((int)CanvasWidth, (int)CanvasHeight);
                            }

                            if (currentBitmap != null)
                            {
                                FileStream fs = new FileStream(filepath, System.IO.FileMode.Create);
                                BitmapEncoder enc = new JpegBitmapEncoder();
                                enc.Frames.Add(BitmapFrame.Create(currentBitmap));
                                enc.Save(fs);
                                fs.Close();
                            }
                            else
                            {
                                (new AlertWindow(Application.Current.MainWindow, TiltShiftStudio.Properties.Resources.Alert_IlligalRenderTarget, "IlligalRenderTarget")).ShowDialog();

                            }
                        }
                        finally
                        {
                            CanvasSizeDesign();
                            EngineControler.SetQualityMode(false);
                            EffectEnableOperation(EffectEnable);
                        }
                    }
                    catch (Exception ex)
                    {
                        (new AlertWindow(Application.Current.MainWindow, TiltShiftStudio.Properties.Resources.Alert_FailOutputImage, ex.ToString())).ShowDialog();
                    }
                }
            }

            private System.Windows.Input.ICommand _exportMovieCommand;
            public System.Windows.Input.ICommand ExportMovieCommand
            {
                get
                {
                    if (_exportMovieCommand == null)
                    {
                        _exportMovieCommand = new DelegateCommand(this.ExportMovie);
                    }
                    return _exportMovieCommand;
                }
            }

            public void ExportMovie()
            {
                DoStop();
                ExpoertVM.FileName = TiltShiftStudio.Properties.Resources.ExportHeadStr + Path.GetFileNameWithoutExtension(ImageVariable.Source);
                bool callbackresult = false;
                MovieExportRequest.Raise(new Confirmation { Content = ExpoertVM }, result =>
                {
                    callbackresult = result.Confirmed;
                }

                );
                if (callbackresult == true)
                {
                    MovieOutput();
                }
            }
            public void MovieOutput()
            {
                if (ImageVariable == null)
                {
                    return;
                }
                if ((ImageVariable.SourceWidth <= 0) || (ImageVariable.SourceHeight <= 0))
                {
                    return;
                }
                if (ExpoertVM.FileName == null)
                {
                    return;
                }
                DoStop();
                OutputFileName = ExpoertVM.FileName;
                OutputMovieFormat = ExpoertVM.Format;

                ExtendValue.Clear();
                OutputFramerate = 3000;
                OutputAudioSamples = Quarovan.WPFLib.Audio.AudioEncodeParamPicker.Sample48K;
                OutputAudioBitrate = 12000;
                OutputSetting();
                ActiveEditAnimation(false);
                EffectEnableOperation(true);
                MyStatus = PlayStatus.PreRender;
            }
            private void OutputSetting()
            {
                switch (OutputMovieFormat)
                {
                    case MovieFormat.WMV:
                        WMVSetting();
                        break;
                    case MovieFormat.H264:
                        H264Setting();
                        break;
                    case MovieFormat.None:
                        break;
                    default:
                        H264Setting();
                        break;
                }
                ResolutionSetting();
            }
            private void OutputFramerateSetting()
            {
                const int framerate_max = 3000;
                double[] codecbaseframe = new double[] { 2400.0, 2500.0, 2997.0, 3000.0 };
                double outputrate = ImageVariable.SourceFramerate * ImageVariable.Pitch * 100.0;
                if (outputrate == 0)
                {
                    return;
                }
                double minvalue = 9999.0;
                double codecbase = 0;
                if (outputrate > framerate_max)
                {
                    double rate100 = outputrate / 2997.0;
                    double rate60 = outputrate / 3000.0;
                    rate100 = 0.5 - Math.Abs(rate100 - Math.Floor(rate100) - 0.5);
                    rate60 = 0.5 - Math.Abs(rate60 - Math.Floor(rate60) - 0.5);
                    if (rate100 < rate60)
                    {
                        codecbase = 2997.0;
                    }
                }
                else
                {
                    foreach (double val in codecbaseframe)
                    {
                        double absval = Math.Abs(outputrate - val);
                        if (minvalue > absval)
                        {
                            if ((absval <= 1.0) || (val > outputrate))
                            {
                                codecbase = val;
                                minvalue = absval;
                            }
                        }
                    }
                }
                if (codecbase == 0)
                {
                    return;
                }
                OutputFramerate = (long)codecbase;
            }

            private void ResolutionSetting()
            {
                string profile = null;
                string level = null;
                switch (ExpoertVM.Resolution)
                {
                    case OutputResolution.QVGA:
                        AutoFitDependHeight(240);
                        OutputFramerateSetting();
                        break;
                    case OutputResolution.PSP:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 480;
                        CanvasHeight = 270;
                        OutputFramerate = 2500;
                        profile = "BASE";
                        level = "3";
                        break;
                    case OutputResolution.VGA:
                        AutoFitDependHeight(480);
                        OutputFramerateSetting();
                        break;
                    case OutputResolution.HIVISION:
                        AutoFitDependHeight(720);
                        OutputFramerateSetting();
                        break;
                    case OutputResolution.Source:
                        CanvasSizeSource();
                        OutputFramerateSetting();
                        break;
                    case OutputResolution.VGA_iPhone3G:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 640;
                        CanvasHeight = 480;
                        OutputFramerate = 2500;
                        profile = "BASE";
                        level = "3";
                        break;
                    case OutputResolution.SVGA_iPhone4:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 960;
                        CanvasHeight = 640;
                        OutputFramerate = 2500;
                        profile = "MAIN";
                        level = "3.1";
                        break;
                    case OutputResolution.VGA_iPodTouch:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 640;
                        CanvasHeight = 480;
                        OutputFramerate = 2500;
                        profile = "BASE";
                        level = "3";
                        break;
                    case OutputResolution.SVGA_Touch4G:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 960;
                        CanvasHeight = 640;
                        OutputFramerate = 2500;
                        profile = "MAIN";
                        level = "3.1";
                        break;
                    case OutputResolution.VGA_HTCDesire:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 720;
                        CanvasHeight = 480;
                        OutputFramerate = 2500;
                        profile = "BASE";
                        level = "3";
                        break;
                    case OutputResolution.VGA_GALAXY_S:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 800;
                        CanvasHeight = 480;
                        OutputFramerate = 2500;
                        profile = "BASE";
                        level = "3";
                        break;
                    case OutputResolution.VGA_XPERIA_X10:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 720;
                        CanvasHeight = 480;
                        OutputFramerate = 2500;
                        profile = "BASE";
                        level = "3";
                        break;
                    case OutputResolution.VGA_iPad:
                        OutputMovieFormat = MovieFormat.H264;
                        AutoFitDependHeight(480);
                        profile = "MAIN";
                        level = "3.1";
                        break;
                    case OutputResolution.XGA_iPad:
                        OutputMovieFormat = MovieFormat.H264;
                        CanvasWidth = 1024;
                        CanvasHeight = 768;
                        profile = "MAIN";
                        level = "3.1";
                        break;
                    case OutputResolution.None:
                    case OutputResolution.カスタム:
                    default:
                        CanvasSizeSource();
                        OutputFramerateSetting();
                        break;
                }
                if (string.IsNullOrEmpty(profile) == false)
                {
                    ExtendValue["H.264PROFILE"] = new EncodeExtendParamValue(SinkExtendParamType.H264ExtendParam, profile);
                }
                if (string.IsNullOrEmpty(level) == false)
                {
                    ExtendValue["H.264ENCODELEVEL"] = new EncodeExtendParamValue(SinkExtendParamType.H264ExtendParam, level);
                }
            }

            private void WMVSetting()
            {
                switch (ExpoertVM.VideoRate)
                {
                    case OutputVideoRate.HighCompress:
                        OutputBitrate = 2097152;
                        break;
                    case OutputVideoRate.MiddleCompress:
                        OutputBitrate = 8388608;
                        break;
                    case OutputVideoRate.LowCompress:
                        OutputBitrate = 16777216;
                        break;
                    case OutputVideoRate.None:
                    case OutputVideoRate.カスタム:
                    default:
                        OutputBitrate = 8388608;
                        break;
                }
            }
            private void H264Setting()
            {
                OutputBitrate = 16777216;
                switch (ExpoertVM.VideoRate)
                {
                    case OutputVideoRate.HighCompress:
                        OutputQualityRate = 0.5;
                        break;
                    case OutputVideoRate.MiddleCompress:
                        OutputQualityRate = 0.75;
                        break;
                    case OutputVideoRate.LowCompress:
                        OutputQualityRate = 1.0;
                        break;
                    case OutputVideoRate.None:
                    case OutputVideoRate.カスタム:
                    default:
                        OutputQualityRate = 0.75;
                        break;
                }
            }
            private void AutoFitDependHeight(int height)
            {
                int width = (int)((height * CanvasWidth) / CanvasHeight);
                width = (width + 7) / 8 * 8;
                CanvasHeight = height;
                CanvasWidth = width;
            }
            private DelegateCommand _pitchValueChangedCommand;
            public System.Windows.Input.ICommand PitchValueChangedCommand
            {
                get
                {
                    if (_pitchValueChangedCommand == null)
                    {
                        _pitchValueChangedCommand = new DelegateCommand(this.PitchValueChanged);
                    }
                    return _pitchValueChangedCommand;
                }
            }
            private void PitchValueChanged()
            {
                DoStop();
            }



            private DelegateCommand movieSettingCommand;
            public System.Windows.Input.ICommand MovieSettingCommand
            {
                get
                {
                    if (movieSettingCommand == null)
                    {
                        movieSettingCommand = new DelegateCommand(this.MovieSetting);
                    }
                    return movieSettingCommand;
                }
            }

            private void MovieSetting()
            {
                DoStop();
                MovieSettingViewModel ms = new MovieSettingViewModel();
                try
                {
                    ms.SetTargetValue(this);
                    bool callbackresult = false;
                    MovieSettingRequest.Raise(new Confirmation { Content = ms }, result =>
                    {
                        callbackresult = result.Confirmed;
                    }

                    );
                    if (callbackresult == true)
                    {
                        ms.WriteBack(this);
                    }
                }
                finally
                {
                    ms.Dispose();
                }
            }

            private InteractionRequest<Confirmation> _movieSettingRequest = new InteractionRequest<Confirmation>();
      
            private DelegateCommand soundSettingCommand;
            public System.Windows.Input.ICommand SoundSettingCommand
            {
                get
                {
                    if (soundSettingCommand == null)
                    {
                        soundSettingCommand = new DelegateCommand(this.SoundSetting);
                    }
                    return soundSettingCommand;
                }
            }
            private void SoundSetting()
            {
                DoStop();
                SoundSettingViewModel sms = CreateViewModelObject(typeof(SoundSettingViewModel).Name) as SoundSettingViewModel;
                sms.SetTargetValue(this);
                bool callbackresult = false;
                SoundSettingRequest.Raise(new Confirmation { Content = sms }, result =>
                {
                    callbackresult = result.Confirmed;
                }
                );
                if (callbackresult == true)
                {
                    sms.WriteBack(this);
                    CalcAudioFadeOutBegin();
                }
            }

            private InteractionRequest<Confirmation> _soundSettingRequest = new InteractionRequest<Confirmation>();
           

            private DelegateCommand outputParamCommand = null;
            public System.Windows.Input.ICommand OutputParamCommand
            {
                get
                {
                    if (outputParamCommand == null)
                    {
                        outputParamCommand = new DelegateCommand(this.OutputParam);
                    }
                    return outputParamCommand;
                }
            }
            private void OutputParam()
            {
                DoStop();
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = ".tss";
                dialog.Filter = TiltShiftStudio.Properties.Resources.ParamFileFilter;
                if (dialog.ShowDialog().Value)
                {
                    ParamSaveFileName = dialog.FileName;
                    OutputParamFile();
                }
            }

            private DelegateCommand outputParamOverWriteCommand = null;
            public System.Windows.Input.ICommand OutputParamOverWriteCommand
            {
                get
                {
                    if (outputParamOverWriteCommand == null)
                    {
                        outputParamOverWriteCommand = new DelegateCommand(this.OutputParamOverWrite);
                    }
                    return outputParamOverWriteCommand;
                }
            }
            private void OutputParamOverWrite()
            {
                DoStop();
                if (string.IsNullOrEmpty(ParamSaveFileName) == true)
                {
                    OutputParam();
                    return;
                }
                OutputParamFile();
            }
            private void OutputParamFile()
            {
                SaveDataStorage sds = new SaveDataStorage();
                try
                {
                    sds.Export(ParamSaveFileName, this);
                }
                finally
                {
                    sds.Dispose();
                }
            }
            private DelegateCommand importParamCommand = null;
            public System.Windows.Input.ICommand ImportParamCommand
            {
                get
                {
                    if (importParamCommand == null)
                    {
                        importParamCommand = new DelegateCommand(this.ImportParam);
                    }
                    return importParamCommand;
                }
            }
            private void ImportParam()
            {
                DoStop();
                NoExistSourceFile = false;
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = TiltShiftStudio.Properties.Resources.ParamFileFilter;
                if (dialog.ShowDialog() == true)
                {
                    ImportFile(dialog.FileName);
                }
            }
            public void ImportFile(string filename)
            {
                SaveDataStorage sds = new SaveDataStorage();
                try
                {
                    sds.Import(filename, this);
                    ParamSaveFileName = filename;
                }
                finally
                {
                    sds.Dispose();
                    ImageStocker.ForceGC();
                }
            }
            private DelegateCommand createNewCommand = null;
            public System.Windows.Input.ICommand CreateNewCommand
            {
                get
                {
                    if (createNewCommand == null)
                    {
                        createNewCommand = new DelegateCommand(this.CreateNew);
                    }
                    return createNewCommand;
                }
            }
            private void CreateNew()
            {
                ResetParam();
                AttachResource(TiltShiftStudio.Properties.Resources.MainViewResource);
                Initialize();
                AngleReset();
            }
            
            private DelegateCommand _exportCancelCommand;
            public System.Windows.Input.ICommand ExportCancelCommand
            {
                get
                {
                    if (_exportCancelCommand == null)
                    {
                        _exportCancelCommand = new DelegateCommand(this.ExportCancelCallback);
                    }
                    return _exportCancelCommand;
                }
            }
            private void ExportCancelCallback()
            {
                ExportCancel();
            }
            public bool ExportCancel()
            {
                bool result = true;
                if (MyStatus == PlayStatus.PreRender)
                {
                    bool callbackresult = false;
                    ExportCancelRequest.Raise(new Confirmation { Content = this }, r =>
                    {
                        callbackresult = r.Confirmed;
                    }

                    );
                    if (callbackresult == true)
                    {
                        DoStop();
                        EffectEnableOperation(EffectEnable);
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }

            private DelegateCommand _aboutBoxCommand;
            public System.Windows.Input.ICommand AboutBoxCommand
            {
                get
                {
                    if (_aboutBoxCommand == null)
                    {
                        _aboutBoxCommand = new DelegateCommand(ShowAboutBox);
                    }
                    return _aboutBoxCommand;
                }
            }
            private void ShowAboutBox()
            {
                DoStop();
                bool callbackresult = false;
                AboutBoxRequest.Raise(new Confirmation { Content = this }, result =>
                {
                    callbackresult = result.Confirmed;
                }

                );
            }

            #endregion
            public InteractionRequest<Confirmation> ConfirmationRequest
            {
                get
                {
                    return this._confirmationRequest;
                }
            }

            public InteractionRequest<Confirmation> MovieSettingRequest
            {
                get
                {
                    return this._movieSettingRequest;
                }
            }

            public InteractionRequest<Confirmation> SoundSettingRequest
            {
                get
                {
                    return this._soundSettingRequest;
                }
            }

            private InteractionRequest<Confirmation> _captureImageRequest = new InteractionRequest<Confirmation>();
            public InteractionRequest<Confirmation> CaptureImageRequest
            {
                get
                {
                    return this._captureImageRequest;
                }
            }

            private InteractionRequest<Confirmation> _movieExportRequest = new InteractionRequest<Confirmation>();
            

            public InteractionRequest<Confirmation> MovieExportRequest
            {
                get
                {
                    return this._movieExportRequest;
                }
            }
            private InteractionRequest<Confirmation> _aboutBoxRequest = new InteractionRequest<Confirmation>();
            public InteractionRequest<Confirmation> AboutBoxRequest
            {
                get
                {
                    return this._aboutBoxRequest;
                }
            }
            private InteractionRequest<Confirmation> _exportCancelRequest = new InteractionRequest<Confirmation>();
           

            public InteractionRequest<Confirmation> ExportCancelRequest
            {
                get
                {
                    return this._exportCancelRequest;
                }
            }

            /// <summary>
            /// シリアルの読み込み
            /// </summary>
            public static string ReadSerial()
            {
                string SerialText = "";
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(TiltShiftStudio.Properties.Resources.HKCU_AppKey, false);
                if (rkey != null)
                {
                    SerialText = rkey.GetValue("SerialKey") as string;
                }
                return SerialText;
            }
            /// <summary>
            /// シリアルの保存
            /// </summary>
            public static void WriteSerial(string SerialText)
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(TiltShiftStudio.Properties.Resources.HKCU_AppKey);
                rkey.SetValue("SerialKey", SerialText);
                rkey.Close();
            }
            public static bool CheckInfomationTestMode()
            {
                bool result = false;
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(TiltShiftStudio.Properties.Resources.HKCU_AppKey, false);
                if (rkey != null)
                {
                    string testmode = rkey.GetValue("InfoTest") as string;
                    if (testmode == "true")
                    {
                        result = true;
                    }
                }
                return result;
            }
    }
}
