/*
 * Checks whether an audio source can be opened by creating a temporary AudioPlay, initializing it
 * and adding a context for the source's resolved full path. Any CommonException on the way makes
 * the source invalid. The instance IsValid works on the bound Source and writes the measured
 * duration to SourceDuration. The static IsValid only reports whether the open succeeded. In both,
 * the player is disposed in the finally block, so it is released on success and on failure alike.
 */
namespace Quarovan.WPFLib.Control.PhotoMovie
{
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Audio;
using static Quarovan.WPFLib.Control.BasicChildControlBase;

public class AudioValidator : ValidateControlBase
{
    #region DependencyProperty
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(string), typeof(AudioValidator), new PropertyMetadata(""));
    public static readonly DependencyProperty SourceDurationProperty =
        DependencyProperty.Register("SourceDuration", typeof(long), typeof(AudioValidator), new PropertyMetadata(0L));
    #endregion

    #region property
    public string Source
    {
        get { return (string)GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }
    public long SourceDuration
    {
        get { return (long)GetValue(SourceDurationProperty); }
        set { SetValue(SourceDurationProperty, value); }
    }
    #endregion

    public AudioValidator()
    {
    }
    /// <summary>
    /// Source flows in one way, while SourceDuration is bound two-way so the duration measured by
    /// IsValid is pushed back to the bound object.
    /// </summary>
    protected override void DataBinding(object source)
    {
        DoBind(this, SourceProperty, source);
        DoBindTwoWay(this, SourceDurationProperty, source);
    }
    public override bool IsValid()
    {
        AudioPlay audioplay = new AudioPlay();
        try
        {
            audioplay.Init();

            string fullpath = PathSupport.GetFullPath(Source);
            CAudioContext ctx = audioplay.AddContext(fullpath, 0L, 0L, 0L, false);

            // Reached only when Init and AddContext both succeed; on a failure SourceDuration
            // keeps its previous value.
            SourceDuration = ctx.GetDuration();
        }
        catch (CommonException)
        {
            return false;
        }
        finally
        {
            audioplay.Dispose();
        }
        return true;
    }
    /// <summary>
    /// Runs the same open test without an instance, so nothing is measured or stored.
    /// </summary>
    public static bool IsValid(string source)
    {
        AudioPlay audioplay = new AudioPlay();
        try
        {
            audioplay.Init();
            string fullpath = PathSupport.GetFullPath(source);
            audioplay.AddContext(fullpath, 0L, 0L, 0L, false);
        }
        catch (CommonException)
        {
            return false;
        }
        finally
        {
            audioplay.Dispose();
        }
        return true;
    }
}
}
