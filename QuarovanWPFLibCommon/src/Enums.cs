/*
 * Declares the library's shared enumerations: stretch modes, stroke line caps and joins, path
 * stroke rendering kinds, error codes, path geometry segment kinds, instance handling, creation
 * targets and bitmap transfer modes. There is no behaviour here. Callers compare, switch on or
 * store these values. Several members are aliases set to another member's value; for example,
 * Inside and Uniform both equal Auto, which is 2. Such aliases compare equal and cannot both be
 * case labels in one switch, and turning such a value back into a name may give either name. A
 * member without an initializer takes the previous member's value plus one.
 */
namespace Quarovan.WPFLib.Common
{
    // ---------------------------------------------------------------------
    /// <summary>
    /// ストレッチ方法
    /// </summary>
    public enum StretchStyle
    {
        /// <summary>
        /// 指定したサイズを縮小したら
        /// サイズ指定したWidthにする(確定)
        /// </summary>
        PriorityWidth,

        /// <summary>
        /// 指定したサイズを縮小したら、
        /// サイズ指定したHeightにする(確定)
        /// </summary>
        PriorityHeight,

        /// <summary>
        /// 指定したサイズを縮小したら、
        /// 縦横に収まるように収める
        /// </summary>
        Auto,

        /// <summary>
        /// 指定したサイズを縮小したら、
        /// 縦横をきっちり埋める。
        /// </summary>
        AutoFill,

        /// <summary>
        /// 指定したサイズを縮小したら、
        /// サイズ指定したWidthにする(指定Rect)
        /// </summary>
        PriorityWidthWithRect,

        /// <summary>
        /// 指定したサイズを縮小したら、
        /// サイズ指定したHeightにする(指定Rect)
        /// </summary>
        PriorityHeightWithRect,

        /// <summary>
        /// アスペクト比を無視して
        /// 引き延ばす
        /// </summary>
        AspectIgnore,

        // 別バージョンでの名称
        /// <summary>縦横に収める(Autoと同じ)</summary>
        Inside = Auto,
        /// <summary>縦横を埋める(AutoFillと同じ)</summary>
        Outside = AutoFill,
        /// <summary>縦横に収める(Autoと同じ)</summary>
        Uniform = Auto,
        /// <summary>縦横を埋める(AutoFillと同じ)</summary>
        UniformToFill = AutoFill,
    }

    // ---------------------------------------------------------------------
    /// <summary>
    /// ボクセル点の線端部分の線種類(とりあえず終点)
    /// </summary>
    public enum StrokeLineCap
    {
        /// <summary>直線の箇所が直線で終わる</summary>
        Flat,

        /// <summary>
        /// 線端に接続して線の幅の半分の四角形を追加します。
        /// 直線の終点付近に断面が四角形の小さい突起がつきます。
        /// </summary>
        Square,

        /// <summary>
        /// 線端に線の幅の半分の半径の半円を追加します。
        /// 直線の終点に半径が線の幅の半分の半円形がつきます。
        /// </summary>
        Round,

        /// <summary>三角形のとがった突起がつきます。</summary>
        Triangle,
    };

    // ---------------------------------------------------------------------
    /// <summary>
    /// ボクセル点の線参照部分の線の結合方法
    /// </summary>
    public enum StrokeLineJoin
    {
        /// <summary>角を鋭くします。</summary>
        Miter,

        /// <summary>角を斜めに切り落とします。</summary>
        Bevel,

        /// <summary>角を丸くします。</summary>
        Round,
    };

    // -------------------------------------------------------------------
    /// <summary>
    /// パス線のレンダリング
    /// </summary>
    public enum PathStrokeType
    {
        /// <summary>通常のライン</summary>
        Line,
        /// <summary>IMAGE・先端部分</summary>
        ImageTip,
        /// <summary>ソリッド塗りの IMAGE・先端部分</summary>
        ImageTipSolid,
        /// <summary>パス・先端部分</summary>
        PathTip,
        /// <summary>ソリッド塗りのパス・先端部分</summary>
        PathTipSolid,
        /// <summary>通常の線(Lineと同じ)</summary>
        Normal = Line,
        /// <summary>領域塗りつぶし</summary>
        Regional,
        /// <summary>連続した領域塗りつぶし</summary>
        RegionalSeries,
        /// <summary>塗りつぶしの上に線</summary>
        FillAndStroke,
        /// <summary>線の上に塗りつぶし</summary>
        StrokeAndFill,
    }

