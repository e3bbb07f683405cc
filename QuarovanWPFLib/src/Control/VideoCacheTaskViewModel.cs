/*
 * A bindable view model that describes one video playback task and sends WPF change notifications
 * through Prism's NotificationObject. The media comes from at most one of three exclusive inputs:
 * Source, Binary or BinaryKey. Setting any one of them clears the other two, notifies all three
 * and flips UpdateTrigger. The timing, pitch, seek, loop, reset and play-status properties only
 * store and notify their own value and never touch each other.
 */
namespace Quarovan.WPFLib.Control
{
    using Microsoft.Practices.Prism.ViewModel;


    public class VideoCacheTaskViewModel : NotificationObject
    {
        public VideoCacheTaskViewModel()
        {
        }

        string _source;
        public string Source
        {
            get { return _source; }
            set
            {
                // Strings compare by value here, so assigning an equal string changes nothing: no
                // notification is raised and UpdateTrigger does not flip.
                if (_source != value)
                {
                    _source = value;
                    // The other two inputs are cleared before any notification goes out, so a
                    // handler that reads all three sees only the new input set.
                    _binary = null;
                    _binarykey = null;

                    RaisePropertyChanged("Source");
                    RaisePropertyChanged("Binary");
                    RaisePropertyChanged("BinaryKey");

                    UpdateTrigger = true;
                }
            }
        }

        byte[] _binary;
        public byte[] Binary
        {
            get { return _binary; }
            set
            {
                // This compares array references. A different array with identical bytes still
                // counts as a change. Editing the current array in place raises nothing.
                if (_binary != value)
                {
                    _binary = value;
                    _source = null;
                    _binarykey = null;

                    RaisePropertyChanged("Source");
                    RaisePropertyChanged("Binary");
                    RaisePropertyChanged("BinaryKey");

                    UpdateTrigger = true;
                }
            }
        }

        string _binarykey;
        public string BinaryKey
        {
            get { return _binarykey; }
            set
            {
                if (_binarykey != value)
                {
                    // The two other inputs are cleared before the key is stored, the same order as
                    // in the other two setters, so listeners never see two inputs set at once.
                    _source = null;
                    _binary = null;
                    _binarykey = value;

                    RaisePropertyChanged("Source");
                    RaisePropertyChanged("Binary");
                    RaisePropertyChanged("BinaryKey");

                    UpdateTrigger = true;
                }
            }
        }

        /// <summary>
        /// Only the flipping of this value matters, not whether it is true or false. It starts as
        /// true.
        /// </summary>
        bool _updatetrigger = true;
        public bool UpdateTrigger
        {
            get { return _updatetrigger; }
            set
            {
                // The assigned value is ignored and every assignment inverts the flag. For
                // example, assigning true while it is true makes it false. Each input change
                // therefore always produces a real property change.
                _updatetrigger = !_updatetrigger;
                RaisePropertyChanged("UpdateTrigger");
            }
        }

        long _begintime;
        public long BeginTime
        {
            get { return _begintime; }
            set
            {
                if (_begintime != value)
                {
                    _begintime = value;

                    RaisePropertyChanged("BeginTime");
                }
            }
        }

        long _beginposition;
        public long BeginPosition
        {
            get { return _beginposition; }
            set
            {
                if (_beginposition != value)
                {
                    _beginposition = value;

                    RaisePropertyChanged("BeginPosition");
                }
            }
        }

        long _duration;
        public long Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;

                    RaisePropertyChanged("Duration");
                }
            }
        }

        double _pitch;
        public double Pitch
        {
            get { return _pitch; }
            set
            {
                // Pitch, IsSeeking, IsLoop and ResetPosition raise a notification on every
                // assignment, even an unchanged one. BeginTime, BeginPosition, Duration,
                // IsFramePriority and ImagePlayStatus stay silent when the value is equal.
                _pitch = value;

                RaisePropertyChanged("Pitch");
            }
        }

        bool _isseeking;
        public bool IsSeeking
        {
            get { return _isseeking; }
            set
            {
                _isseeking = value;

                RaisePropertyChanged("IsSeeking");
            }
        }

        bool _isloop;
        public bool IsLoop
        {
            get { return _isloop; }
            set
            {
                _isloop = value;

                RaisePropertyChanged("IsLoop");
            }
        }

        long _resetposition;
        public long ResetPosition
        {
            get { return _resetposition; }
            set
            {
                // Because there is no equality check, assigning the same position twice notifies
                // listeners both times.
                _resetposition = value;

                RaisePropertyChanged("ResetPosition");
            }
        }

        bool _isframepriority;
        public bool IsFramePriority
        {
            get { return _isframepriority; }
            set
            {
                if (_isframepriority != value)
                {
                    _isframepriority = value;

                    RaisePropertyChanged("IsFramePriority");
                }
            }
        }

        Quarovan.WPFLib.ViewModels.PhotoMovie.PlayStatus _imageplaystatus;
        public Quarovan.WPFLib.ViewModels.PhotoMovie.PlayStatus ImagePlayStatus
        {
            get { return _imageplaystatus; }
            set
            {
                if (_imageplaystatus != value)
                {
                    _imageplaystatus = value;

                    RaisePropertyChanged("ImagePlayStatus");
                }
            }
        }

    }
}
