/*
 * Describes an image variable of a scene. It holds the source, start position and pitch; how the
 * base image is clipped, scaled, translated and rotated; how the source is rotated and trimmed;
 * the stretch mode and its two alignments; a loop flag; and a list of pixel-shader effects. Each
 * property forwards to a named attribute created in the constructor. Effects is a list owned by
 * the instance and has no setter. AddEffects fills the list from the element children of an XML
 * node, OutputElement writes it under the name Effects after the base output, and Copy takes the
 * effects from another SceneImageVariable.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.Xaml;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;
using ThicknessConverter = Quarovan.WPFLib.Common.ThicknessConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    public class SceneImageVariable : BaseElement
    {
        private IAttribute _source;
        private IAttribute _beginposition;
        private IAttribute _pitch;
        private IAttribute _clipimage;
        private IAttribute _baseimagescale;
        private IAttribute _baseimagetranslate;
        private IAttribute _baseimagerotate;
        private IAttribute _sourcerotate;
        private IAttribute _sourcetrimming;
        private IAttribute _stretch;
        private IAttribute _isloop;
        private IAttribute _stretchhorzalign;
        private IAttribute _stretchvertalign;

        public SceneImageVariable()
        {
            _source = CreateObjectAttribute("Source", new ExtBase64Converter(), typeof(string), "");
            // BeginPosition is kept as a long through TimeToLongConverter and starts at 0; Pitch
            // starts at 1.0.
            _beginposition = CreateObjectAttribute("BeginPosition", new TimeToLongConverter(), typeof(long), 0L);
            _pitch = CreateValueAttribute("Pitch", 1.0);

            // The effects list is created here, so Effects is never null once the object is built,
            // and AddEffects, OutputElement and Copy can use it directly.
            _effects = new List<IBasicModelElement>();
            // ClipImage defaults to true, whereas IsLoop defaults to false.
            _clipimage = CreateObjectAttribute("ClipImage", new BoolConverter(), typeof(bool), true);
            _baseimagescale = CreateValueAttribute("BaseImageScale", 1.0);
            _baseimagetranslate = CreateObjectAttribute("BaseImageTranslate", new PointConverter(), typeof(Point), new Point(0.0, 0.0));
            _baseimagerotate = CreateValueAttribute("BaseImageRotate", 0.0);
            _sourcerotate = CreateObjectAttribute("SourceRotate", new RotateModeConverter(), typeof(RotateMode), RotateMode.Rotate0);
            // new Thickness() has all four sides at zero.
            _sourcetrimming = CreateObjectAttribute("SourceTrimming", new ThicknessConverter(), typeof(Thickness), new Thickness());
            // Stretch starts as StretchMode.Inherit, and both stretch alignments start at Center.
            _stretch = CreateObjectAttribute("Stretch", new StretchModeConverter(), typeof(StretchMode), StretchMode.Inherit);
            _isloop = CreateObjectAttribute("IsLoop", new BoolConverter(), typeof(bool), false);
            _stretchhorzalign = CreateObjectAttribute("StretchHorzAlign", new ObjectAlignHorzConverter(), typeof(ObjectAlignHorz), ObjectAlignHorz.Center);
            _stretchvertalign = CreateObjectAttribute("StretchVertAlign", new ObjectAlignVertConverter(), typeof(ObjectAlignVert), ObjectAlignVert.Center);
        }

        public void AddEffects(IXPathNavigable elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Null, "elm", this.GetType());
            }
            XPathNavigator node = elm.CreateNavigator();
            // A node with no children returns early and leaves Effects as it was.
            if (!node.MoveToFirstChild())
                return;
            do
            {
                // Each element child becomes one effect, built by ObjectCreator from the child's
                // local name; other node kinds are skipped. Effects are appended, so calling
                // AddEffects twice keeps the first batch in front of the second.
                if (node.NodeType == XPathNodeType.Element)
                {
                    PixelShaderEffectElement elm2 = ObjectCreator.CreatePixelShaderEffectElement(node.LocalName);
                    // The effect receives Handler before Parse, so it holds the handler while it
                    // reads its node.
                    elm2.Initialize(Handler);
                    elm2.Parse(node);
                    Effects.Add(elm2);
                }
            }
            while (node.MoveToNext());

        }

        protected override void OutputElement(IXPathNavigable dest, System.Xml.XmlDocument xmldoc)
        {
            base.OutputElement(dest, xmldoc);
            // The effects are written after the base element's content, grouped under the name
            // Effects.
            OutputLists(dest, xmldoc, Effects, "Effects");
        }

        public override void Copy(IBasicModelElement source)
        {
            base.Copy(source);
            // A source of another type gets only the base copy, and Effects is left untouched.
            SceneImageVariable src = source as SceneImageVariable;
            if (src == null)
            {
                return;
            }
            // CopyList takes the source list first and this instance's list second.
            CopyList(src.Effects, Effects);
        }

        /// <summary>
        /// Default url or local file with Base64 encoding.
        /// </summary>
        public string Source
        {
            get
            {
                return (string)_source.TargetObject;
            }
            set
            {
                _source.TargetObject = value;
            }
        }

        /// <summary>
        /// Begin position in [Ticks](1/10,000,000 sec).
        /// </summary>
        public long BeginPosition
        {
            get
            {
                return (long)_beginposition.TargetObject;
            }
            set
            {
                _beginposition.TargetObject = value;
            }
        }

        public double Pitch
        {
            get
            {
                return _pitch.Value;
            }
            set
            {
                _pitch.Value = value;
            }
        }

        /// <summary>
        /// Is clip?
        /// </summary>
        public bool ClipImage
        {
            get
            {
                return (bool)_clipimage.TargetObject;
            }
            set
            {
                _clipimage.TargetObject = value;
            }
        }

        /// <summary>
        /// Image scale.
        /// </summary>
        public double BaseImageScale
        {
            get
            {
                return _baseimagescale.Value;
            }
            set
            {
                _baseimagescale.Value = value;
            }
        }

        /// <summary>
        /// Image translate.
        /// </summary>
        public Point BaseImageTranslate
        {
            get
            {
                // Point is a struct, so the cast unboxes a copy. Edits to the returned point reach
                // the attribute only when assigned back through the setter.
                return (Point)_baseimagetranslate.TargetObject;
            }
            set
            {
                _baseimagetranslate.TargetObject = value;
            }
        }

        /// <summary>
        /// Image rotate.
        /// </summary>
        public double BaseImageRotate
        {
            get
            {
                return _baseimagerotate.Value;
            }
            set
            {
                _baseimagerotate.Value = value;
            }
        }

        /// <summary>
        /// Rotation mode when obtaining source.
        /// </summary>
        public RotateMode SourceRotate
        {
            get
            {
                return (RotateMode)_sourcerotate.TargetObject;
            }
            set
            {
                _sourcerotate.TargetObject = value;
            }
        }

        public Thickness SourceTrimming
        {
            get
            {
                // Thickness is unboxed as a copy here as well, so changes need the setter to take
                // effect.
                return (Thickness)_sourcetrimming.TargetObject;
            }
            set
            {
                _sourcetrimming.TargetObject = value;
            }
        }

        public StretchMode Stretch
        {
            get
            {
                return (StretchMode)_stretch.TargetObject;
            }
            set
            {
                _stretch.TargetObject = value;
            }
        }

        public bool IsLoop
        {
            get
            {
                return (bool)_isloop.TargetObject;
            }
            set
            {
                _isloop.TargetObject = value;
            }
        }

        public ObjectAlignHorz StretchHorzAlign
        {
            get
            {
                return (ObjectAlignHorz)_stretchhorzalign.TargetObject;
            }
            set
            {
                _stretchhorzalign.TargetObject = value;
            }
        }

        public ObjectAlignVert StretchVertAlign
        {
            get
            {
                return (ObjectAlignVert)_stretchvertalign.TargetObject;
            }
            set
            {
                _stretchvertalign.TargetObject = value;
            }
        }

        /// <summary>
        /// This is the backing list for Effects. Only the constructor assigns it, and the property
        /// exposes it through a getter alone.
        /// </summary>
        private List<IBasicModelElement> _effects;
        public ICollection<IBasicModelElement> Effects
        {
            get
            {
                return _effects;
            }
        }

        /// <summary>
        /// One static name serves every SceneImageVariable, and TargetViewModel reads it on each
        /// call.
        /// </summary>
        private static string _targetviewmodel = "SceneImageVariableViewModel";

        public static string ViewModelCreate
        {
            get { return SceneImageVariable._targetviewmodel; }
            set { SceneImageVariable._targetviewmodel = value; }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }

	}
}
