using System.Windows;
using System.Windows.Input;

namespace GLOW2
{
    /// <summary>
    /// Shown by MainWindow when the panel's mouse mode turns on; a click closes it.
    /// </summary>
    public partial class MouseON : Window
    {
        public MouseON()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
