/*
 * Provides a confirm dialog whose title, message and button labels are dependency properties
 * filled in by the constructor. Each OK, cancel or close action goes through ChangeStatus, which
 * records the result, closes the window when AutoClose is set, and then raises onConfirm. Callers
 * either subscribe to onConfirm or call Confirm, which blocks the calling thread until a status is
 * recorded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace ExtensionInstaller
{
    /// <summary>
    /// Unconfirm is the value that Confirm resets to and waits to leave; the close, cancel and OK
    /// handlers set the other three values.
    /// </summary>
    public enum ConfirmStatus
    {
        Unconfirm = 0,
        Close = 1,
        Cancel = 2,
        Ok  = 3
    }
    public partial class ConfirmWindow : Window
    {
        public delegate void OnConfirm(ConfirmStatus res);

        private ConfirmStatus Status;

        public event OnConfirm onConfirm;

        /// <summary>
        /// These are the defaults used when a label is never set; the constructor's own parameter
        /// defaults carry the same texts.
        /// </summary>
        public static readonly DependencyProperty OkTextProperty = DependencyProperty.Register(nameof(OkText), typeof(string), typeof(ConfirmWindow), new PropertyMetadata("确认"));
        public static readonly DependencyProperty CancelTextProperty = DependencyProperty.Register(nameof(CancelText), typeof(string), typeof(ConfirmWindow), new PropertyMetadata("取消"));
        public static readonly DependencyProperty ConfirmTitleProperty = DependencyProperty.Register(nameof(ConfirmTitle), typeof(string), typeof(ConfirmWindow), new PropertyMetadata(""));
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(ConfirmWindow), new PropertyMetadata(""));

        public string OkText
        {
            get { return (string)GetValue(OkTextProperty); }
            set { SetValue(OkTextProperty, value); }
        }
        public string CancelText
        {
            get { return (string)GetValue(CancelTextProperty); }
            set { SetValue(CancelTextProperty, value); }
        }
        public string ConfirmTitle
        {
            get { return (string)GetValue(ConfirmTitleProperty); }
            set { SetValue(ConfirmTitleProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        public bool AutoClose = true;
        public ConfirmWindow(string title,string message, string okText = "确认", string cancelText = "取消",bool autoClose = true)
        {
            InitializeComponent();
            ConfirmTitle = title;
            Message = message;
            OkText = okText;
            CancelText = cancelText;
            AutoClose = autoClose;
        }
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 允许拖动
                this.DragMove();

                // 标题栏上鼠标左键摁下去的时候， 窗体开始移动，直到鼠标抬起
            }
        }

        /// <summary>
        /// With AutoClose set, the window is closed before listeners are notified, so a handler
        /// receives the status after the window has closed. With AutoClose false, the window stays
        /// open for the handler to hide or reuse.
        /// </summary>
        private void ChangeStatus(ConfirmStatus status)
        {
            Status = status;
            if (AutoClose)
            {
                Close();
            }
            if (onConfirm != null)
            {
                onConfirm.Invoke(Status);
            }
        }
        private void HandleOK(object sender, RoutedEventArgs e)
        {
            ChangeStatus(ConfirmStatus.Ok);
        }
     

        private void HandleCancel(object sender, RoutedEventArgs e)
        {
            ChangeStatus(ConfirmStatus.Cancel);
        }

        private void HandleClose(object sender, MouseButtonEventArgs e)
        {
            // Only a press with the left mouse button counts as closing the dialog.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ChangeStatus(ConfirmStatus.Close);
            }
        }
        /// <summary>
        /// Polls every 33 ms, about thirty times a second, until ChangeStatus stores a status other
        /// than Unconfirm, and then returns that status.
        /// </summary>
        public ConfirmStatus Confirm()
        {
            Status = ConfirmStatus.Unconfirm;
            while(Status == ConfirmStatus.Unconfirm)
            {
                Thread.Sleep(33);
            }
            return Status;
        }
    }
}
