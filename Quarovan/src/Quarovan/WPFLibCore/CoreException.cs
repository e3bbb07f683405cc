/*
 * Defines the exceptions raised over CommonException: a general one, a resource one, a timeout one
 * and an output-file-exists one. Each constructor passes 0 first, then the error enum as an int
 * and its other arguments to the base. It then stores the system text for the numeric error code
 * in InnerErrorCodeMessage. The static helpers on CoreException and CoreResourceException turn
 * native character pointers into strings, use the enum's name as the message and always throw. The
 * NoReg forms pass 0 as the error code.
 */
using System;
using System.Security.Permissions;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region CoreException
    [Serializable]
    public partial class CoreException : CommonException
    {
        /// <summary>
        /// errorcode is the numeric HRESULT or Win32 code whose text fills InnerErrorCodeMessage; a
        /// 0 leaves that text empty.
        /// </summary>
        public CoreException(CoreErrorCode code
                                , Int32 errorcode
                                , string append
                                , string message
                                , string targetclass
                                , int errorid)

            : base(0, (Int32)code, errorcode, append, message, targetclass, errorid)
        {
            InnerErrorCodeMessage = FormatMessage(errorcode);
        }
        /// <summary>
        /// Forwards a pParam argument to the six-argument ThrowExceptionReal, with hr 0.
        /// </summary>
        public static unsafe void ThrowExceptionNoReg(CoreErrorCode code, char* append, char* targetclass, char* pParam, int errorid)
        {
            CoreException.ThrowExceptionReal(code, append, targetclass, pParam, 0, errorid);
            return;
        }
        /// <summary>
        /// Throws with hr 0, so the resulting exception's InnerErrorCodeMessage is empty.
        /// </summary>
        public static unsafe void ThrowExceptionNoReg(CoreErrorCode code, char* append, char* targetclass, int errorid)
        {
            CoreException.ThrowExceptionReal(code, append, targetclass, 0, errorid);
            return;
        }
        /// <summary>
        /// Never returns normally, so callers can treat a call as the end of their path.
        /// </summary>
        public static unsafe void ThrowExceptionReal(CoreErrorCode code, char* append, char* targetclass, int hr, int errorid)
        {
            string append2 = new string(append);
            // Enum.ToString gives the member name, or the number as text when code matches no
            // named member.
            string message = code.ToString();
            throw new CoreException(code, hr, append2, message, new string(targetclass), errorid);
        }
        /// <summary>
        /// pParam is added to the append text after a line break.
        /// </summary>
        public static unsafe void ThrowExceptionReal(CoreErrorCode code, char* append, char* targetclass, char* pParam, int hr, int errorid)
        {
            // Joins the two texts with CR LF. With append "Open failed" and pParam "a.txt",
            // append2 is "Open failed", a line break, then "a.txt".
            string append2 = new string(append) + "\r\n" + new string(pParam);
            string message = code.ToString();
            throw new CoreException(code, hr, append2, message, new string(targetclass), errorid);
        }
        /// <summary>
        /// The system text for an HRESULT or Win32 error code; 0 gives an empty string.
        /// </summary>
        public static string FormatMessage(int hr)
        {
            // 0 means success, so no system text is looked up.
            if (hr == 0)
            {
                return string.Empty;
            }
            // Win32Exception(int) fetches the operating system's message text for the code, which
            // gives readable text without a separate lookup.
            return new System.ComponentModel.Win32Exception(hr).Message;
        }
    }
    #endregion

    #region CoreResourceException
    public partial class CoreResourceException : CommonException
    {
        /// <summary>
        /// Same shape as CoreException but not marked Serializable, and it reuses
        /// CoreException.FormatMessage for the inner message.
        /// </summary>
        public CoreResourceException(CoreErrorCode code
                                        , Int32 errorcode
                                        , string append
                                        , string message
                                        , string targetclass
                                        ,int errorid)

            : base(0, (Int32)code, errorcode, append, message, targetclass, errorid)
        {
            InnerErrorCodeMessage = CoreException.FormatMessage(errorcode);
        }
        /// <summary>
        /// These helpers mirror CoreException's but throw CoreResourceException, so callers can
        /// catch resource failures separately.
        /// </summary>
        public static unsafe void ThrowExceptionNoReg(CoreErrorCode code, char* append, char* targetclass, char* pParam, int errorid)
        {
            CoreResourceException.ThrowExceptionReal(code, append, targetclass, pParam, 0, errorid);
            return;
        }
        public static unsafe void ThrowExceptionNoReg(CoreErrorCode code, char* append, char* targetclass, int errorid)
        {
            CoreResourceException.ThrowExceptionReal(code, append, targetclass, 0, errorid);
            return;
        }
        public static unsafe void ThrowExceptionReal(CoreErrorCode code, char* append, char* targetclass, int hr, int errorid)
        {
            string append2 = new string(append);
            string message = code.ToString();
            throw new CoreResourceException(code, hr, append2, message, new string(targetclass), errorid);
        }
        public static unsafe void ThrowExceptionReal(CoreErrorCode code, char* append, char* targetclass, char* pParam, int hr, int errorid)
        {
            string append2 = new string(append) + "\r\n" + new string(pParam);
            string message = code.ToString();
            throw new CoreResourceException(code, hr, append2, message, new string(targetclass), errorid);
        }
    }
    #endregion

    #region CoreTimeOutException
    /// <summary>
    /// Has no throw helpers, so code that needs it must construct and throw it directly.
    /// </summary>
    public class CoreTimeOutException : CommonException
    {
        public CoreTimeOutException(CoreErrorCode code
                                    , Int32 errorcode
                                    , string append
                                    , string message
                                    , string targetclass
                                    , int errorid)
                                    
            : base(0, (Int32)code, errorcode, append, message, targetclass, errorid)
        {
            InnerErrorCodeMessage = CoreException.FormatMessage(errorcode);
        }
    }
    #endregion

    #region CoreOutputFileExistException
    public class CoreOutputFileExistException : CommonException
    {
        public CoreOutputFileExistException(CoreErrorCode code
                                            , Int32 errorcode
                                            , string append
                                            , string message
                                            , string targetclass
                                            , int errorid)
                                            
            : base(0, (Int32)code, errorcode, append, message, targetclass, errorid)
        {
            InnerErrorCodeMessage = CoreException.FormatMessage(errorcode);
        }
    }
    #endregion
}
