namespace TiltShiftStudio.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TiltShiftStudio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Product Version: {0}
        ///
        ///File Version: {1}
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string AboutButtonContent {
            get {
                return ResourceManager.GetString("AboutButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エクスポート設定に問題があります。
        ///ビデオの出力設定を見直してください。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_ExportSettiong {
            get {
                return ResourceManager.GetString("Alert_ExportSettiong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   画像のエクスポートに失敗しました。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_FailOutputImage {
            get {
                return ResourceManager.GetString("Alert_FailOutputImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プロジェクトの保存に失敗しました。
        ///ファイルが他のアプリケーションで開かれています。
        ///保存先を別のフォルダやファイル名に変更するなどを行い、保存作業を再試行してください。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_FailProjectWrite {
            get {
                return ResourceManager.GetString("Alert_FailProjectWrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   指定されたファイルは無効です。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_IlligalDropFile {
            get {
                return ResourceManager.GetString("Alert_IlligalDropFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   レンダリング対象は、画像または動画に限ります。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_IlligalRenderTarget {
            get {
                return ResourceManager.GetString("Alert_IlligalRenderTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   指定された音声ファイルはサポートされていません。対応形式はwmvおよびm4aです。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_IlligalSoundFile {
            get {
                return ResourceManager.GetString("Alert_IlligalSoundFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   指定された動画ファイルはサポートされていません。副題には対応していません。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_IlligalSourceFile {
            get {
                return ResourceManager.GetString("Alert_IlligalSourceFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   指定されたtss形式のファイルは無効です。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_IlligalTssFile {
            get {
                return ResourceManager.GetString("Alert_IlligalTssFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   本アプリケーションはWindows XP SP3以降をサポートしていません。
        ///このコンピューターにはアプリケーションをインストールできません。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_IlligalWindowsVersion {
            get {
                return ResourceManager.GetString("Alert_IlligalWindowsVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   D3D初期化に失敗しました。
        ///.NET Framework 4 Full runtime、Visual C++ 2010 SP1 再頒布可能パッケージ、DirectX june 2010 再頒布可能パッケージの再インストールをお試しください。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_InitD3DError {
            get {
                return ResourceManager.GetString("Alert_InitD3DError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プロパティが読み込めませんでした。出力ファイルが生成されていません。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_ReadPropertyError {
            get {
                return ResourceManager.GetString("Alert_ReadPropertyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   起動時に、障害が発生しました。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_StartUpException {
            get {
                return ResourceManager.GetString("Alert_StartUpException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   起動失敗。ファイル \"{0}\" が見つかりませんでした。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Alert_StartUpFileNotFoundException {
            get {
                return ResourceManager.GetString("Alert_StartUpFileNotFoundException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   全域にガイド表示
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string AlwaysVisibleFocusGuide {
            get {
                return ResourceManager.GetString("AlwaysVisibleFocusGuide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   回転角度:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string AngleLabelContent {
            get {
                return ResourceManager.GetString("AngleLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   勾配:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string BlurGradationLabelConetnt {
            get {
                return ResourceManager.GetString("BlurGradationLabelConetnt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   強:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string BlurSliderContent {
            get {
                return ResourceManager.GetString("BlurSliderContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   モデル
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string BlurTypeLabelContent {
            get {
                return ResourceManager.GetString("BlurTypeLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   明:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string BrightContent {
            get {
                return ResourceManager.GetString("BrightContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   明るさ:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string BrightnessLabelContent {
            get {
                return ResourceManager.GetString("BrightnessLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   キャンセル
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string CancelButtonContent {
            get {
                return ResourceManager.GetString("CancelButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tilt-Shift Studio
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Caption {
            get {
                return ResourceManager.GetString("Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Tilt-Shift ﾃｸﾆｯｸ
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Caption_Effect {
            get {
                return ResourceManager.GetString("Caption_Effect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   簡易プレビュー
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Caption_InstantPreview {
            get {
                return ResourceManager.GetString("Caption_InstantPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   キャプチャ
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string CaptureImageButtonContent {
            get {
                return ResourceManager.GetString("CaptureImageButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力を中止しますか？
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Confirm_ExportCancel {
            get {
                return ResourceManager.GetString("Confirm_ExportCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コントラスト
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ContrastContent {
            get {
                return ResourceManager.GetString("ContrastContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   暗さ:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DarkLabelContent {
            get {
                return ResourceManager.GetString("DarkLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   DirectXを使用(推奨)
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DXCheckLableContent {
            get {
                return ResourceManager.GetString("DXCheckLableContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   今すぐダウンロード
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string EditionContents {
            get {
                return ResourceManager.GetString("EditionContents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   終了フレーム
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string EndLabelContent {
            get {
                return ResourceManager.GetString("EndLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   バックグラウンドで実行
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ExportCancelButtonContent {
            get {
                return ResourceManager.GetString("ExportCancelButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ExportHeadStr {
            get {
                return ResourceManager.GetString("ExportHeadStr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   フェードイン:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FadeInLabelContent {
            get {
                return ResourceManager.GetString("FadeInLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   フェード:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FadeLabelContent {
            get {
                return ResourceManager.GetString("FadeLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   フェードアウト:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FadeOutLabelContent {
            get {
                return ResourceManager.GetString("FadeOutLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   焦点幅:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FocusRangeLabelContent {
            get {
                return ResourceManager.GetString("FocusRangeLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Format :
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FormatTypeLabelContent {
            get {
                return ResourceManager.GetString("FormatTypeLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FPS:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FramerateLabelContent {
            get {
                return ResourceManager.GetString("FramerateLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   レンダリングするフレームをスキップ(静止画を省く)
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string FrameSkipContent {
            get {
                return ResourceManager.GetString("FrameSkipContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エラー
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Header_Error {
            get {
                return ResourceManager.GetString("Header_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力高さ
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string HeightLabelContent {
            get {
                return ResourceManager.GetString("HeightLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Mode:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string HighLabelContent {
            get {
                return ResourceManager.GetString("HighLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Software\TiltShiftStudio
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string HKCU_AppKey {
            get {
                return ResourceManager.GetString("HKCU_AppKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   横移動量:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string HorizontalPanSliderContent {
            get {
                return ResourceManager.GetString("HorizontalPanSliderContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Width:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string HWNameLabelContent {
            get {
                return ResourceManager.GetString("HWNameLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Width / height
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string HWSelectTabContent {
            get {
                return ResourceManager.GetString("HWSelectTabContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   動画ファイル(*.mp4;*.m4v;*.wmv;*.avi;*.mpg)|*.mp4;*.m4v;*.wmv;*.avi;*.mpg|静止画(*.jpg;*.bmp;*.png)|*.jpg;*.bmp;*.png|すべてのファイル|*.*
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string InportFileFilter {
            get {
                return ResourceManager.GetString("InportFileFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Label_VideoQuality
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Label_VideoQuality {
            get {
                return ResourceManager.GetString("Label_VideoQuality", resourceCulture);
            }
        }
        
        /// <summary>
        ///   長さ:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string LengthLabelContent {
            get {
                return ResourceManager.GetString("LengthLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   強:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string LightLabelContent {
            get {
                return ResourceManager.GetString("LightLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   製品ページへのリンク
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string LinkLabel {
            get {
                return ResourceManager.GetString("LinkLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   弱:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string LowLabelContent {
            get {
                return ResourceManager.GetString("LowLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   mainview
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string MainViewResource {
            get {
                return ResourceManager.GetString("MainViewResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   新しいバージョンが存在します。
        ///ダウンロードしますか?
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string mess_ExistNewVersion {
            get {
                return ResourceManager.GetString("mess_ExistNewVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ビデオが未選択で出力は実行できません。
        ///表示タブの右側「ビデオを選択」ボタンで、ビデオを選択後「出力」をクリックしてください。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string mess_NoSourceFile {
            get {
                return ResourceManager.GetString("mess_NoSourceFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Export 
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string MovieExportLabelContent {
            get {
                return ResourceManager.GetString("MovieExportLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力方法
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string MovieExportTypeTabContent {
            get {
                return ResourceManager.GetString("MovieExportTypeTabContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   フォーマット:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string MovieFormatLabelContent {
            get {
                return ResourceManager.GetString("MovieFormatLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Export Setting...
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string MovieSettingButtonContent {
            get {
                return ResourceManager.GetString("MovieSettingButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   写真集設定
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string MovieSettingCaption {
            get {
                return ResourceManager.GetString("MovieSettingCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   狭:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string NarrowLabelContent {
            get {
                return ResourceManager.GetString("NarrowLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   狭:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string NarrowPichLabelContent {
            get {
                return ResourceManager.GetString("NarrowPichLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音声を使用しません
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string NoSoundButtonContent {
            get {
                return ResourceManager.GetString("NoSoundButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   素材未選択
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string NoSourceFileCaption {
            get {
                return ResourceManager.GetString("NoSourceFileCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OK
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string OkButtonContent {
            get {
                return ResourceManager.GetString("OkButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ビデオを選択(&amp;I)
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string OpenMediaButtonContent {
            get {
                return ResourceManager.GetString("OpenMediaButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   パラメータファイル(*.tss)|*.tss;
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ParamFileFilter {
            get {
                return ResourceManager.GetString("ParamFileFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   PE-UniqueID
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string PE_UID {
            get {
                return ResourceManager.GetString("PE_UID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   早:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RapidContent {
            get {
                return ResourceManager.GetString("RapidContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   参照(&amp;B)...
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ReferenceButtonContent {
            get {
                return ResourceManager.GetString("ReferenceButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ビデオを出力
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RenderMovieButtonContent {
            get {
                return ResourceManager.GetString("RenderMovieButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生速度:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ReproductionSpeedLabelContent {
            get {
                return ResourceManager.GetString("ReproductionSpeedLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   リセット
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ResetButtonContent {
            get {
                return ResourceManager.GetString("ResetButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ハイビジョン
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Resolution_HIVISION {
            get {
                return ResourceManager.GetString("Resolution_HIVISION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   QVGA
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Resolution_QVGA {
            get {
                return ResourceManager.GetString("Resolution_QVGA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   素材に合わせる
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Resolution_Source {
            get {
                return ResourceManager.GetString("Resolution_Source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   VGA
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string Resolution_VGA {
            get {
                return ResourceManager.GetString("Resolution_VGA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   解像度:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ResolutionLabelContent {
            get {
                return ResourceManager.GetString("ResolutionLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Rotate:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RotateLabel {
            get {
                return ResourceManager.GetString("RotateLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   回転率:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string RotateSliderContent {
            get {
                return ResourceManager.GetString("RotateSliderContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開始フレーム
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SecondLabelContent {
            get {
                return ResourceManager.GetString("SecondLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力幅
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SizeLabelContent {
            get {
                return ResourceManager.GetString("SizeLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   遅:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SlowPichLabelContent {
            get {
                return ResourceManager.GetString("SlowPichLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音声形式:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SoundFormatLabelContent {
            get {
                return ResourceManager.GetString("SoundFormatLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音声ファイルを選択(&amp;S)
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SoundSettingButtonContent {
            get {
                return ResourceManager.GetString("SoundSettingButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音声設定
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SoundSettingCaption {
            get {
                return ResourceManager.GetString("SoundSettingCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   位置を指定します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SourcePositionLabel {
            get {
                return ResourceManager.GetString("SourcePositionLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開始:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string StartLabelContent {
            get {
                return ResourceManager.GetString("StartLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   強:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string StrongLabelContent {
            get {
                return ResourceManager.GetString("StrongLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   彩度
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string SturationButtonContent {
            get {
                return ResourceManager.GetString("SturationButtonContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   時長:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string TimesLabelContent {
            get {
                return ResourceManager.GetString("TimesLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生状態の任意の場所でクリックすると追加されます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_AddKeyframeButton {
            get {
                return ResourceManager.GetString("tooltip_AddKeyframeButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   動きの特徴を変更することができます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_AnimationPattern {
            get {
                return ResourceManager.GetString("tooltip_AnimationPattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   数値を大きくすると焦点領域が円形になります。 数値を小さくすると直線状になります。 0に設定すると線状になります。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_CircleFocusRate {
            get {
                return ResourceManager.GetString("tooltip_CircleFocusRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生状態の任意の場所でクリックすると削除されます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_DelKeyframeButton {
            get {
                return ResourceManager.GetString("tooltip_DelKeyframeButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   焦点(領域)の位置を決めることができます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_FocusYPositionSlider {
            get {
                return ResourceManager.GetString("tooltip_FocusYPositionSlider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   『簡易プレビュー』を使用して、複数のエフェクトの画像をほぼリアルタイムで確認できます。 キャプチャボタンにより、確認用画像の静止画像を取得できます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_InstantPreview {
            get {
                return ResourceManager.GetString("tooltip_InstantPreview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   正確で細やかな位置調整に使用します。　次のキーフレームへ移動します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_nextkeyframebutton {
            get {
                return ResourceManager.GetString("tooltip_nextkeyframebutton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   プレビュー画像の再生/一時停止を制御します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_PlayPauseButton {
            get {
                return ResourceManager.GetString("tooltip_PlayPauseButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   再生コントロール
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_PreviewControl {
            get {
                return ResourceManager.GetString("tooltip_PreviewControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エフェクトをオフにしてプレビューを行います。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_PreviewEffectDisable {
            get {
                return ResourceManager.GetString("tooltip_PreviewEffectDisable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   正確で細やかな位置調整に使用します。　前のキーフレームへ移動します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_prevkeyframebutton {
            get {
                return ResourceManager.GetString("tooltip_prevkeyframebutton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   素材の回転角度を90度単位でクリアします。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_RotateResetButton {
            get {
                return ResourceManager.GetString("tooltip_RotateResetButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力ビデオに最終フレームを設定します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_SetTrimEnd {
            get {
                return ResourceManager.GetString("tooltip_SetTrimEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力ビデオに先頭フレームを設定します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_SetTrimStart {
            get {
                return ResourceManager.GetString("tooltip_SetTrimStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ドラッグで移動できます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_SourcePositionPanel {
            get {
                return ResourceManager.GetString("tooltip_SourcePositionPanel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   位置を初期化します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_SourcePositionResetButton {
            get {
                return ResourceManager.GetString("tooltip_SourcePositionResetButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ドラッグで回転できます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_SourceRotatePanel {
            get {
                return ResourceManager.GetString("tooltip_SourceRotatePanel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ドラッグで拡大できます。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_SourceZoomPanel {
            get {
                return ResourceManager.GetString("tooltip_SourceZoomPanel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   終点へ移動します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_ToClipEnd {
            get {
                return ResourceManager.GetString("tooltip_ToClipEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   始点へ移動します。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_ToClipStart {
            get {
                return ResourceManager.GetString("tooltip_ToClipStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   拡大率をクリアします。
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string tooltip_ZoomResetButton {
            get {
                return ResourceManager.GetString("tooltip_ZoomResetButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力区間を設定する
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string TrimSetContent {
            get {
                return ResourceManager.GetString("TrimSetContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   バージョン確認用 URL を検索します。
        /// </summary>
        public static string VersionCheck_URL {
            get {
                return ResourceManager.GetString("VersionCheck_URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   テスト用のバージョン確認 URL を検索します。
        /// </summary>
        public static string VersionCheck_URL_TEST {
            get {
                return ResourceManager.GetString("VersionCheck_URL_TEST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0}
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string VersionLabelContent {
            get {
                return ResourceManager.GetString("VersionLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   超高圧縮
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string VideoRateHighCompress {
            get {
                return ResourceManager.GetString("VideoRateHighCompress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   低圧縮
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string VideoRateLowCompress {
            get {
                return ResourceManager.GetString("VideoRateLowCompress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   中圧縮
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string VideoRateMiddleCompress {
            get {
                return ResourceManager.GetString("VideoRateMiddleCompress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   弱:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string WeakLabelContent {
            get {
                return ResourceManager.GetString("WeakLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   広:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string WideLabelContent {
            get {
                return ResourceManager.GetString("WideLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力横幅
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string WidthLabelContent {
            get {
                return ResourceManager.GetString("WidthLabelContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   拡大率:
        /// に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string ZoomSliderContent {
            get {
                return ResourceManager.GetString("ZoomSliderContent", resourceCulture);
            }
        }
    }
}
