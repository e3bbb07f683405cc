// Test-only stand-in for the PresentationCore enums that the models under test carry:
// Mono has no PresentationCore, so without it no model with such a field loads.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }
}
