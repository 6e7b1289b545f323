/*
 * Subclasses Button and overrides the default style key, so WPF applies the style keyed to
 * DefaultButton instead of Button's style.
 */
using System.Windows;
using System.Windows.Controls;

namespace ExtensionInstaller.Components
{
    public class DefaultButton : Button
    {
        static DefaultButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultButton),
                new FrameworkPropertyMetadata(typeof(DefaultButton)));
        }
    }
}
