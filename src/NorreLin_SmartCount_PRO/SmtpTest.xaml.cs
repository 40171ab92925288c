/*
 * A small dialog that shows a proposed test address for editing and returns the edited text
 * through user_input, which reads the text box directly. The OK button closes it with a true
 * DialogResult, while the cancel handler does nothing at all.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace NorreLin_SmartCount_PRO
{
    public partial class SmtpTest : Window
    {
        public SmtpTest(string test_address)
        {
            InitializeComponent();
            tb_testadress.Text = test_address;
            tb_testadress.Focus();
        }
        public string user_input
        {
            get { return tb_testadress.Text; }
        }

        private void ok_click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancel_click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tb_testadress.SelectAll();
            tb_testadress.Focus();
        }
    }
}
