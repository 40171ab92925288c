/*
 * Runs a setup dialog that collects mail mode, customer number, SMTP password, destinations,
 * supply-ordering options and a counter-reporting schedule, validates them and exposes them
 * through read-only *_input properties. The constructor presets the controls from the values
 * passed in, choosing the mail mode from the licensee length and the preset SMTP type, and the
 * recipient indexes from the licensee code. Checkbox, radio and combo handlers keep panels enabled
 * or visible to match the current choices, and the mode-3 handlers add and remove the
 * custom-target entry at index 10. ok_click validates, may run smtp_test, asks for confirmations
 * and copies the control values into the backing fields before setting DialogResult. Errors go to
 * the newest log file through the static WriteLog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using MailKit.Net.Smtp;
using MimeKit;
using MailKit.Security;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// Interaction logic for SetupAssistent.xaml
    /// </summary>
    public partial class SetupAssistent
    {
        /// <summary>
        /// Takes every preset as a string and stores the SMTP settings in fields that smtp_test
        /// later uses; nothing is validated here. The cust_no parameter hides the field of the same
        /// name, so the customer number goes only into the text box, and the field stays empty
        /// until ok_click copies it back.
        /// </summary>
        public SetupAssistent(string cust_no, string i_licensee, string i_smtp_type, string i_server, string i_user, string i_from, string i_ssltls, string i_port, string i_tb, string i_newdevice)
        {
            InitializeComponent();
            try
            {
                // Picks the newest *.log file under .\log by last write time. If the folder is
                // missing or has no .log file, First() throws, log_file stays empty and later
                // WriteLog calls write nothing.
                log_file = new DirectoryInfo(Directory.GetCurrentDirectory() + @"\log").GetFiles("*.log").OrderByDescending(f => f.LastWriteTime).First().FullName;
            }
            catch
            {
                MessageBox.Show("Probleme mit Log-Datei. Bitte Anwendung neustarten!");
            }

            licensee = i_licensee;
            pre_smtp_type = i_smtp_type;
            smtp_server = i_server;
            smtp_user = i_user;
            from_address = i_from;
            smtp_ssltls = i_ssltls;
            smtp_port = i_port;
            order_tb_at_near_empty = i_tb;
            order_new_device = i_newdevice;

            // A non-empty preset SMTP type or a licensee code whose length is not three disables
            // the test button. Then "custom" or a code that is not three characters long selects
            // mode 3. Any other preset selects mode 1, with a masked placeholder in the password
            // box and the password panel disabled. Example: licensee "300" with an empty type
            // selects mode 1 and leaves the test button enabled; licensee "JPBC" (length 4) ends
            // in mode 3.
            if (!(string.IsNullOrEmpty(pre_smtp_type)) || licensee.Length != 3)
            {
                bt_smtp_test.IsEnabled = false;

                if (pre_smtp_type == "custom" || licensee.Length != 3)
                {
                    rb_mailmode3.IsChecked = true;
                }
                else
                {
                    rb_mailmode1.IsChecked = true;
                    pb_smtp_pwd.Password = "********";
                    sp_smtp_pwd.IsEnabled = false;
                }
            }
            else
            {
                rb_mailmode1.IsChecked = true;
            }

            // Codes that are not three characters long, such as "JPBC" or "generic", can never use
            // mode 1, so that radio button is disabled as well as mode 3 being forced.
            if (licensee.Length != 3)
            {
                rb_mailmode1.IsEnabled = false;
                rb_mailmode3.IsChecked = true;
            }

            tb_cust_no.Text = cust_no;
            cb_send_counter.IsChecked = true;
            cb_order_supply.IsChecked = true;
            
            // The checkbox shows the inverse of the stored flag: "1" leaves it unchecked, and any
            // other value, including empty, checks it. ok_click converts back with the same
            // inversion.
            if(order_tb_at_near_empty == "1")
            {
                cb_backup_tb.IsChecked = false;
            }
            else
            {
                cb_backup_tb.IsChecked = true;
            }

            // Only "0", "1" and "2" select an entry; any other value leaves the combo selection
            // unchanged.
            if(order_new_device == "0")
            {
                combo_order_new_device.SelectedIndex = 0;
            }

            if(order_new_device == "1")
            {
                combo_order_new_device.SelectedIndex = 1;
            }

            if(order_new_device == "2")
            {
                combo_order_new_device.SelectedIndex = 2;
            }

            // Proposes a random send time. Next's upper bound is exclusive, so the hour is 7 to 14
            // and the minute 0 to 59, zero-padded by "D2"; for example 9 and 5 give "09:05". The
            // day defaults to 26.
            Random random = new Random();
            tb_time.Text = random.Next(7, 15).ToString("D2") + ":" + random.Next(0, 60).ToString("D2");
            tb_day.Text = "26";

            // Maps the licensee code to the default recipient index for both combos and remembers
            // it in rr_nl_init. ok_click uses it to detect a changed recipient, and
            // rb_mailmode3_unchecked uses it to restore the selection. "generic" maps to index 10,
            // the entry the rest of this class treats as the custom target. An unlisted code
            // leaves both combos untouched and rr_nl_init at 99.
            switch (i_licensee)
            {
                case "100":
                    combo_rr_counter.SelectedIndex = 0;
                    combo_rr_notify.SelectedIndex = 0;
                    rr_nl_init = 0;
                    break;
                case "200":
                    combo_rr_counter.SelectedIndex = 1;
                    combo_rr_notify.SelectedIndex = 1;
                    rr_nl_init = 1;
                    break;
                case "300":
                    combo_rr_counter.SelectedIndex = 2;
                    combo_rr_notify.SelectedIndex = 2;
                    rr_nl_init = 2;
                    break;
                case "400":
                    combo_rr_counter.SelectedIndex = 3;
                    combo_rr_notify.SelectedIndex = 3;
                    rr_nl_init = 3;
                    break;
                case "500":
                    combo_rr_counter.SelectedIndex = 4;
                    combo_rr_notify.SelectedIndex = 4;
                    rr_nl_init = 4;
                    break;
                case "600":
                    combo_rr_counter.SelectedIndex = 5;
                    combo_rr_notify.SelectedIndex = 5;
                    rr_nl_init = 5;
                    break;
                case "700":
                    combo_rr_counter.SelectedIndex = 6;
                    combo_rr_notify.SelectedIndex = 6;
                    rr_nl_init = 6;
                    break;
                case "800":
                    combo_rr_counter.SelectedIndex = 7;
                    combo_rr_notify.SelectedIndex = 7;
                    rr_nl_init = 7;
                    break;
                case "850":
                    combo_rr_counter.SelectedIndex = 8;
                    combo_rr_notify.SelectedIndex = 8;
                    rr_nl_init = 8;
                    break;
                case "JPBC":
                    combo_rr_counter.SelectedIndex = 9;
                    combo_rr_notify.SelectedIndex = 9;
                    rr_nl_init = 9;
                    break;
                case "generic":
                    combo_rr_counter.SelectedIndex = 10;
                    combo_rr_notify.SelectedIndex = 10;
                    rr_nl_init = 10;
                    break;
            }
        }

        private string log_file = "";
        /// <summary>
        /// The fields from here to rr_notify_selected back the *_input properties. They keep these
        /// initial values until a successful OK copies the form into them.
        /// </summary>
        private string mail_mode = "";
        private string cust_no = "";
        private string smtp_pwd = "";
        private string send_counters = "";
        private string cc_report = "";
        private string order_supplies = "";
        private string cc_notify = "";
        /// <summary>
        /// Unlike the other backing fields, these two are seeded by the constructor and then
        /// rewritten by ok_click.
        /// </summary>
        private string order_tb_at_near_empty = "";
        private string order_new_device = "";
        private string task_time = "";
        private string task_day = "";
        private int task_month = 0;
        private string task_rotation = "";
        private string task_add_date = "";
        private string lock_settings = "";
        /// <summary>
        /// 99 lies outside the combo index range and marks "no default recipient". A licensee code
        /// outside the switch leaves it there, so any selection, even none, counts as changed in
        /// ok_click.
        /// </summary>
        private int rr_nl_init = 99;
        private int rr_counter_selected = 99;
        private int rr_notify_selected = 99;
        /// <summary>
        /// Set true only by a completed test send and never reset, so one successful test satisfies
        /// ok_click even if the password is edited afterwards.
        /// </summary>
        private bool smtp_test_success = false;
        private string manual_report = "";
        private string manual_notify = "";
        /// <summary>
        /// Kept between runs of smtp_test, so the address dialog opens with the last address
        /// entered.
        /// </summary>
        private string test_address = "";
        private string licensee = "";
        /// <summary>
        /// Preset SMTP type from the caller; "rr" and "custom" are the values this class tests for.
        /// </summary>
        private string pre_smtp_type = "";
        private string smtp_server = "";
        private string smtp_user = "";
        private string from_address = "";
        private string smtp_ssltls = "";
        private string smtp_port = "";

        /// <summary>
        /// Checks every rule in turn, so one click can show several error boxes, then walks a chain
        /// of questions before copying the form into the fields. A failed rule, a declined question
        /// or a failed or cancelled SMTP test leaves DialogResult unset and the dialog open for
        /// correction.
        /// </summary>
        private void ok_click(object sender, RoutedEventArgs e)
        {
            bool form_input_error = false;

            try
            {
                // At least one feature must be active: counters on, or supplies checked with its
                // panel enabled. In modes where the supply panel is disabled, a still-checked box
                // does not count.
                if (cb_send_counter.IsChecked == false && (cb_order_supply.IsChecked == false || sp_order_supply.IsEnabled == false))
                {
                    form_input_error = true;
                    MessageBox.Show("Es muss mindestens eine Option gewählt werden.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The whole text must be 5 or 6 digits: "12345" passes, while "1234" and "12345a"
                // fail.
                if (!Regex.Match(tb_cust_no.Text, @"^[0-9]{5,6}$").Success)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie eine gültige Kundennummer ein.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (String.IsNullOrEmpty(pb_smtp_pwd.Password) && rb_mailmode1.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Es wurde kein Kennwort für den Telretia-Rotary SMTP-Server angegeben.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (!Regex.Match(tb_to_report.Text, @"^(.*@.*\..*)$").Success && rb_mailmode3.IsChecked == true && cb_send_counter.IsChecked == true && combo_rr_counter.SelectedIndex == 10)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie eine gültige Ziel-Mailadresse ein (Zählerstände).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (!Regex.Match(tb_to_notify.Text, @"^(.*@.*\..*)$").Success && rb_mailmode3.IsChecked == true && cb_order_supply.IsChecked == true && combo_rr_notify.SelectedIndex == 10)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie eine gültige Ziel-Mailadresse ein (Verbrauchsmaterial).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The CC field may stay empty; otherwise it must hold an address.
                if (!Regex.Match(tb_cc_report.Text, @"^((.*@.*\..*)|())$").Success && (rb_mailmode1.IsChecked == true || rb_mailmode3.IsChecked == true) && cb_send_counter.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie eine gültige CC-Mailadresse ein (Zählerstände).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (!Regex.Match(tb_cc_notify.Text, @"^((.*@.*\..*)|())$").Success && (rb_mailmode1.IsChecked == true || rb_mailmode3.IsChecked == true) && cb_order_supply.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie eine gültige CC-Mailadresse ein (Verbrauchsmaterial).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The whole text must be a valid HH:MM.
                if (!Regex.Match(tb_time.Text, @"^(0[0-9]|1[0-9]|2[0-3]):[0-5][0-9]$").Success && cb_send_counter.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie eine gültige Uhrzeit ein (HH:MM).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The whole text must be a day from 01 to 31.
                if (!Regex.Match(tb_day.Text, @"^((0[1-9])|([1-2][0-9])|(3[0-1]))$").Success && cb_send_counter.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie einen gültigen Tag ein (DD).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // An empty additional date is allowed. Otherwise the date must be DD.MM.YYYY with
                // a day from 01, a month from 01 to 12 and a year from 2020 to 2099.
                if (!Regex.Match(tb_add_date.Text, @"^((0[1-9])|([1-2][0-9])|(3[0-1]))\.((0[1-9])|(1[0-2]))\.(20[2-9][0-9])$").Success && !String.IsNullOrEmpty(tb_add_date.Text) && cb_send_counter.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte geben Sie ein gültiges Datum ein (DD.MM.YYYY).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The start month is required unless rotation index 3 is chosen, the same index
                // for which combo_rotation_selection_changed disables the month box.
                if (combo_month.SelectedItem == null && combo_rotation.SelectedIndex != 3 && cb_send_counter.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte wählen Sie einen Start-Monat aus.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (combo_rotation.SelectedItem == null && cb_send_counter.IsChecked == true)
                {
                    form_input_error = true;
                    MessageBox.Show("Bitte wählen Sie einen Turnus aus.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // A throw in any check lands here and is only logged. form_input_error keeps the
                // value reached so far, so the steps below still run.
                WriteLog("setup-assistent window regex-error. exception: " + ex.ToString(), log_file, "ERROR");
            }

            if (!form_input_error)
            {
                bool skip_question = false;

                // Suggests a test only in mode 1, when no test has succeeded yet, the test button
                // is enabled and the SMTP type was not preset to "rr". Answering Yes runs
                // smtp_test synchronously, so its outcome is already in smtp_test_success for the
                // check that follows.
                if (!smtp_test_success && rb_mailmode1.IsChecked == true && bt_smtp_test.IsEnabled && pre_smtp_type != "rr")
                {
                    MessageBoxResult result = MessageBox.Show("Es wird empfohlen, die Verbindung mit dem Telretia-Rotary SMTP-Server zu testen. Möchten Sie dies jetzt tun?", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        smtp_test(sender, e);
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        skip_question = true;
                    }
                }

                // Saving proceeds when a test succeeded, mode 1 is not selected, the test was
                // declined, or mode 1 uses the preset "rr" server. Example: in mode 1 without an
                // "rr" preset, the user answers Yes and the test throws; all four parts are false,
                // and nothing happens.
                if (smtp_test_success || rb_mailmode1.IsChecked == false || skip_question || (pre_smtp_type == "rr" && rb_mailmode1.IsChecked == true))
                {
                    try
                    {
                        // Each question is asked only while the previous ones were answered Yes.
                        // The first No skips the remaining questions and the save.
                        bool user_confirmed = true;

                        if (cb_send_counter.IsChecked == false)
                        {
                            if (MessageBox.Show("Wollen Sie wirklich keine Zählerstände übertragen?", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                user_confirmed = false;
                            }
                        }

                        if (cb_lock_settings.IsChecked == true && user_confirmed == true)
                        {
                            if (MessageBox.Show("Die Option 'Einstellungen für Benutzer sperren' deaktiviert alle sichtbaren Einstellungen im UI, um bewusste oder unbewusste Änderungen durch den Endnutzer zu verhindern.\r\n\r\nDiese Sperrung kann im Tab 'Informationen/Extras' mit der Tastenkombination 'AltGr + L' aus- oder wieder eingeschaltet werden. Sind Sie wirklich sicher?", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                user_confirmed = false;
                            }
                        }

                        // A recipient counts as changed when it differs from the licensee default
                        // in rr_nl_init, and the supply recipient only counts while its panel is
                        // enabled. Example: licensee "200" sets the default to 1, so picking index
                        // 3 for counters triggers the question.
                        if ((combo_rr_counter.SelectedIndex != rr_nl_init || (combo_rr_notify.SelectedIndex != rr_nl_init && sp_rr_notify.IsEnabled)) && user_confirmed == true)
                        {
                            if (MessageBox.Show("Der Empfänger für Zählerstände und/oder Verbrauchsmaterial wurde geändert. Sind Sie wirklich sicher?\r\n\r\nBitte beachten Sie, dass in diesem Fall die Sammel-Kundennummer verwendet werden sollte, damit Verbrauchsmaterial-Meldungen korrekt zugeordnet werden können. Im Idealfall sollte die korrekte Stammhaus-Kundennummer unter 'Zusätzliche Bezeichnung' angegeben werden.", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                user_confirmed = false;
                            }
                        }

                        if (user_confirmed == true)
                        {
                            // Each checked button overwrites mail_mode, so with none checked it
                            // keeps its previous value.
                            if (rb_mailmode0.IsChecked == true)
                            {
                                mail_mode = "0";
                            }

                            if (rb_mailmode1.IsChecked == true)
                            {
                                mail_mode = "1";
                            }

                            if (rb_mailmode2.IsChecked == true)
                            {
                                mail_mode = "2";
                            }

                            if (rb_mailmode3.IsChecked == true)
                            {
                                mail_mode = "3";
                            }

                            cust_no = tb_cust_no.Text;

                            if (cb_send_counter.IsChecked == true)
                            {
                                send_counters = "1";
                            }
                            else
                            {
                                send_counters = "0";
                            }

                            cc_report = tb_cc_report.Text;

                            // Supply ordering is saved as "1" only in modes 1 and 3. Otherwise the
                            // notify index and CC address are not copied and keep their earlier
                            // values, 99 and empty on first use.
                            if (cb_order_supply.IsChecked == true && (rb_mailmode1.IsChecked == true || rb_mailmode3.IsChecked == true))
                            {
                                order_supplies = "1";
                                rr_notify_selected = combo_rr_notify.SelectedIndex;
                                cc_notify = tb_cc_notify.Text;
                            }
                            else
                            {
                                order_supplies = "0";
                            }

                            // Inverse of the constructor mapping: checked stores "0", unchecked
                            // stores "1".
                            if (cb_backup_tb.IsChecked == true)
                            {
                                order_tb_at_near_empty = "0";
                            }
                            else
                            {
                                order_tb_at_near_empty = "1";
                            }

                            if (combo_order_new_device.SelectedIndex == 0)
                            {
                                order_new_device = "0";
                            }

                            if (combo_order_new_device.SelectedIndex == 1)
                            {
                                order_new_device = "1";
                            }

                            if (combo_order_new_device.SelectedIndex == 2)
                            {
                                order_new_device = "2";
                            }

                            // Manual addresses are copied only while the custom target is
                            // selected; otherwise the field keeps its previous value.
                            if (combo_rr_counter.SelectedIndex == 10)
                            {
                                manual_report = tb_to_report.Text;
                            }

                            if (combo_rr_notify.SelectedIndex == 10)
                            {
                                manual_notify = tb_to_notify.Text;
                            }

                            // The password is copied in every mode, including the masked
                            // placeholder the constructor puts in the box for a preset server.
                            smtp_pwd = pb_smtp_pwd.Password;
                            task_time = tb_time.Text;
                            task_day = tb_day.Text;
                            task_add_date = tb_add_date.Text;
                            // Converts the zero-based month index to 1 to 12; for example, the
                            // first entry gives 1. With no month selected, as allowed for rotation
                            // index 3, SelectedIndex is -1 and the month becomes 0.
                            task_month = int.Parse(combo_month.SelectedIndex.ToString()) + 1;
                            // The rotation is stored as its index text, for example "3" for the
                            // entry that needs no month.
                            task_rotation = combo_rotation.SelectedIndex.ToString();

                            if (cb_lock_settings.IsChecked == true)
                            {
                                lock_settings = "1";
                            }
                            else
                            {
                                lock_settings = "0";
                            }

                            rr_counter_selected = combo_rr_counter.SelectedIndex;

                            if (rb_mailmode3.IsChecked == true)
                            {
                                MessageBox.Show("Bitte konfigurieren und prüfen Sie den SMTP-Server im Hauptfenster unter 'Einstellungen', um die korrekte Funktion der Software zu gewährleisten.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                            }

                            WriteLog("setup-assistent window completed - passing variables to main window function.", log_file, "INFO");

                            // Setting DialogResult to true ends a dialog shown with ShowDialog and
                            // reports success; the captured values stay readable through the
                            // *_input properties.
                            DialogResult = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception while saving happens before DialogResult is set, so the
                        // dialog stays open after the error is logged.
                        WriteLog("setup-assistent window error. exception: " + ex.ToString(), log_file, "ERROR");
                    }
                }
            }
        }

        /// <summary>
        /// Mode 1 with a preset "rr" server shows the password panel but locks it and the test
        /// button, matching the constructor's placeholder password. Otherwise the password can be
        /// typed and tested. The supply sub-panels are enabled only while supplies are checked.
        /// </summary>
        private void rb_mailmode1_checked(object sender, RoutedEventArgs e)
        {
            if (pre_smtp_type != "rr")
            {
                bt_smtp_test.IsEnabled = true;
                sp_smtp_pwd.Visibility = Visibility.Visible;
                sp_smtp_pwd.IsEnabled = true;
            }
            else
            {
                sp_smtp_pwd.Visibility = Visibility.Visible;
                sp_smtp_pwd.IsEnabled = false;
                bt_smtp_test.IsEnabled = false;
            }

            sp_ccreport.IsEnabled = true;
            sp_order_supply.IsEnabled = true;
            sp_rr_counter.IsEnabled = true;

            if (cb_order_supply.IsChecked == true)
            {
                sp_ccnotify.IsEnabled = true;
                sp_backup_tb.IsEnabled = true;
                sp_order_new_device.IsEnabled = true;
                sp_rr_notify.IsEnabled = true;
            }
        }

        /// <summary>
        /// Appends the custom-target entry to both recipient combos each time mode 3 is checked.
        /// rb_mailmode3_unchecked removes it again at index 10, so the indexes only line up when
        /// each combo holds ten entries before the append.
        /// </summary>
        private void rb_mailmode3_checked(object sender, RoutedEventArgs e)
        {
            sp_smtp_pwd.IsEnabled = false;
            sp_smtp_pwd.Visibility = Visibility.Collapsed;
            bt_smtp_test.IsEnabled = false;
            sp_ccreport.IsEnabled = true;
            sp_smtp_pwd.IsEnabled = false;
            sp_order_supply.IsEnabled = true;
            sp_rr_counter.IsEnabled = true;

            if (cb_order_supply.IsChecked == true)
            {
                sp_ccnotify.IsEnabled = true;
                sp_backup_tb.IsEnabled = true;
                sp_order_new_device.IsEnabled = true;
                sp_rr_notify.IsEnabled = true;
            }

            combo_rr_counter.Items.Add("Benutzerdefiniertes Ziel");
            combo_rr_notify.Items.Add("Benutzerdefiniertes Ziel");
        }

        private void rb_mailmode3_unchecked(object sender, RoutedEventArgs e)
        {
            // Any exception, such as RemoveAt on a combo with fewer than eleven items, is
            // swallowed without logging.
            try
            {
                // The selection moves back to the licensee default before the entry is removed, so
                // it never points at the removed item.
                if (combo_rr_counter.SelectedIndex == 10)
                {
                    combo_rr_counter.SelectedIndex = rr_nl_init;
                    sp_toreport.Visibility = Visibility.Collapsed;
                }

                combo_rr_counter.Items.RemoveAt(10);

                if (combo_rr_notify.SelectedIndex == 10)
                {
                    combo_rr_notify.SelectedIndex = rr_nl_init;
                    sp_tonotify.Visibility = Visibility.Collapsed;
                }

                combo_rr_notify.Items.RemoveAt(10);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Turns off supply ordering: the box is unchecked and its dependent panels are disabled
        /// directly here, along with the password, CC and test controls. Counter panels are left as
        /// they are, so ok_click then requires counter sending.
        /// </summary>
        private void rb_mailmode02_checked(object sender, RoutedEventArgs e)
        {
            sp_smtp_pwd.IsEnabled = false;
            bt_smtp_test.IsEnabled = false;
            sp_ccreport.IsEnabled = false;
            sp_smtp_pwd.IsEnabled = false;
            sp_smtp_pwd.Visibility = Visibility.Collapsed;
            sp_order_supply.IsEnabled = false;
            cb_order_supply.IsChecked = false;
            sp_ccnotify.IsEnabled = false;
            sp_backup_tb.IsEnabled = false;
            sp_order_new_device.IsEnabled = false;
            sp_rr_notify.IsEnabled = false;
        }

        /// <summary>
        /// Enables or disables every supply sub-panel, including the custom notify target, to
        /// follow the checkbox.
        /// </summary>
        private void cb_order_supplies_clicked(object sender, RoutedEventArgs e)
        {
            if (cb_order_supply.IsChecked == true)
            {
                sp_ccnotify.IsEnabled = true;
                sp_backup_tb.IsEnabled = true;
                sp_order_new_device.IsEnabled = true;
                sp_rr_notify.IsEnabled = true;
                sp_tonotify.IsEnabled = true;
            }
            else
            {
                sp_ccnotify.IsEnabled = false;
                sp_backup_tb.IsEnabled = false;
                sp_order_new_device.IsEnabled = false;
                sp_rr_notify.IsEnabled = false;
                sp_tonotify.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disabling the counter panels does not clear their values; ok_click skips the schedule
        /// checks when counters are off.
        /// </summary>
        private void cb_send_counters_clicked(object sender, RoutedEventArgs e)
        {
            if (cb_send_counter.IsChecked == true)
            {
                sp_counter_dest.IsEnabled = true;
                sp_counter_sched.IsEnabled = true;
            } else
            {
                sp_counter_dest.IsEnabled = false;
                sp_counter_sched.IsEnabled = false;
            }
        }

        private void combo_rotation_selection_changed(object sender, SelectionChangedEventArgs e)
        {
            if (combo_rotation.SelectedIndex == 3)
            {
                combo_month.IsEnabled = false;
            }
            else
            {
                combo_month.IsEnabled = true;
            }
        }

        /// <summary>
        /// Index 10 is the custom target, so its address panel is shown and enabled. Any other
        /// choice only collapses the panel and leaves its enabled state as it was.
        /// </summary>
        private void combo_counter_changed(object sender, SelectionChangedEventArgs e)
        {
            if (combo_rr_counter.SelectedIndex == 10)
            {
                sp_toreport.Visibility = Visibility.Visible;
                sp_toreport.IsEnabled = true;
            }
            else
            {
                sp_toreport.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The notify target panel is enabled only while supplies are ordered, so choosing the
        /// custom target with supplies off shows the panel disabled.
        /// </summary>
        private void combo_notify_changed(object sender, SelectionChangedEventArgs e)
        {
            if (combo_rr_notify.SelectedIndex == 10)
            {
                sp_tonotify.Visibility = Visibility.Visible;

                if (cb_order_supply.IsChecked == true)
                {
                    sp_tonotify.IsEnabled = true;
                }
            }
            else
            {
                sp_tonotify.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Asks for a target address in the SmtpTest dialog, prefilled with the last one, and sends
        /// a single test mail only when that dialog returns true. Server, port, user, sender and
        /// encryption come from the constructor presets; only the password is read from the form.
        /// </summary>
        private void smtp_test(object sender, RoutedEventArgs e)
        {
            try
            {
                bool input_clicked = false;
                SmtpTest smtp_test_window = new SmtpTest(test_address);

                if (smtp_test_window.ShowDialog() == true)
                {
                    test_address = smtp_test_window.user_input;
                    input_clicked = true;
                }

                if (input_clicked)
                {
                    MimeMessage mimeMessage = new MimeMessage();

                    mimeMessage.From.Add(new MailboxAddress("Telretia-Rotary SmartCount PRO", from_address));
                    mimeMessage.To.Add(new MailboxAddress("", test_address));
                    mimeMessage.Subject = "Telretia-Rotary Test E-Mail";
                    mimeMessage.Body = new BodyBuilder() { HtmlBody = "Wenn Sie diese Nachricht empfangen haben, ist der SMTP-Test von Telretia-Rotary SmartCount PRO erfolgreich gewesen."}.ToMessageBody();

                    using (SmtpClient smtpClient = new SmtpClient())
                    {
                        // Numbers outside 0 to 3 keep Auto. A non-numeric encryption setting or
                        // port throws FormatException, which the catch below reports like any send
                        // error.
                        SecureSocketOptions ssl_tls = SecureSocketOptions.Auto;

                        switch (int.Parse(smtp_ssltls))
                        {
                            case 0:
                                ssl_tls = SecureSocketOptions.None;
                                break;

                            case 1:
                                ssl_tls = SecureSocketOptions.Auto;
                                break;

                            case 2:
                                ssl_tls = SecureSocketOptions.StartTls;
                                break;

                            case 3:
                                ssl_tls = SecureSocketOptions.SslOnConnect;
                                break;
                        }

                        smtpClient.Connect(smtp_server, int.Parse(smtp_port), ssl_tls);
                        smtpClient.Authenticate(smtp_user, pb_smtp_pwd.Password);

                        smtpClient.Send(mimeMessage);
                        smtpClient.Disconnect(true);

                        // Reached only after Send and Disconnect both return, so a rejected login
                        // or send leaves the flag unchanged.
                        smtp_test_success = true;

                        WriteLog("smtp-setup-testmail is sent successfully.", log_file, "INFO");
                        MessageBox.Show("Die Test-Mail wurde erfolgreich versendet!", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and shown here, unlike the full ToString
                // used in ok_click.
                WriteLog("error sending smtp-setup-testmail. exception: " + ex.Message, log_file, "ERROR");
                MessageBox.Show("Fehler beim Senden der Test-Mail:\r\n\r\n" + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Runs after success, cancel or error alike, so the test button ends up enabled and
            // relabelled whatever state it had before.
            bt_smtp_test.IsEnabled = true;
            bt_smtp_test.Content = "SMTP-Test";
        }

        /// <summary>
        /// Appends one line, for example "2024-01-31 09.05.00: INFO - text". An empty log_file
        /// (no log found when the dialog opened) writes nothing.
        /// </summary>
        public static void WriteLog(string str_log, string log_file, string log_level)
        {
            if (string.IsNullOrEmpty(log_file))
            {
                return;
            }
            FileInfo logFileInfo = new FileInfo(log_file);
            DirectoryInfo logDirInfo = new DirectoryInfo(logFileInfo.DirectoryName);

            // FileMode.Append creates a missing file but not a missing folder, so the folder is
            // created first. Each call opens and closes the file, so every line is flushed at
            // once.
            if (!logDirInfo.Exists)
                logDirInfo.Create();

            using (FileStream fileStream = new FileStream(log_file, FileMode.Append))
            {
                using (StreamWriter log = new StreamWriter(fileStream))
                {
                    // The timestamp uses local time.
                    log.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ": " + log_level + " - " + str_log);
                }
            }
        }

        /// <summary>
        /// These read-only properties expose the values ok_click stored. Before a successful OK
        /// they return the initial field values: empty text for strings, 0 for the month and 99 for
        /// both recipient indexes.
        /// </summary>
        public string mail_mode_input
        {
            get { return mail_mode; }
        }

        public string cust_no_input
        {
            get { return cust_no; }
        }

        public string smtp_pwd_input
        {
            get { return smtp_pwd; }
        }

        public string send_counters_input
        {
            get { return send_counters; }
        }

        public string cc_report_input
        {
            get { return cc_report; }
        }

        public string manual_report_input
        {
            get { return manual_report; }
        }

        public string order_supplies_input
        {
            get { return order_supplies; }
        }

        public string cc_notify_input
        {
            get { return cc_notify; }
        }

        public string manual_notify_input
        {
            get { return manual_notify; }
        }

        public string order_tb_at_near_empty_input
        {
            get { return order_tb_at_near_empty; }
        }

        public string order_new_device_input
        {
            get { return order_new_device; }
        }

        public string task_time_input
        {
            get { return task_time; }
        }

        public string task_day_input
        {
            get { return task_day; }
        }

        public int task_month_input
        {
            get { return task_month; }
        }

        public string task_rotation_input
        {
            get { return task_rotation; }
        }

        public string task_add_input
        {
            get { return task_add_date; }
        }

        public string lock_settings_input
        {
            get { return lock_settings; }
        }

        public int rr_counter_input
        {
            get { return rr_counter_selected; }
        }

        /// <summary>
        /// Stays 99, or an earlier value, when supplies were not ordered, because ok_click copies
        /// it only in modes 1 and 3 with supplies checked.
        /// </summary>
        public int rr_notify_input
        {
            get { return rr_notify_selected; }
        }
    }
}
