/*
 * Collects an IP range and a group name in a dialog, prefilled when an existing entry is edited.
 * The OK handler checks both boxes; bad input shows a message and leaves the dialog open. Valid
 * input has its range normalized, may trigger a warning about the group length, and then sets
 * DialogResult. The caller reads range_input and group_input afterwards, and both stay empty until
 * OK succeeds.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// Interaktionslogik für EditRange.xaml
    /// </summary>
    public partial class EditRange : Window
    {
        /// <summary>
        /// These hold the accepted values and are written only after validation passes.
        /// </summary>
        private string range = "";
        private string group = "";
        private int given_group_length = 0;

        public EditRange(string input_range, string input_group)
        {
            InitializeComponent();
            // An empty range means a new entry, so both boxes stay blank.
            if (!string.IsNullOrEmpty(input_range))
            {
                tb_range_input.Text = input_range;
                tb_group_input.Text = input_group;
                // Remember the original length so an existing long name is not warned about again.
                given_group_length = input_group.Length;
            }
            tb_range_input.Focus();

        }

        private void ok_click(object sender, RoutedEventArgs e)
        {
            // Accepts three dotted parts of 1–3 digits, then one of three endings: a single number
            // with an optional /22–/32 prefix, a comma list such as 71,95,205, or a dash range
            // such as 50-120.
            Regex regex = new Regex(@"^(?:[0-9]{1,3}\.){3}(([0-9]{1,3}(\/((2[2-9])|(3[0-2])))*)|([0-9]{1,3}(,[0-9]{1,3})*)|([0-9]{1,3}(-([0-9]{1,3}))?))$");
            Match m = regex.Match(tb_range_input.Text);

            // Matches if the group name contains '#', '=' or ';' anywhere; such names are rejected
            // below.
            Regex regexGroup = new Regex(@"(.*#.*)|(.*=.*)|(.*;.*)");
            Match mGroup = regexGroup.Match(tb_group_input.Text);

            if (!m.Success || mGroup.Success)
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben.\r\n\r\nEs können entweder einzelne IPs (z.B. 192.168.1.200), mehrere IPs (z.B. 172.16.5.71,95,205), IP-Bereiche (z.B. 10.2.1.50-120) oder ganze Netze (z.B. 192.168.178.0/23) angegeben werden.\r\n\r\nFalls es sich um ein Class-C Netz (.0/24) handelt, kann die Subnetzangabe weggelassen werden. Größere Netze als '/22' werden aus Performance-Gründen nicht unterstützt.\r\n\r\nIm Gruppenname sind kein '#', '=' und kein ';' erlaubt.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            this.range = tb_range_input.Text;
            if (!range.Contains('/') && range.Substring(range.Length - 2, 2) == ".0")
            {
                this.range += "/24";
            }
            this.group = tb_group_input.Text;
            // Only a warning; the name is still accepted when it crosses 20 characters, e.g. 21.
            if ( this.group.Length > 20 && !(given_group_length > 20) )
            {
                MessageBox.Show("Gruppenbezeichnungen mit einer Länge von über 20 Zeichen werden wegen der Darstellung in der Bericht-PDF nicht empfohlen.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

        public string range_input
        {
            get
            {
                return range;
            }
        }

        public string group_input
        {
            get
            {
                return group;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tb_range_input.SelectAll();
            tb_range_input.Focus();
        }
    }
}
