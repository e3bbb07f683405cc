/*
 * Defines small parameter types for effects and resources: spline points, animation and reference
 * times, encoder extension values, edge-anchored values, gradient stops, resource lookup, text
 * style and path rotation options. Most properties carry a Converter attribute naming their
 * converter type. Constructors that parse strings use the invariant culture, so results do not
 * depend on the machine's locale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Utility;

namespace Quarovan.WPFLib.Common
{
    /// <summary>
    /// Two control points for a spline; the parameterless constructor and Default both give the
    /// pair (0,0) and (1,1).
    /// </summary>
    public class SplineParameter
    {
        public SplineParameter()
        {
            PT1 = new Point( 0, 0 );
            PT2 = new Point( 1, 1 );
        }

        public SplineParameter( Point p1, Point p2 )
        {
            PT1 = new Point( p1.X, p1.Y );
            PT2 = new Point( p2.X, p2.Y );
        }

        public SplineParameter( double x1, double y1, double x2, double y2 )
        {
            PT1 = new Point( x1, y1 );
            PT2 = new Point( x2, y2 );
        }

        [Converter( typeof( PointConverter ) )]
        public Point PT1 { get; private set; }
        
        [Converter( typeof( PointConverter ) )]
        public Point PT2 { get; private set; }

        public static SplineParameter Default { get { return new SplineParameter( 0, 0, 1, 1 ); } }
    }

    /// <summary>
    /// Stores a time either as a rate or as an absolute value; IsTimeRate tells which of TimeRate
    /// and TimeValue is meaningful, and the other keeps its default of zero.
    /// </summary>
    public class AnimationTimeParameter
    {
        //コンストラクタは使用禁止
        //PropertySaverで復元するのに必要
        private AnimationTimeParameter()
        {
        }
        
        public AnimationTimeParameter( double rate )
        {
            IsTimeRate = true;
            TimeRate = rate;
        }

        public AnimationTimeParameter( long value )
        {
            IsTimeRate = false;
            TimeValue = value;
        }

        [Converter( typeof( BoolConverter ) )]
        public bool IsTimeRate { get; private set; }

        [Converter( typeof( DoubleConverter ) )]
        public double TimeRate { get; private set; }

        [Converter( typeof( TimeToLongConverter ) )]
        public long TimeValue { get; private set; }

        public static AnimationTimeParameter Default { get { return new AnimationTimeParameter( 0L ); } }
    }

    /// <summary>
    /// Holds either a fixed time in ticks or a reference string, chosen by the first character of
    /// the input.
    /// </summary>
    public class RefferenceTimeParameter
    {
        //コンストラクタは使用禁止
        //PropertySaverで復元するのに必要
        private RefferenceTimeParameter()
        {
        }

        public RefferenceTimeParameter( string reffer )
        {
            // Null or empty input means a fixed time of zero with no reference.
            if ( string.IsNullOrEmpty( reffer ) )
            {
                IsRefference = false;
                TimeValue = 0;
                return;
            }

            // Anything not starting with '/' must be a TimeSpan string: "00:00:01" parses to one
            // second, stored as 10,000,000 ticks, and text TimeSpan.Parse cannot read throws.
            if ( reffer[0] != '/' )
            {
                IsRefference = false;
                var ts = TimeSpan.Parse( reffer, System.Globalization.CultureInfo.InvariantCulture ); 

                TimeValue = ts.Ticks;
            }
            else
            {
                // A leading '/' marks a reference; the whole string, slash included, is kept and
                // TimeValue stays 0.
                IsRefference = true;
                Refference = reffer;
            }
        }

        /// <summary>
        /// Same parsing as the constructor without the reference case: "00:01:30" gives 90 seconds,
        /// or 900,000,000 ticks, and null or empty gives 0.
        /// </summary>
        public static long ConvertTime( string time )
        {
            if ( string.IsNullOrEmpty( time ) )
                return 0;

            return TimeSpan.Parse( time, System.Globalization.CultureInfo.InvariantCulture ).Ticks;
        }

        [Converter( typeof( BoolConverter ) )]
        public bool IsRefference { get; private set; }

        [Converter( typeof( TimeToLongConverter ) )]
        public long TimeValue { get; private set; }

        public string Refference { get; private set; }

        /// <summary>
        /// "00:00:00" parses to zero ticks, so the default is a fixed time of zero.
        /// </summary>
        public static RefferenceTimeParameter Default { get { return new RefferenceTimeParameter( "00:00:00" ); } }
    }

    /// <summary>
    /// A typed encoder extension value; Type says which of ValueInt, ValueFloat or ValueString
    /// carries the data.
    /// </summary>
    public class EncodeExtendParamValue
    {
        //コンストラクタは使用禁止
        //PropertySaverで復元するのに必要
        private EncodeExtendParamValue()
        {
        }
        public EncodeExtendParamValue( long val )
        {
            Type = SinkExtendParamType.Int;
            ValueInt = val;
        }

        public EncodeExtendParamValue( double val )
        {
            Type = SinkExtendParamType.Float;
            ValueFloat = val;
        }

        public EncodeExtendParamValue( SinkExtendParamType type, string val )
        {
            Type = type;
            ValueString = val;
        }

        [Converter( typeof( SinkExtendConverter ) )]
        public SinkExtendParamType Type { get; set; }

        public string ValueString { get; set; }

        [Converter( typeof( LongConverter ) )]
        public long ValueInt { get; set; }

        [Converter( typeof( DoubleConverter ) )]
        public double ValueFloat { get; set; }
    }

    /// <summary>
    /// A number tied to an edge; the parameterless constructor and Default both give 0 at the left
    /// edge.
    /// </summary>
    public class ValueEdgeParamater
    {
        public ValueEdgeParamater()
        {
            Value = 0;
            Edge = EdgeParam.Left;
        }

        public ValueEdgeParamater( double value, EdgeParam param )
        {
            Value = value;
            Edge = param;
        }

        [Converter( typeof( DoubleConverter ) )]
        public double Value { get; set; }

        [Converter( typeof( EdgeParamConverter ) )]
        public EdgeParam Edge { get; set; }

        public static ValueEdgeParamater Default { get { return new ValueEdgeParamater(); } }
    }

    /// <summary>
    /// One gradient stop; Offset starts at 0 and Color keeps its type's default until assigned.
    /// </summary>
    public class GradientStop
    {
        public GradientStop()
        {
            Offset = 0;
        }

        [Converter( typeof( DoubleConverter ) )]
        public double Offset { get; set; }

        [Converter( typeof( ColorParameterConverter ) )]
        public DesignColor Color { get; set; }
    }

    /// <summary>
    /// Describes one resource; the caption, explanation and parameter strings are kept raw and also
    /// passed to StringDictionary.Create once, here, so the list properties are built at
    /// construction.
    /// </summary>
    public class ResourceTarget
    {
        public ResourceTarget( string name, string caption, string category, string explanation, string param, string tag )
        {
            this.Name = name;
            this.Caption = caption;
            this.Category = category;
            this.Explanation = explanation;
            this.Params = param;
            this.Tags = tag;

            CaptionList = StringDictionary.Create( this.Caption );
            ExplanationList = StringDictionary.Create( this.Explanation );
            ParamList = StringDictionary.Create( this.Params );
        }

        public string Name { get; private set; }
        public string Caption { get; private set; }
        public string Category { get; private set; }
        public string Explanation { get; private set; }
        public string Params { get; private set; }
        public string Tags { get; private set; }

        public StringDictionary CaptionList { get; private set; }
        public StringDictionary ExplanationList { get; private set; }
        public StringDictionary ParamList { get; private set; }
    }

    /// <summary>
    /// リソースのパッケージ
    /// </summary>
    public class ResourcePackage
    {
        /// <summary>
        /// The hashtable is expected to map tag names to List&lt;ResourceTarget&gt;; GetTagItems
        /// relies on that shape.
        /// </summary>
        public ResourcePackage( ResourceTarget[] collection, Hashtable hashtable )
        {
            this.Resources = collection;
            MyHash = hashtable;
        }

        public ResourceTarget[] GetTagItems( string name )
        {
            // A missing key gives null from the Hashtable indexer, and a value of another type
            // fails the as cast; both cases return an empty array.
            var list = MyHash[name] as List<ResourceTarget>;

            if ( list == null )
                return new ResourceTarget[] { };

            return list.ToArray();
        }

        public string[] GetTagKeys()
        {
            string[] array = new string[MyHash.Count];
            int i = 0;

            // Keys come out in Hashtable enumeration order, which is unspecified; a key that is
            // not a string becomes null in the array.
            foreach ( DictionaryEntry de in MyHash )
                array[i++] = de.Key as string;

            return array;
        }

        public ResourceTarget GetResource( string name )
        {
            // Linear scan; the first resource with a matching name wins, and null means no match.
            foreach ( var a in Resources )
            {
                if ( a.Name == name )
                    return a;
            }

            return null;
        }

        public ResourceTarget[] Resources { get; private set; }

        private Hashtable MyHash { get; set; }
    }

    public class TextStylePartsParam
    {
        public TextStylePartsParam( string param )
        {
            // These defaults hold unless the string splits on ';' into exactly three parts; "a;b"
            // or four parts leave all three values unchanged.
            PickUpType = TextPickupType.Forward;
            DelayType = TextDelayType.Overwrap;
            DelayParam = 1;

            if ( !string.IsNullOrEmpty( param ) )
            {
                var ret = param.Split( new char[] { ';' } );
                if ( ret.Length == 3 )
                {
                    System.Windows.Data.IValueConverter typeconvert = new TextPickupTypeConverter();
                    System.Windows.Data.IValueConverter delayconvert = new TextDelayTypeConverter();

                    PickUpType = (TextPickupType)typeconvert.Convert( ret[0], typeof( string ), null, System.Globalization.CultureInfo.InvariantCulture );
                    DelayType = (TextDelayType)delayconvert.Convert( ret[1], typeof( string ), null, System.Globalization.CultureInfo.InvariantCulture );

                    // The third part is read as an invariant-culture double, so "0.5" gives 0.5 on
                    // any locale; text that is not a number throws.
                    DelayParam = double.Parse( ret[2], System.Globalization.CultureInfo.InvariantCulture );
                }
            }
        }
        public TextPickupType PickUpType { get; private set; }
        public TextDelayType DelayType { get; private set; }
        public double DelayParam { get; private set; }
    }

    /// <summary>
    /// Picks a rotation out of an option string split on '?' and ','.
    /// </summary>
    public class PathOptions
    {
        private RotateMode _rotate;

        public void Attach( string options )
        {
            // Every word is tried in turn, so when several rotation words appear the last one
            // wins: "img.jpg?R90,R180" gives Rotate180.
            foreach ( String word in options.Split( new char[] { '?', ',' } ) )
                SetRotate( word );
        }

        private void SetRotate( string value )
        {
            // Empty words from adjacent separators are skipped, and unrecognized words leave the
            // current value alone.
            if ( String.IsNullOrEmpty( value ) )
                return;
            // Each rotation accepts a short name or the matching EXIF orientation value: 1 is
            // upright, 6 is 90, 3 is 180 and 8 is 270.
            if ( value == "R0" || value == "ExifOrientation1" )
                _rotate = RotateMode.Rotate0;
            else if ( value == "R90" || value == "ExifOrientation6" )
                _rotate = RotateMode.Rotate90;
            else if ( value == "R180" || value == "ExifOrientation3" )
                _rotate = RotateMode.Rotate180;
            else if ( value == "R270" || value == "ExifOrientation8" )
                _rotate = RotateMode.Rotate270;
        }

        public RotateMode Rotate
        {
            get { return _rotate; }
        }
    }
}
