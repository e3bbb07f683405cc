/*
 * Describes an audio clip of the photo movie as a set of named attributes: begin time, duration,
 * begin position, source, base volume and loop. The constructor registers each attribute through
 * the inherited Create*Attribute helpers, giving each a default. Every property reads or writes
 * the stored attribute, so a value that was not set explicitly comes from the attached style or
 * from that default. TargetViewModel names the view model for audio elements through a static
 * field shared by all instances.
 */
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    public class Audio : BaseElement
    {
        public Audio()
        {
            // The three time attributes are read through TimeToLongConverter, and the getters
            // below cast the converted result to long. The default is therefore passed as a boxed
            // long, matching those casts.
            _begintime = CreateObjectAttribute("BeginTime", new TimeToLongConverter(), typeof(long), (long)0);
            _duration = CreateObjectAttribute("Duration", new TimeToLongConverter(), typeof(long), (long)0);
            _beginposition = CreateObjectAttribute("BeginPosition", new TimeToLongConverter(), typeof(long), (long)0);
            _source = CreateStringAttribute("Source", "");
            _basevolume = CreateValueAttribute("BaseVolume", 1);
            _loop = CreateObjectAttribute("Loop", new BoolConverter(), typeof(bool), false);
        }

        /// <summary>
        /// Setting this changes the name that TargetViewModel returns on every Audio instance,
        /// because both use the same static field.
        /// </summary>
        public static string ViewModelCreate
        {
            get
            {
                return _targetviewmodel;
            }
            set
            {
                _targetviewmodel = value;
            }
        }

        public override string TargetViewModel
        {
            get 
            {
                return _targetviewmodel;
            }
        }

        public long BeginTime
        {
            get
            {
                return (long)_begintime.TargetObject;
            }
            set
            {
                _begintime.TargetObject = value;
            }
        }

        public long Duration
        {
            get
            {
                return (long)_duration.TargetObject;
            }
            set
            {
                _duration.TargetObject = value;
            }
        }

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

        public string Source
        {
            get
            {
                return _source.TargetString;
            }
            set
            {
                _source.TargetString = value;
            }
        }

        public double BaseVolume
        {
            get
            {
                return _basevolume.Value;
            }
            set
            {
                _basevolume.Value = value;
            }
        }

        public bool Loop
        {
            get
            {
                return (bool)_loop.TargetObject;
            }
            set
            {
                _loop.TargetObject = value;
            }
        }

        private IAttribute _begintime;
        private IAttribute _duration;
        private IAttribute _beginposition;
        private IAttribute _source;
        private IAttribute _basevolume;
        private IAttribute _loop;

        private static string _targetviewmodel = "AudioViewModel";
    }

}
