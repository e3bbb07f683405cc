/*
 * Declares ValidCheckDelegate and IAttribute, a named attribute that can hold a double, a string
 * or an object. It reports whether it is defined or refers to object data, can be undefined, and
 * takes a default for each of its three kinds.
 */
using System.Xml.XPath;
using Quarovan.WPFLibCore;
using System.Windows.Media.Animation;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    public delegate void ValidCheckDelegate(IAttribute attribute);
	#region IAttribute
	public interface IAttribute
	{
		// Read専用属性
		string Name { get; }				// このアトリビュートを呼び出すときに使われるコマンド名

		// ValueまたはObjectプロパティ
		double Value { get; set; }			// Attributeの値を参照宣言する
		string TargetString { get; set; }	// Attributeの文字列型値を取得する
		object TargetObject { get; set; }	// Attributeのオブジェクト型値を取得する

		// このアトリビュートが実データを持っているか
		bool IsDefined { get; }				//複色・文字列・値が登録されているか

		// このアトリビュートがプロパティを参照しているか
		bool IsObjectData { get; }			

		// このアトリビュートを無効化する
		void Undefine();

		// デフォルト値をセットしておく
		void SetDefaultString(string str);
		/// <summary>
		/// There is one default setter per value kind, matching Value, TargetString and
		/// TargetObject.
		/// </summary>
		void SetDefaultValue(double val);
		void SetDefaultObject(object val);
	}
	#endregion
}
