namespace Quarovan.WPFLib.Common
{
    // -----------------------------------------------------------------------------
    /// <summary>
    /// 実行エラー
    /// </summary>
    /// <param name="exception"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    public delegate bool RaiseReportDelegate(CommonException exception, string message);

    // -----------------------------------------------------------------------------
    /// <summary>
    /// プラグイン用インターフェース
    /// </summary>
    public interface IBasicPlugin
    {
        /// <summary>
        /// プラグイン情報
        /// </summary>
        string Name { get; }

        /// <summary>
        /// プラグイン情報
        /// </summary>
        string Info { get; }

        /// <summary>
        /// パラメータリスト
        /// </summary>
        /// <remarks>
        /// 元型取得用。これを継承は禁止。
        /// </remarks>
        object[] Params { get; }

        /// <summary>
        /// アセンブリ
        /// </summary>
        System.Reflection.Assembly Asm { get; set; }
    }

    // -----------------------------------------------------------------------------
    /// <summary>
    /// プラグイン用インターフェース
    /// </summary>
    public interface IQuarovanPlugin : IBasicPlugin
    {
        /// <summary>
        /// プラグインバージョン
        /// </summary>
        int Version { get; }

        /// <summary>
        /// アセンブリ情報
        /// </summary>
        AssemblyInfo AsmInfo {  get; }
    }
}
