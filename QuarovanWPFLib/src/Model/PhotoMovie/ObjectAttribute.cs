/*
 * Holds one named attribute as an arbitrary object instead of a string, for data kept as child
 * elements rather than XML attributes. TargetObject resolves the explicit value first, then a
 * style entry, then the default. The string and double accessors, and their default setters,
 * always throw. IsObjectData is true, so XmlHandleModel.OutputAttribute skips this attribute.
 */
using System.Collections.Generic;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    public class ObjectAttribute : IAttribute
    {
        public ObjectAttribute(string name, ICollection<OuterResource> style)
        {
            this.Name = name;
            this._style = style;
            this._default = null;
            this._defined = false;
        }

        public string Name { get; set; }
        public double Value
        {
            get
            {
                throw new PhotoMovieException(ErrorCode.WriteValueToNoValueAttribute, GetType());
            }
            set
            {
                throw new PhotoMovieException(ErrorCode.WriteValueToNoValueAttribute, GetType());
            }
        }
        public string TargetString
        {
            get
            {
                throw new PhotoMovieException(ErrorCode.ReadStringFromNoStringAttribute, GetType());
            }
            set
            {
                throw new PhotoMovieException(ErrorCode.WriteStringToNoStringAttribute, GetType());
            }
        }
        public object TargetObject
        {
            get
            {
                // Once set, even to null, the stored value is returned with no fallback.
                if (this._defined == true)
                    return this._myvalue;

                object check = this.GetStyleResource(Name);

                if (check != null)
                    return check;

                return this._default;
            }
            set
            {
                this._myvalue = value;
                this._defined = true;
            }
        }

        /// <summary>
        /// Unlike BasicAttribute, a null style collection throws here, so reading an undefined
        /// attribute requires a style collection. A style entry counts only when its List holds
        /// exactly one item, and that item is returned as the object. A name match with zero or
        /// several items is skipped and the search goes on.
        /// </summary>
        protected object GetStyleResource(string name)
        {
            if (this._style == null)
                throw new PhotoMovieException(BasicErrorCode.InputParameterIsNull, "_style", GetType());

            foreach(OuterResource out_style in this._style)
            {
                Resource rec = out_style.TargetResource;

                if (rec == null)
                    throw new PhotoMovieException(ErrorCode.StyleIsNotFound, "Style=" + out_style.Target, GetType());

                foreach (ResourceAttribute check in rec.Attributes)
                {
                    if (check.Name == name && check.List.Count == 1)
                    {
                        return check.List[0];
                    }
                }
            }

            return null;
        }

        public bool IsDefined
        {
            get
            {
                return this._defined;
            }
        }

        public bool IsObjectData
        {
            get
            {
                return true;
            }
        }

        public void Undefine()
        {
            this._defined = false;
        }


        /// <summary>
        /// String and double defaults are both rejected; only SetDefaultObject stores a default.
        /// </summary>
        public void SetDefaultString(string str)
        {
            throw new PhotoMovieException(ErrorCode.WriteStringToNoStringAttribute, "SetDefaultString()", GetType());
        }
        public void SetDefaultValue(double val)
        {
            throw new PhotoMovieException(ErrorCode.WriteValueToNoValueAttribute, "SetDefaultString()", GetType());
        }
        /// <summary>
        /// The default is kept as the object itself, with no conversion.
        /// </summary>
        public void SetDefaultObject(object val)
        {
            this._default = val;
        }


        private object _myvalue;
        private object _default;
        private bool _defined;
        private ICollection<OuterResource> _style;

        protected ICollection<OuterResource> Style
        {
            get
            {
                return this._style;
            }
        }
    }
}
