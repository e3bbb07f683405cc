/*
 * Saves and restores a window's position, size and state as strings under a per-user registry key
 * whose name comes from resources. Load applies nothing unless all five values are present and
 * parse, and the saved top-left point lies inside a screen. Save writes nothing while the window
 * is minimized.
 */
using System;
using System.Linq;
using System.Globalization;
using Microsoft.Win32;
using System.Windows;

namespace TiltShiftStudio.Views
{
    public static class WindowPositionHandler
    {
        /// <summary>
        /// Value names used inside the application key.
        /// </summary>
        static string State = "WindowState";
        static string Left = "Left";
        static string Top = "Top";
        static string Width = "Width";
        static string Height = "Height";

        public static void Load(Window target)
        {
            // The key is opened read-only; if it is missing, the window keeps its XAML placement.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(Properties.Resources.HKCU_AppKey, false);
            if (rk != null)
            {
                // A parse failure lands in the empty catch and leaves the window as it was.
                try
                {
                    string str = rk.GetValue(Left) as string;
                    // Each missing or empty value returns at once; the values are applied only
                    // together at the end, so none are applied.
                    if (string.IsNullOrEmpty(str))
                        return;
                    int left = int.Parse(str, CultureInfo.InvariantCulture);

                    str = rk.GetValue(Top) as string;
                    if (string.IsNullOrEmpty(str))
                        return;
                    int top = int.Parse(str, CultureInfo.InvariantCulture);

                    str = rk.GetValue(Width) as string;
                    if (string.IsNullOrEmpty(str))
                        return;
                    int width = int.Parse(str, CultureInfo.InvariantCulture);

                    str = rk.GetValue(Height) as string;
                    if (string.IsNullOrEmpty(str))
                        return;
                    int height = int.Parse(str, CultureInfo.InvariantCulture);

                    str = rk.GetValue(State) as string;
                    if (string.IsNullOrEmpty(str))
                        return;
                    // The state is parsed by name, as written by WindowState.ToString, for example
                    // "Maximized".
                    WindowState sty = (WindowState)Enum.Parse(typeof(WindowState), str);

                    System.Drawing.Point pos = new System.Drawing.Point(left, top);
                    // FromPoint returns the nearest screen even for an off-screen point, so
                    // Contains is what rejects it. For example, Left -2000 with one screen
                    // spanning 0 to 1920 keeps the default placement.
                    System.Windows.Forms.Screen scn = System.Windows.Forms.Screen.FromPoint(pos);
                    if(scn != null)
                    {
                        if (scn.Bounds.Contains(pos))
                        {
                            target.Left = left;
                            target.Top = top;
                            target.Width = width;
                            target.Height = height;
                            target.WindowState = sty;
                        }
                    }
                }
                catch
                { 
                }
            }
        }

        public static void Save(Window target)
        {
            // CreateSubKey opens the key for writing, creating it if needed.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.HKCU_AppKey);
            // While the window is minimized nothing is written, so the previous values stay.
            if (target.WindowState != WindowState.Minimized)
            {
                // The double values are truncated by the cast, for example 100.7 is stored as
                // "100".
                int iTmp = (int)target.Left;
                rk.SetValue(Left  , iTmp.ToString());
                iTmp = (int)target.Top;
                rk.SetValue(Top   , iTmp.ToString());
                iTmp = (int)target.Width;
                rk.SetValue(Width , iTmp.ToString());
                iTmp = (int)target.Height;
                rk.SetValue(Height, iTmp.ToString());
                rk.SetValue(State, target.WindowState.ToString());
            }
        }
    }
}
