/*
 * Asks the user for one line of text and returns it through user_input once the dialog closes.
 * Both buttons close it with a true DialogResult, so callers tell a cancel apart by the returned
 * text #cancel# rather than by the dialog result.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace NorreLin_SmartCount_PRO
{
    public partial class LicensePopup : Window
    {
        /// <summary>
        /// Stays empty until a button is pressed, so user_input returns an empty string if the
        /// window is closed another way.
        /// </summary>
        private string output = "";

        public LicensePopup()
        {
            InitializeComponent();
            tb_userinput.Focus();
        }

        public string user_input
        {
            get { return output; }
        }

        private void ok_click(object sender, RoutedEventArgs e)
        {
            output = tb_userinput.Text;
            DialogResult = true;
        }

        private void cancel_click(object sender, RoutedEventArgs e)
        {
            output = "#cancel#";
            DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tb_userinput.SelectAll();
            tb_userinput.Focus();
        }
    }
}
