/*
 * A serializable exception built on CommonException: every constructor hands its arguments to the
 * base, and GetObjectData checks info for null before the base serializes.
 */
using System;
using System.Runtime.Serialization;

namespace Quarovan.WPFLib.Common
{
    [Serializable()]
    public class RunnableException : CommonException {
        /// <summary>
        /// This is the deserialization constructor that a [Serializable] exception needs so it can
        /// be rebuilt from SerializationInfo.
        /// </summary>
        protected RunnableException
        (
            SerializationInfo info, 
            StreamingContext context)
            : base(info, context) { }
        // コンストラクタ
        public RunnableException() {}
        public RunnableException(string str) :
            base(str) {}
        public RunnableException(string str, Exception exception):
            base(str, exception) {}

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info is rejected here, so callers get an ArgumentNullException naming "info".
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            base.GetObjectData(info,context);
        }
        
        //typeCheckによるコンストラクタ
        public RunnableException(
                     BasicErrorCode code,
                     string append,
                     Type mytype)
            : base(0, (int)code, append, code.ToString(), TypeCheckNonNull(mytype)) { }

        //頭がevent番号の場合のコンストラクタ
        public RunnableException(int code, int ext,
            string append, string message,
            string target) : base(code, ext, append, message, target) { }
        /// <summary>
        /// This overload adds errorcode between ext and append, and passes all six values to the
        /// base unchanged.
        /// </summary>
        public RunnableException(int code, int ext,
            int errorcode,
            string append, string message,
            string target) : base(code, ext, errorcode, append, message, target) { }
     }
}
