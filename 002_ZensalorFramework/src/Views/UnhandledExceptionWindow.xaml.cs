using System.Windows;

namespace Zensalor.Framework.Views
{
    /// <summary>
    /// Interaction logic for UnhandledExceptionWindow.xaml
    /// </summary>
    public partial class UnhandledExceptionWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnhandledExceptionWindow"/> class.
        /// </summary>
        public UnhandledExceptionWindow()
        {
            // The named parts of the window, such as MessageText, only exist after this call, so
            // SetMessage must not run before it.
            InitializeComponent();
        }

        /// <summary>
        /// Sets the message shown in this window.
        /// </summary>
        public void SetMessage(string str)
        {
            // The text box is read-only and wraps, so long exception text stays visible and can be
            // scrolled but not edited.
            MessageText.Text = str;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
