using System;
    
namespace Quarovan.WPFLib.Common.PhotoMovie
{
	/// <summary>
	/// Instances of this type represent exceptions that are thrown by methods residing in Quarovan.WPFLib.Common;
	/// This particular class handles exceptions associated with the PhotoMovie package.
	/// </summary>
	[Serializable()]
	public class PhotoMovieException : CommonException
	{
		#region "Constructors:"

		/// <summary>
		/// Deserialization constructor that the runtime calls to rebuild a [Serializable]
		/// exception. It must stay even though no code here calls it.
		/// </summary>
		protected PhotoMovieException(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context) : base(info,context)
		{
		}

		public PhotoMovieException() : base(){}

		public PhotoMovieException(string str) : base(str){}

		public PhotoMovieException(string str,Exception exception) : base(str,exception){}

		/// <summary>
		/// Defines a PhotoMovieException with all the fields required for serialize and 
		/// deserialize. 
		/// </summary>
		/// <param name="info"> Holds all the serializing or deserializing information </param>
		/// <param name="context"> Provides information about source or destination for the 
		/// serializing or deserializing operation. 		
		/// </param>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context)
		{                     			
			// Reject a null info before the base class writes its fields into it.
			if(info == null)
			{
				throw new ArgumentNullException("info");
			}
			// Let the base class store its own state. This class adds no fields of its own, so it
			// writes nothing extra.
			base.GetObjectData(info,context);
		}
		#endregion

		#region "Other Constructors:"

		/// <summary>
		/// Constructs a PhotoMovieException object.  This is intended to be used to communicate failure
		/// information throughout the PhotoMovie module.
		/// </summary>
		/// <param name="code">        An <code>ErrorCode</code> the identifies the reason for the failure.
		/// </param>
		/// <param name="mytype">      The System.Type of the object throwing this exception</param>
		/// <seealso cref="ErrorCode">
		/// </seealso>
		/// 
		public PhotoMovieException(ErrorCode code,System.Type mytype):base((int) code,0,"",code.ToString(),TypeCheckNonNull(mytype))
		{
		}

		/// <summary>
		/// custom error codes
		/// </summary>
		/// <param name="code"></param>
		/// <param name="mytype"></param>
		public PhotoMovieException(int code,System.Type mytype):base(1 ,code, "", BasicErrorCode.OkNeverUsed.ToString(),TypeCheckNonNull(mytype))
		{
		}

		/// <summary>
		/// Constructs a PhotoMovieException object.  This is intended to be used to communicate failure
		/// information throughout the PhotoMovie module.
		/// </summary>
		/// <param name="code">        An <code>ErrorCode</code> the identifies the reason for the failure.
		/// </param>
		/// <param name="append">      Specifies some pertinent failure related information to be appended to
		/// to the base error string</param>
		/// <param name="mytype">      The System.Type of the object throwing this exception</param>		
		/// <seealso cref="ErrorCode">
		/// </seealso>		
		public PhotoMovieException(ErrorCode code,System.String append,System.Type mytype):base((int) code,0,append,code.ToString(),TypeCheckNonNull(mytype))
		{
		}

		/// <summary>
		/// custom error codes
		/// </summary>
		/// <param name="code"></param>
		/// <param name="append"></param>
		/// <param name="mytype"></param>
		public PhotoMovieException(int code, System.String append,System.Type mytype):base(1 ,code,append, BasicErrorCode.OkNeverUsed.ToString(),TypeCheckNonNull(mytype))
		{
		}

		/// <summary>
		/// Code and sub-code are both 0. The name is taken from default(BasicErrorCode), which is
		/// the enum member whose value is 0.
		/// </summary>
		public PhotoMovieException(System.Type mytype):base(0,0,"",default(BasicErrorCode).ToString(),TypeCheckNonNull(mytype))
		{
		}

		/// <summary>
		/// A BasicErrorCode travels in the first code slot with sub-code 0, as the ErrorCode
		/// overloads do. The custom int overloads instead fix the first slot at 1 and pass their
		/// number as the sub-code.
		/// </summary>
		public PhotoMovieException(BasicErrorCode code,System.String append,System.Type mytype):base((int) code,0,append,code.ToString(),TypeCheckNonNull(mytype))
		{
		}

		/// <summary>
		/// Constructs a PhotoMovieException object.  This is intended to be used to communicate failure
		/// information throughout the PhotoMovie module.
		/// </summary>
		/// <param name="code">        An <code>ErrorCode</code> the identifies the reason for the failure.
		/// </param>
		/// <param name="mytype">      The System.Type of the object throwing this exception</param>
		/// <param name="exception">   Undocumented exception</param>
		/// <seealso cref="ErrorCode">
		/// </seealso>
		public PhotoMovieException(ErrorCode code,System.Type mytype,Exception exception):base((int) code,0,"",code.ToString(),TypeCheckNonNull(mytype),exception)
		{
		}

		/// <summary>
		/// Constructs a PhotoMovieException object.  This is intended to be used to communicate failure
		/// information throughout the PhotoMovie module.
		/// </summary>
		/// <param name="code">        An <code>ErrorCode</code> the identifies the reason for the failure.
		/// </param>
		/// <param name="append">      Specifies some pertinent failure related information to be appended to
		/// to the base error string</param>
		/// <param name="mytype">      The System.Type of the object throwing this exception</param>
		/// <param name="exception">   Undocumented exception</param>
		/// <seealso cref="ErrorCode">
		/// </seealso>
		public PhotoMovieException(ErrorCode code,System.String append,System.Type mytype,Exception exception):base((int) code,0,append,code.ToString(),TypeCheckNonNull(mytype),exception)
		{
		}
		/// <summary>
		/// custom error codes
		/// </summary>
		/// <param name="code"></param>
		/// <param name="append"></param>
		/// <param name="mytype"></param>
		/// <param name="exception"></param>
		public PhotoMovieException(int code,System.String append,System.Type mytype,Exception exception):base(1 ,code, append, BasicErrorCode.OkNeverUsed.ToString(),TypeCheckNonNull(mytype),exception)
		{
		}

		/// <summary>
		/// Constructs a PhotoMovieException object.  This is intended to be used to communicate failure
		/// information throughout the PhotoMovie module.
		/// </summary>
		/// <param name="code">        A <code>BasicErrorCode</code> the identifies the reason for the failure.
		/// </param>
		/// <param name="append">      Specifies some pertinent failure related information to be appended to
		/// to the base error string</param>
		/// <param name="mytype">      The System.Type of the object throwing this exception</param>
		/// <param name="exception">   Undocumented exception</param>
		/// <seealso cref="BasicErrorCode">
		/// </seealso>
		public PhotoMovieException(BasicErrorCode code,System.String append,System.Type mytype,Exception exception):base((int) code,0,append,code.ToString(),TypeCheckNonNull(mytype),exception)
		{
		}
		#endregion
	}
}
