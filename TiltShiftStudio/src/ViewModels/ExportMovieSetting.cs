/*
 * Enumerations for export choices: compression rate, resolution preset and still-image format.
 * カスタム is pinned at 9999, so adding presets never shifts its value.
 */
namespace TiltShiftStudio.ViewModels
{
    // 出力方法
    public enum OutputVideoRate
    {
        None, // デフォルト

        HighCompress, // 超高圧縮
        MiddleCompress, // 中圧縮
        LowCompress, // 低圧縮
        カスタム = 9999,
    }

    public enum OutputResolution
    {
        None, // デフォルト

        QVGA,
        PSP,
        VGA,
        HIVISION,
        Source, // 素材の大きさ

        VGA_iPhone3G,
        SVGA_iPhone4,
        VGA_iPodTouch,
        SVGA_Touch4G,
        VGA_HTCDesire,
        VGA_GALAXY_S,
        VGA_XPERIA_X10,
        VGA_iPad,
        XGA_iPad,

        カスタム =9999,
    }

    public enum ImageFormat
    {
        ImageJPEG,
        ImagePNG,
    }
}
