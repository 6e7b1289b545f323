/*
 * Subclasses Button and overrides the default style key, so WPF applies the style keyed to
 * DangerButton instead of Button's style.
 */
using System.Windows;
using System.Windows.Controls;

namespace ExtensionInstaller.Components
{
    public class DangerButton : Button
    {
        static DangerButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DangerButton),
                new FrameworkPropertyMetadata(typeof(DangerButton)));
        }
    }
}