    // -------------------------------------------------------------------
    /// <summary>
    /// エラーコード
    /// </summary>
    public enum BasicErrorCode
    {
        // 未定義
        /// <summary>デフォルトはこれ</summary>
        Undefined       = 0,

        // -------------------------------------------------------
        // 外部
        /// <summary>外部から渡される</summary>
        OuterCode       = 1,

        // -------------------------------------------------------
        // Common
        /// <summary>null参照</summary>
        NullReference   = 100,
        /// <summary>Initialize継承・Multiplex型で二重に呼ばれた</summary>
        MultiplexInitialized = 101,
        /// <summary>Execute処理に失敗</summary>
        FailedToExecute = 102,
        /// <summary>パラメータは妥当でない</summary>
        ParamaterValueIsNotSupport = 103,
        /// <summary>論理エラー</summary>
        LogicError = 104,
        /// <summary>事前登録されていない物をデシリアライズされた</summary>
        ArgumentTypeCantHandling = 105,
        /// <summary>事前登録されていない物をデシリアライズされた</summary>
        GenerateTypeCantHandling = 106,
        /// <summary>IL的におかしい(開発側が想定できなかった状態)</summary>
        IllegalState = 107,
        /// <summary>ファイルが見つからない</summary>
        FileNotFound = 108,

        // -------------------------------------------------------
        // Binder
        /// <summary>シェーダー変数がない</summary>
        VariableIsNotExistInPixelShader = 200,
        /// <summary>テクスチャ無効リソース</summary>
        ResourceIsNotFoundToCreateTexture = 201,
        /// <summary>ピクセルシェーダーが見つからない</summary>
        PixelShaderIsNotFound = 202,

        // -------------------------------------------------------
        // アニメーション
        /// <summary>誰に適用したらいいのか分からねぇ</summary>
        AnimationTargetIsNotFound = 300,

        // -------------------------------------------------------
        // Resource
        /// <summary>ダウンロードに失敗した</summary>
        TargetResourceIsNotFound = 400,

        // -------------------------------------------------------
        // 別バージョンから呼ばれている名称
        /// <summary>別バージョンの名称(以下連番)</summary>
        AlreadyExists = 1000,
        /// <summary>
        /// Only AlreadyExists has an explicit value in this block. Each following name takes the
        /// previous value plus one, so ArgIsNull is 1001, ArgType 1002, and so on down the list.
        /// Inserting, removing or reordering a name here shifts every later code, which changes any
        /// number already stored or compared. New names therefore keep old codes intact only when
        /// added at the end of the block, before Unimplemented.
        /// </summary>
        ArgIsNull,
        ArgType,
        Argument,
        ArgumentError,
        ArgumentInvalid,
        ArgumentIsNull,
        ArgumentNull,
        AssertParent,
        BindingFailed,
        /// <summary>
        /// CAST_FAILED, CastFail, CastFailed and the other near-identical names are distinct
        /// members with distinct values (CAST_FAILED is 1010). A code tested against one of them
        /// does not match the others.
        /// </summary>
        CAST_FAILED,
        CastFail,
        CastFailed,
        ClassMissmatch,
        Control_Failed,
        ConvertFailed,
        ConvertNotMatchType,
        DataIgnobleError,
        DataIsEmpty,
        DowncastFailure,
        FailedCast,
        FileParseFailed,
        ILLEGAL_OPERATION,
        ILLEGAL_PARAMETER,
        INTERNALERROR,
        INVALIDTYPE,
        INVALID_PARAMETER,
        IllegalObjectType,
        IllegalParameterType,
        InitPreDefined,
        InputParameterIsNull,
        InternalError,
        InvaildArgument,
        Invalid,
        InvalidAplParameter,
        InvalidArgument,
        InvalidCast,
        InvalidGetAttribute,
        InvalidParam,
        InvalidType,
        InvalidVMObject,
        InvalidViewModel,
        NoParent,
        NotComponent,
        NotExistSceneinStockObject,
        NotInitialized,
        NotNullParameter,
        Null,
        NullData,
        NullObjectFail,
        NullParameter,
        NullPointerArg,
        NullPointerException,
        OBJECT_CREATE_FAILED,
        OBJECT_NULL,
        OBJECT_TYPE_MISSMATCH,
        ObjectIsNotScene,
        ObjectUnknown,
        OkNeverUsed,
        Operation_Failed,
        PART_PARAMETER_MISSING,
        ParamIsNull,
        ParamNotFound,
        Parameter,
        ParameterIsNothing,
        ParameterNull,
        REFERENCE_ERROR,
        RESOURCES_NOT_FOUND,
        RenderTextureNullError,
        ResourceFileNotFound,
        ResourceLoadError,
        ResourceNotFound,
        SamplingThreadAccess,
        TYPE_MISMATCH,
        TargetElementTypeWrong,
        Texture_Login,
        TypeMismatch,
        UndefinedArgument,
        UnexpectedCast,
        UnexpectedType,
        UnknownElementDetected,
        UnknownError,
        UnknownValue,
        ValueNull,
        VideoSourceWrong,
        ViewModelTypeWrong,
        WrongArgument,
        WrongTimeGroup,
        XmlAttributeConvertFailed,
        access_null,
        convert_type_failure,
        invalid_operation,
        nul,
        /// <summary>
        /// Non-ASCII identifiers are legal C# names, and these four still follow the implicit
        /// sequence, with 定義外 being 1093.
        /// </summary>
        定義外,
        定義存在せず,
        緊急停止,
        /// <summary>
        /// This last implicit member is 1096, below the explicit Unimplemented = 9999, so the
        /// sequence has room for more names. If the two ever met, C# would simply make another
        /// alias rather than report a compile error.
        /// </summary>
        通常の引数でnullが指定された,

