using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ExtensionInstaller
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void GoToBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the tutorial page in the default browser through the shell, then closes this
            // window.
            System.Diagnostics.Process.Start("https://docs.example/tutorial/5.html#%E8%AE%BE%E7%BD%AE%E7%94%BB%E4%B8%AD%E7%94%BB%E7%9A%84chrome%E6%B5%8F%E8%A7%88%E5%99%A8");
            Close();
        }

        /// <summary>
        /// Opens the Chrome download page in the default browser, as GoToBtn_Click opens its page.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
