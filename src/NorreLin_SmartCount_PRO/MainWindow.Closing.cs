/*
 * Handles the window's closing event by offering to save the settings first, and can stop the
 * window from closing.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Data.SqlTypes;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Net.Mail;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System.Windows.Threading;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void ask_save_on_close(object sender, CancelEventArgs e) //Frage, ob die Einstellungen gespeichert werden sollen
        {
            // The prompt appears only while sp_maincontrol_bt is enabled; otherwise the window
            // closes without asking or saving.
            if (sp_maincontrol_bt.IsEnabled)
            {
                var result = MessageBox.Show("Einstellungen vor dem Beenden speichern?", "Hinweis", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Settings are written before the close continues, with null as the event
                    // arguments; answering No skips saving and lets the window close.
                    write_settings(sender, null);
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    // Setting Cancel aborts the close, so the window stays open.
                    e.Cancel = true;
                }
            }
        }

    }
}