        // -------------------------------------------------------
        // まだ未実装
        /// <summary>未実装</summary>
        Unimplemented          = 9999,
    };

    // -------------------------------------------------------------------
    /// <summary>
    /// 種類
    /// </summary>
    public enum GeometryType
    {
        /// <summary>
        /// GeometryType members have no initializers, so they run from Move = 0 to Close = 9 in
        /// declaration order. Move is also the default value of an uninitialized field of this
        /// type.
        /// </summary>
        Move,
        Line,
        HorzLine,
        VertLine,
        CBezier,
        QBezier,
        SBezier,
        TBezier,
        Arc,
        /// <summary>
        /// Close is 9; adding a member before it renumbers Close and any member after the insertion
        /// point.
        /// </summary>
        Close,
    }

    // -------------------------------------------------------------------
    /// <summary>
    /// インスタンスの扱い
    /// </summary>
    public enum InstanceHandling
    {
        /// <summary>Noneは使わない</summary>
        None,
        /// <summary>格納されたものを返すのみ(nullももちろん可能)</summary>
        StoredExistObject,
        /// <summary>作成されたものを格納(作成が禁止であれば null)</summary>
        StoredCreateObject,
    }

    // -------------------------------------------------------------------
    /// <summary>
    /// 生成需要
    /// </summary>
    public enum CreateType
    {
        /// <summary>
        /// None is 0, the value of default(CreateType), so an unset field reads as None. The
        /// remaining members count up from Model = 1 to Animation = 6.
        /// </summary>
        None        = 0,
        Model,
        ViewModel,
        View,
        /// <summary>
        /// Control is 4, and Action below is declared as Control, so both names stand for the same
        /// value and code cannot tell them apart.
        /// </summary>
        Control,
        Effect,
        Animation,
        /// <summary>実行時オブジェクト(Controlと同じ)</summary>
        Action = Control,
    }

    // ---------------------------------------------------------------------
    /// <summary>
    /// ビットマップ転送時の方式
    /// </summary>
    public enum ShaderBltMode
    {
        /// <summary>そもそも行われていない</summary>
        None = 0,
        /// <summary>転送元の値をそのままコピー</summary>
        Copy,
        /// <summary>転送元の加算</summary>
        Add,
        /// <summary>転送元の乗算</summary>
        Mul,
        /// <summary>通常のアルファ合成</summary>
        Normal,
        /// <summary>Copyと同じ</summary>
        TextureCopy = Copy,
        /// <summary>Addと同じ</summary>
        BlendAdd = Add,
    };
}
