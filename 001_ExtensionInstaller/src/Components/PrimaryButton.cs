/*
 * Subclasses Button and overrides the default style key, so WPF applies the style keyed to
 * PrimaryButton instead of Button's style.
 */
using System.Windows;
using System.Windows.Controls;

namespace ExtensionInstaller.Components
{
    public class PrimaryButton : Button
    {
        static PrimaryButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PrimaryButton),
                new FrameworkPropertyMetadata(typeof(PrimaryButton)));
        }
    }
}
