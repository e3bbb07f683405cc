namespace Quarovan.WPFLibCore
{
    #region D3DTextureType
    /// <summary>
    /// テクスチャの用途。呼び出し側ごとに名前が異なるので、使われている名前をすべて持つ。
    /// </summary>
    public enum D3DTextureType
    {
        Default,
        DTT_NULL,
        D3DTRTYPE_DEFAULT,
        Private,
        RenderTarget,
        Render,
        RenderTexture,
        Texture2DRenderTarget,
        ScreenTexture,
        MainTexture,
        IntermediateTexture,
        A8R8G8B8,
        ColorF16,
        DesignTex,
        SimpleTexture,
        Texture,
        Texture2D,
        Texture2d,
        TextureType_2D,
        Texture1D,
        Texture1G,
        MemoryResource,
        DynamicTextureRGBA,
    }
    #endregion

    #region D3DTextureBits
    /// <summary>
    /// テクスチャの画素形式。UNorm8 と Bgra8Unorm は同じ 8bit BGRA 形式の別表記。
    /// </summary>
    public enum D3DTextureBits
    {
        UNorm8 = 0,
        Bgra8Unorm = UNorm8,
    }
    #endregion

    #region MovieFormat
    /// <summary>
    /// 出力動画フォーマット。同じフォーマットの別表記は同じ値を持つ。
    /// </summary>
    public enum MovieFormat
    {
        None = 0,
        WMV = 1,
        WMV3 = WMV,
        wmv = WMV,
        H264 = 2,
        MP4 = H264,
        mp4 = H264,
        movie = H264,
        AVI = 3,
        avi = AVI,
    }
    #endregion

    #region SinkExtendParamType
    public enum SinkExtendParamType
    {
        Int,
        Float,
        String,
        Image,
        RawData,
        Symmetry,
        H264ExtendParam,
    }
    #endregion

    #region SinkRollImage
    /// <summary>
    /// 出力時の画像回転。None と NONE は同じ値。
    /// </summary>
    public enum SinkRollImage
    {
        None = 0,
        NONE = None,
        Rotate90,
        Rotate180,
        Rotate270,
    }
    #endregion

    #region WaitResult
    public enum WaitResult
    {
        ERROR,
        SAMPLINGBUFFER,
        TIMEOUT,
    }
    #endregion

    #region CoreErrorCode
    public enum CoreErrorCode
    {
        UNKNOWN = 0,
        FAILED,
        INVALID_ARGUMENT,
        NOT_INITIALIZED,
        RESOURCE_ERROR,
        TIMEOUT,
        OUTPUTFILE_EXIST,
    }
    #endregion
}
