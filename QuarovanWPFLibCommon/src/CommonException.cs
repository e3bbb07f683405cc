/*
 * An InvalidOperationException that carries numeric codes, an error ID, extra text and a target
 * class name, formats them as a multi-line report in ToString and hands that report to a handler.
 * The handler and UIDispatcher are static, shared by every instance and set by the host; with no
 * handler, reporting does nothing. Report and ReportAsync decide whether DoReport runs on the
 * calling thread or is queued onto the UI dispatcher.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Threading;

namespace Quarovan.WPFLib.Common
{
    [Serializable]
    public class CommonException : InvalidOperationException
    {
        #region Extention Member

        static private object _thislock = new Object();
        static private bool _reportable = true;

        static public RaiseReportDelegate? RaiseReportDelegateFunc { get; set; } 
        /// <summary>
        /// When null, Report and ReportAsync call DoReport on the calling thread; when set,
        /// delivery goes through this dispatcher.
        /// </summary>
        static public Dispatcher? UIDispatcher { get; set; }

        /// <summary>
        /// The first caller under _thislock gets true and clears the flag; every later caller gets
        /// false until ReportUnLock sets it again.
        /// </summary>
        static private bool ReportLock()
        {
            lock (_thislock)
            {
                if (!_reportable) {
                    return false;
                }
                else
                {
                    _reportable = false;
                    return true;
                }
            }
        }

        static private void ReportUnLock()
        {
            lock (_thislock)
            {
                _reportable = true;
            }
        }

        #endregion

        #region Constructor

        public CommonException() {
            Code = 0;
            ExtCode = 0;
        }
        /// <summary>
        /// GetObjectData stores only the base exception's data, so after deserialization the
        /// numeric properties are zero and the string properties keep their empty defaults.
        /// </summary>
        protected CommonException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            Code = 0;
            ExtCode = 0;
        }
        public CommonException(string str)
            : base(str) {
            Code = 0;
            ExtCode = 0;
        }
        public CommonException(string str, Exception exception)
            : base(str, exception) {
            Code = 0;
            ExtCode = 0;
        }

        /// <summary>
        /// append and target are stored as given, null included; ErrorID stays 0 in every overload
        /// except the one that takes errorid.
        /// </summary>
        public CommonException(int code, int ext, string? append, string? message, string? target)
            : base(message) {
            Code = code;
            ExtCode = ext;
            InnerErrorCode = 0;
            Append = append;
            TargetClass = target;
        }
        public CommonException(int code, int ext, int errorcode, string? append, string? message, string? target, int errorid)
            : base(message) {
            Code = code;
            ExtCode = ext;
            InnerErrorCode = errorcode;
            Append = append;
            TargetClass = target;
            ErrorID = errorid;
        }

        public CommonException(int code, int ext, int errorcode, string? append, string? message, string? target)
            : base(message) {
            Code = code;
            ExtCode = ext;
            InnerErrorCode = errorcode;
            Append = append;
            TargetClass = target;
        }

        public CommonException(int code, int ext, string? append, string? message, string? target
            , Exception? exception)
            : base(message, exception) {
            Code = code;
            ExtCode = ext;
            InnerErrorCode = 0;
            Append = append;
            TargetClass = target;
        }
        public CommonException(int code, int ext, int errorcode, string? append, string? message, string? target
            , Exception? exception)
            : base(message, exception) {
            Code = code;
            ExtCode = ext;
            InnerErrorCode = errorcode;
            Append = append;
            TargetClass = target;
        }
        #endregion

        #region Serialize

        [System.Security.Permissions.SecurityPermission(
          System.Security.Permissions.SecurityAction.Demand,
          SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }
            base.GetObjectData(info, context);
        }
        #endregion

        #region Util

        protected static string TypeCheckNonNull(Type? mytype) {
            if (mytype == null) {
                return "(null)";
            } else {
                return mytype.FullName;
            }
        }

        #endregion

        #region Property / Field

        public string Append { get; private set; } = string.Empty;
        public int Code { get; private set; }
        public int ExtCode { get; private set; }
        public string TargetClass { get; private set; } = string.Empty;
        public int InnerErrorCode { get; private set; }
        public string InnerErrorCodeMessage { get; protected set; } = string.Empty;
        public int ErrorID { get; private set; }

        #endregion

        #region Method
        /// <summary>
        /// Produces one labelled line per property, with InnerErrorCode in hex followed by the
        /// bracketed message, then the stack trace and, if present, the inner exception's text.
        /// </summary>
        public override string ToString() {
            string errormsg = string.Empty;
            if (!string.IsNullOrEmpty(InnerErrorCodeMessage)) {
                // CR and LF are trimmed from both ends, e.g. InnerErrorCode 255 with message
                // "Access denied\r\n" prints as 0xFF(Access denied).
                errormsg = InnerErrorCodeMessage.Trim(new char[] { (char)0x0d, (char)0x0a });
                errormsg = "(" + errormsg + ")";
            }
            // Placeholders follow argument position, not line order: {7} is ErrorID and {8} the
            // bracketed message.
            string result = string.Format("内部コード={0:D}\r\n"
                + "外部コード={1:D}\r\n"
                + "エラーID={7:D}\r\n"
                + "エラーコード=0x{2:X}{8}\r\n"
                + "実体クラス={3}\r\n"
                + "例外内容={4}\r\n"
                + "追加情報={5}\r\n"
                + "スタックトレース\r\n{6}",
                Code,
                ExtCode,
                InnerErrorCode,
                TargetClass,
                this.Message,
                Append,
                this.StackTrace ?? string.Empty,
                ErrorID,
                errormsg
                );

            if (this.InnerException != null) {
                result = result + "\r\n格納されている例外 : " + InnerException.ToString();
            }

            return result;
        }

        public virtual void Report() {
            string result = ToString();

            if (UIDispatcher == null)
            {
                DoReport(result);
            } else
            {
                // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, so equality
                // means this is the UI thread and DoReport can run directly.
                if (Dispatcher.CurrentDispatcher == UIDispatcher) // UI スレッド上
                {
                    DoReport(result);
                } else {             // ワーカースレッド上
                    ReportFunc reportfunc = DoReport;
                    // BeginInvoke queues the call at Send priority and returns at once, so the
                    // worker thread does not wait for the handler.
                    UIDispatcher.BeginInvoke(reportfunc, DispatcherPriority.Send, new object[] { result });
                }
            }
        }
        /// <summary>
        /// Unlike Report, this queues through UIDispatcher whenever one is set, even on the UI
        /// thread, so the handler runs later from the dispatcher queue.
        /// </summary>
        public virtual void ReportAsync() {
            string result = ToString();

            if (UIDispatcher == null) {
                DoReport(result);
            } else {
                ReportFunc reportfunc = DoReport;
                UIDispatcher.BeginInvoke(reportfunc, DispatcherPriority.Send, new object[] { result });
            }
        }

        delegate void ReportFunc(string message);

        public void DoReport(string message) {
            if (RaiseReportDelegateFunc != null) {
                RaiseReportDelegateFunc(this, message);
            }
        }
        #endregion

    }
}
