/*
 * Holds the text-formatting settings of a part action as five named attributes registered in the
 * constructor, and each property reads and writes one of those attributes rather than a field of
 * its own. The enum settings are object attributes, each with a converter, a target type and a
 * default. DelayParam is a plain double value attribute. The constructor creates every attribute,
 * so the properties can be used as soon as the object exists.
 */
using System.Xml.Serialization;

using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class FormatterAction : PartAction
	{
        private IAttribute _pickuptype;
        private IAttribute _linepickuptype;
        private IAttribute _delaytype;
        private IAttribute _delayparam;
        private IAttribute _animationtype;

        public FormatterAction() 
        {
            // PickupType and LinePickupType are registered the same way: each has its own
            // converter instance, the type TextPickupType and the default Forward. Only the
            // attribute name tells them apart.
            _pickuptype = CreateObjectAttribute("PickupType", new TextPickupTypeConverter(), typeof(TextPickupType), TextPickupType.Forward);
            _linepickuptype = CreateObjectAttribute("LinePickupType", new TextPickupTypeConverter(), typeof(TextPickupType), TextPickupType.Forward);
            _delaytype = CreateObjectAttribute("DelayType", new TextDelayTypeConverter(), typeof(TextDelayType), TextDelayType.Overwrap);
            // DelayParam starts at 1.0 and is read back through Value with no cast, unlike the
            // object attributes around it.
            _delayparam = CreateValueAttribute("DelayParam", 1.0);
            _animationtype = CreateObjectAttribute("AnimationType", new TextAnimationTypeConverter(), typeof(TextAnimationType), TextAnimationType.None);
        }

        public TextPickupType PickupType
        {
            get
            {
                // The cast unboxes TargetObject, so a stored object that is not a TextPickupType
                // would throw InvalidCastException.
                return (TextPickupType)_pickuptype.TargetObject;
            }
            set
            {
                _pickuptype.TargetObject = value;
            }
        }

        public TextPickupType LinePickupType
        {
            get
            {
                return (TextPickupType)_linepickuptype.TargetObject;
            }
            set
            {
                _linepickuptype.TargetObject = value;
            }
        }

        public TextDelayType DelayType
        {
            get
            {
                return (TextDelayType)_delaytype.TargetObject;
            }
            set
            {
                _delaytype.TargetObject = value;
            }
        }

        public double DelayParam
        {
            get
            {
                return _delayparam.Value;
            }
            set
            {
                _delayparam.Value = value;
            } 
        }

        public TextAnimationType AnimationType
        {
            get
            {
                return (TextAnimationType)_animationtype.TargetObject;
            }
            set
            {
                _animationtype.TargetObject = value;
            } 
        }

	}
}
