/*
 * Validators that check one attribute's current resolved value and throw PhotoMovieException with
 * IllegalDataStored and the attribute name when the check fails. XmlHandleModel pairs each
 * validator with an attribute and runs it from its validity check.
 */
namespace Quarovan.WPFLib.Model.PhotoMovie
{
    public class Base64Validator : IValidator
    {
        public virtual void Valid(IAttribute attr)
        {
            // A TargetObject that is not a string, such as null or a converted value, fails at
            // once. An empty string passes; otherwise each character must be a letter, a digit,
            // '+' or '/', so '=' or whitespace fails.
            string target = attr.TargetObject as string;
            if (target == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.PhotoMovie.ErrorCode.IllegalDataStored, attr.Name, GetType());

            for (int i = 0; i < target.Length; ++i)
            {
                char c = target[i];
                if ('a' <= c && c <= 'z') continue;
                if ('A' <= c && c <= 'Z') continue;
                if ('0' <= c && c <= '9') continue;
                switch (c)
                {
                    case '+':
                    case '/':
                        break;
                    default:
                        throw new Common.PhotoMovie.PhotoMovieException(Common.PhotoMovie.ErrorCode.IllegalDataStored, attr.Name, GetType());
                }
            }
        }
    }

    public class ExtBase64Validator : Base64Validator
    {
        public override void Valid(IAttribute attr)
        {
            string target = attr.TargetObject as string;
            if (target == null)
                throw new Common.PhotoMovie.PhotoMovieException(Common.PhotoMovie.ErrorCode.IllegalDataStored, attr.Name, GetType());

            // Strings starting with "##" skip the character check entirely. For example, "##x y"
            // passes, while "#ab" reaches the base check and fails on '#'.
            if (target.Length >= 2 && target[0] == '#' && target[1] == '#')
                return;

            base.Valid(attr);
        }
    }

    public class LongRangeValidator : IValidator
    {
        public LongRangeValidator(long min, long max)
        {
            this.Min = min;
            this.Max = max;
        }

        public void Valid(IAttribute attr)
        {
            // The resolved object must be a boxed long; an int or the raw string fails even when
            // in range. Both bounds are inclusive.
            if (!(attr.TargetObject is long))
                throw new Common.PhotoMovie.PhotoMovieException(Common.PhotoMovie.ErrorCode.IllegalDataStored, attr.Name, GetType());

            long val = (long)attr.TargetObject;

            if (val < Min || val > Max)
                throw new Common.PhotoMovie.PhotoMovieException(Common.PhotoMovie.ErrorCode.IllegalDataStored, attr.Name, GetType());
        }

        protected long Min { get; private set; }
        protected long Max { get; private set; }
    }

    public class DoubleRangeValidator : IValidator
    {
        public DoubleRangeValidator(double min, double max)
        {
            this.Min = min;
            this.Max = max;
        }

        public void Valid(IAttribute attr)
        {
            // Both bounds apply to the double Value and are inclusive. With 0 and 1, a value of 1
            // passes and 1.01 fails.
            if (attr.Value < Min || attr.Value > Max)
                throw new Common.PhotoMovie.PhotoMovieException(Common.PhotoMovie.ErrorCode.IllegalDataStored, attr.Name, GetType());
        }

        protected double Min { get; private set; }
        protected double Max { get; private set; }
    }

}
