namespace Quarovan.WPFLibCore
{
    #region D3DTextureType
    /// <summary>
    /// How a texture is used. Callers spell the same use differently, so every name in use is here.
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
    /// Pixel format of a texture. UNorm8 and Bgra8Unorm are two names of the same 8-bit BGRA format.
    /// </summary>
    public enum D3DTextureBits
    {
        UNorm8 = 0,
        Bgra8Unorm = UNorm8,
    }
    #endregion

    #region MovieFormat
    /// <summary>
    /// Output movie format. Two names of one format share a value.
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
    /// Rotation of the output image. None and NONE are the same value.
    /// </summary>
    public enum SinkRollImage
    {
        None = 0,
        NONE = None,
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
