/*
 * Two serializable exception types based on CommonException. Each one offers a protected
 * constructor for deserialization and a constructor that takes an error code. The code constructor
 * passes 0, the numeric code, the appended text, the enum name of the code and the type checked by
 * TypeCheckNonNull.
 */
using System;
using System.Runtime.Serialization;

namespace Quarovan.WPFLib.Common
{
    [Serializable()]
    public class BasicException : CommonException
    {
        protected BasicException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        //typeCheckによるコンストラクタ
        public BasicException(
                     BasicErrorCode code,
                     string append,
                     Type mytype)
            : base(0, (int)code, append, code.ToString(), TypeCheckNonNull(mytype)) { }
    }

    [Serializable()]
    public class ResourceException : CommonException
    {
        protected ResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Wraps an inner exception together with a message.
        /// </summary>
        public ResourceException(string str, Exception exception) :
            base(str, exception) { }

        //typeCheckによるコンストラクタ
        public ResourceException(
                     BasicErrorCode code,
                     string append,
                     Type mytype)
            : base(0, (int)code, append, code.ToString(), TypeCheckNonNull(mytype)) { }
    }
}
