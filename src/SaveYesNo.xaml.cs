/*
 * A yes/no dialog where each button records the choice in a flag and closes the window, and the
 * caller then reads that choice through GetReturnRom. Holding the left button on an element lets
 * the user drag the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GLOW2
{
    /// <summary>
    /// Interaction logic for SaveYesNo.xaml
    /// </summary>
    public partial class SaveYesNo : Window
    {
        /// <summary>
        /// Defaults to false, so closing the window any other way reads as "no".
        /// </summary>
        private bool return_Rom;

        public SaveYesNo()
        {
            InitializeComponent();
        }

        private void SaveYes_Click(object sender, RoutedEventArgs e)
        {
            return_Rom = true;
            this.Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            return_Rom = false;
            this.Close();
        }
        
        public bool GetReturnRom()
        {
            // Meaningful after the window has closed, once a button handler has set it.
            return return_Rom;
        }
        private void timeDisplay_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held down, so this check guards the
            // call.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        
    }
}
