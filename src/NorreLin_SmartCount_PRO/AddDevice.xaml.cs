/*
 * Dialog that asks the user for an IP address entry. On OK it checks the text against a pattern
 * and keeps it for the user_input property. The cancel handler stores the marker "#cancel#"
 * instead, and otherwise the value stays empty.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// Interaktionslogik für AddDevice.xaml
    /// </summary>
    public partial class AddDevice : Window
    {
        private string output = "";
        public AddDevice()
        {
            InitializeComponent();
            
            // default focus
            tb_userinput.Focus();
        }

        private void ok_click(object sender, RoutedEventArgs e)
        {
            Regex regex = new Regex(@"^(?:[0-9]{1,3}\.){3}(([0-9]{1,3}(\/((2[2-9])|(3[0-2])))*)|([0-9]{1,3}(,[0-9]{1,3})*)|([0-9]{1,3}(-([0-9]{1,3}))?))$");
            Match m = regex.Match(tb_userinput.Text);
            if (!m.Success)
            {
                MessageBox.Show("Die eingegebene IP-Adresse ist ungültig.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            this.output = this.tb_userinput.Text;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        public string user_input
        {
            get
            {
                return output;
            }
        }

        private void cancel_click(object sender, RoutedEventArgs e)
        {
            // A marker distinct from the empty default, so a cancel shows up in user_input.
            this.output = "#cancel#";
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tb_userinput.SelectAll();
            tb_userinput.Focus();
        }
    }
}
