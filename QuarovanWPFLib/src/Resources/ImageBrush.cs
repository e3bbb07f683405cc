/*
 * Wraps an image file as a brush resource. Assigning ImageSource loads a texture into _image, and
 * GetResource later passes that texture, the TileMode value and a matrix read from Parent to the
 * render target to build the brush. DataBinding binds the dependency properties to a data source
 * before the base binding runs. The texture belongs to this brush and is released both when a new
 * source is loaded and in Dispose.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class ImageBrush : ResourceBase {
    public ImageBrush() 
      : base() {
    }

    /// <summary>
    /// Releases the texture only on explicit disposal, after the base cleanup. Clearing the field
    /// makes a later Dispose or reload call Dispose on null, which the ?. operator skips.
    /// </summary>
    protected override void Dispose(bool disposing) {
      base.Dispose(disposing);

      if (disposing) {
        _image?.Dispose();
        _image = null;
      }
    }

    protected override void DataBinding(object source) {
      BasicChildControlBase.DoBind(this, AlignmentXProperty, source);
      BasicChildControlBase.DoBind(this, AlignmentYProperty, source);
      BasicChildControlBase.DoBind(this, ImageSourceProperty, source);
      BasicChildControlBase.DoBind(this, StretchProperty, source);
      BasicChildControlBase.DoBind(this, TileModeProperty, source);
      BasicChildControlBase.DoBind(this, ViewboxProperty, source);

      base.DataBinding(source);
    }

    /// <summary>
    /// Reads the property named by MatrixPattern from Parent, using "BrushLocalMatrix" when the
    /// name is null or empty. For example, MatrixPattern "" reads Parent's BrushLocalMatrix. A
    /// value that is not a DesignMatrix4x4 becomes null through the as cast.
    /// </summary>
    protected DesignMatrix4x4 GetMatrixPattern() {
      string matrixpattern = this.MatrixPattern;
      if (String.IsNullOrEmpty(matrixpattern)) {
        matrixpattern = "BrushLocalMatrix";
      }
      object matrixobj = ViewModelHelper.GetPropValue(Parent, matrixpattern);
      return matrixobj as DesignMatrix4x4;
    }

    /// <summary>
    /// With no render target no brush can be built, so null is returned. Otherwise the current
    /// texture goes to CreateImageBrush; it is null when ImageSource is empty or loading failed.
    /// </summary>
    protected override CD2DResource GetResource(CD2DRenderTarget rendertarget) {
      if (rendertarget == null) {
        return null;
      }

      return rendertarget.CreateImageBrush(_image, TileMode, GetMatrixPattern());
    }

    public AlignmentX AlignmentX { 
      get {
        return (AlignmentX)GetValue(AlignmentXProperty);
      }
      set {
        SetValue(AlignmentXProperty, value);
      }
    }

    public AlignmentX AlignmentY { 
      get {
        return (AlignmentX)(AlignmentY)GetValue(AlignmentYProperty);
      }
      set {
        SetValue(AlignmentYProperty, (AlignmentY)value);
      }
    }

    public string ImageSource { 
      get {
        return (string)GetValue(ImageSourceProperty);
      }
      set {
        SetValue(ImageSourceProperty, value);
      }
    }

    public Stretch Stretch { 
      get {
        return (Stretch)GetValue(StretchProperty);
      }
      set {
        SetValue(StretchProperty, value);
      }
    }

    public TileMode TileMode { 
      get {
        return (TileMode)GetValue(TileModeProperty);
      }
      set {
        SetValue(TileModeProperty, value);
      }
    }

    public Rect Viewbox { 
      get {
        return (Rect)GetValue(ViewboxProperty);
      }
      set {
        SetValue(ViewboxProperty, value);
      }
    }

    public string MatrixPattern {
      get {
        return (string)GetValue(MatrixPatternProperty);
      }
      set {
        SetValue(MatrixPatternProperty, value);
      }
    }

    /// <summary>
    /// Property-changed callback for ImageSource. It reloads the texture each time the value
    /// changes.
    /// </summary>
    private static void OnChangedImageSource(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      (d as ImageBrush)?.ChangeSource();
    }

    /// <summary>
    /// Splits ImageSource into a path and an options part. The old texture is dropped before
    /// loading, so an empty or failing source leaves _image null rather than stale. The new texture
    /// is then loaded at its real size from the full path.
    /// </summary>
    private void ChangeSource() {
      string options;
      var source = PathSupport.GetOptionString(ImageSource, out options);
      new PathOptions().Attach(options);
      _image?.Dispose();
      _image = null;

      try {
        if (!string.IsNullOrEmpty(source)) {
          source = PathSupport.GetFullPath(source);
          _image = ImageStocker.GetTextureRealSize(source);
          // A null texture is turned into a ResourceException that names the resolved path.
          if (_image == null) {
            throw new ResourceException(BasicErrorCode.ResourceLoadError, "Failed to Create BrushTexture (" + source + ")", this.GetType());
          }
        }
      } catch (CommonException e) {
        // A CommonException raised while loading is reported here and not rethrown. GetResource
        // then works with a null texture.
        e.Report();
      }
    }

    /// <summary>
    /// Texture owned by this brush. It stays null until a non-empty ImageSource loads successfully.
    /// </summary>
    private DesignTexture _image;

    public static readonly DependencyProperty AlignmentXProperty =
        DependencyProperty.Register(
          "AlignmentX",
          typeof(AlignmentX),
          typeof(ImageBrush),
			 new PropertyMetadata(AlignmentX.Center)
        );

    public static readonly DependencyProperty AlignmentYProperty =
        DependencyProperty.Register(
          "AlignmentY",
          typeof(AlignmentY),
          typeof(ImageBrush),
			 new PropertyMetadata(System.Windows.Media.AlignmentY.Center)
        );

    /// <summary>
    /// Any change to this string runs OnChangedImageSource. The empty default loads nothing.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register(
          "ImageSource",
          typeof(string),
          typeof(ImageBrush),
			 new PropertyMetadata(string.Empty, OnChangedImageSource)
        );

    public static readonly DependencyProperty StretchProperty =
        DependencyProperty.Register(
          "Stretch",
          typeof(Stretch),
          typeof(ImageBrush),
			 new PropertyMetadata(Stretch.Fill)
        );

    public static readonly DependencyProperty TileModeProperty =
        DependencyProperty.Register(
          "TileMode",
          typeof(TileMode),
          typeof(ImageBrush),
			 new PropertyMetadata(TileMode.None)
        );

    public static readonly DependencyProperty ViewboxProperty =
        DependencyProperty.Register(
          "Viewbox",
          typeof(Rect),
          typeof(ImageBrush),
			 new PropertyMetadata(new Rect(0.0, 0.0, 1.0, 1.0))
        );

    /// <summary>
    /// Names the property on Parent that supplies the brush matrix. An empty value means
    /// BrushLocalMatrix.
    /// </summary>
    public static readonly DependencyProperty MatrixPatternProperty =
        DependencyProperty.Register(
          "MatrixPattern",
          typeof(string),
          typeof(ImageBrush),
          new PropertyMetadata(string.Empty)
        );
	}
}
