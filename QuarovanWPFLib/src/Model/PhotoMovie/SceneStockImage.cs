/*
 * Describes a stock image of a scene with fewer settings than SceneImageVariable: source, start
 * position, pitch, source rotation and trimming, a loop flag, and a list of pixel-shader effects.
 * Each property forwards to a named attribute created in the constructor. The effects list is
 * created there too and has no setter. AddEffects, OutputElement and Copy fill, write and copy
 * that list in the same way as in SceneImageVariable.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.Xaml;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using ThicknessConverter = Quarovan.WPFLib.Common.ThicknessConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    public class SceneStockImage : BaseElement
    {
        private IAttribute _source;
        private IAttribute _beginposition;
        private IAttribute _pitch;
        private IAttribute _sourcerotate;
        private IAttribute _sourcetrimming;
        private IAttribute _isloop;

        public SceneStockImage()
        {
            _source = CreateObjectAttribute("Source", new ExtBase64Converter(), typeof(string), "");
            // BeginPosition is a long through TimeToLongConverter and starts at 0; Pitch starts at
            // 1.0.
            _beginposition = CreateObjectAttribute("BeginPosition", new TimeToLongConverter(), typeof(long), 0L);
            _pitch = CreateValueAttribute("Pitch", 1.0);

            // Creating the list here keeps Effects non-null for AddEffects, OutputElement and
            // Copy.
            _effects = new List<IBasicModelElement>();
            // Rotation defaults to Rotate0, trimming to a Thickness with all sides at zero, and
            // IsLoop to false.
            _sourcerotate = CreateObjectAttribute("SourceRotate", new RotateModeConverter(), typeof(RotateMode), RotateMode.Rotate0);
            _sourcetrimming = CreateObjectAttribute("SourceTrimming", new ThicknessConverter(), typeof(Thickness), new Thickness());
            _isloop = CreateObjectAttribute("IsLoop", new BoolConverter(), typeof(bool), false);
        }

        public void AddEffects(IXPathNavigable elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Null, "elm", this.GetType());
            }
            XPathNavigator node = elm.CreateNavigator();
            // A node with no children adds nothing. Otherwise the loop visits the first child and
            // every following sibling.
            if (!node.MoveToFirstChild())
                return;
            do
            {
                // Only element children become effects. Each one is built by ObjectCreator from
                // its local name and given Handler before it parses its node, and it is appended
                // after any existing effects.
                if (node.NodeType == XPathNodeType.Element)
                {
                    PixelShaderEffectElement elm2 = ObjectCreator.CreatePixelShaderEffectElement(node.LocalName);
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
            // The effects are written after the base content, under the name Effects.
            OutputLists(dest, xmldoc, Effects, "Effects");
        }

        public override void Copy(IBasicModelElement source)
        {
            base.Copy(source);
            // When source is of another type, Copy stops after the base copy and Effects stays
            // unchanged.
            SceneStockImage src = source as SceneStockImage;
            if (src == null)
            {
                return;
            }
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
                // Unboxing a Thickness yields a copy, so changes to it reach the attribute only
                // through the setter.
                return (Thickness)_sourcetrimming.TargetObject;
            }
            set
            {
                _sourcetrimming.TargetObject = value;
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

        private List<IBasicModelElement> _effects;
        public ICollection<IBasicModelElement> Effects
        {
            get
            {
                return _effects;
            }
        }

        /// <summary>
        /// One static name serves all SceneStockImage instances, and TargetViewModel reads it on
        /// every call.
        /// </summary>
        private static string _targetviewmodel = "SceneStockImageViewModel";

        public static string ViewModelCreate
        {
            get { return SceneStockImage._targetviewmodel; }
            set { SceneStockImage._targetviewmodel = value; }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }

	}
}
