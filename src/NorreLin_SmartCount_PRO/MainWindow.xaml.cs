/*
 * Builds and drives the main window. The constructor sets up paths and lays the config over
 * defaults. It finds the local IPv4 subnet, derives the licence state from app_key and fills the
 * controls. It then hands a command-line start to the worker or run_scheduler, or queues the
 * startup messages. fill_settings copies config fields into controls and write_settings copies
 * them back and saves through update_config, while edits only enable the save bar. The device list
 * and detail view read the .rdb files in the database folder. task_due decides from a .tsk file's
 * key=value lines whether a scheduled run is pending.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using MimeKit;

namespace NorreLin_SmartCount_PRO
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Order matters here. Paths come before read_config and the first WriteLog. The licence
        /// state comes before apply_lock_settings and the create-task button. The controls are
        /// filled before a command-line start hands work to the worker.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Cancellation must be enabled before any CancelAsync call on this worker. Both
            // handlers are attached before either RunWorkerAsync further down.
            main_worker.WorkerSupportsCancellation = true;
            main_worker.DoWork += main_worker_DoWork;
            main_worker.RunWorkerCompleted += main_worker_RunWorkerCompleted;

            // The dialogs read .\tasks and .\log, and the Windows task entries start the exe in
            // its own folder, so every path hangs off the program folder.
            prg_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            exe_file = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            Directory.SetCurrentDirectory(prg_path);
            // ToString(3) keeps major.minor.build, for example 2.4.1 for assembly version 2.4.1.0.
            // This text goes into the log line and the version labels.
            prg_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            log_dir = prg_path + "\\log";
            // One log file per calendar day, named by the current date in yyyy-MM-dd form. A
            // process that runs past midnight keeps writing to the file of its start day.
            log_file = log_dir + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            task_dir = prg_path + "\\tasks";
            db_dir = prg_path + "\\database";
            db_dept_dir = db_dir + "\\department_counter";
            rep_dir = prg_path + "\\reports";
            eml_dir = prg_path + "\\eml";
            temp_dir = prg_path + "\\temp";
            smtp_retry_dir = prg_path + "\\smtp_retry";
            config_file = prg_path + "\\config.ini";
            scheduler_beacon = temp_dir + "\\scheduler_beacon";
            licensee = "";
            test_address = "";
            // The Core build of PDFsharp takes "Courier" of the reports from C:\Windows\Fonts.
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;

            // Defaults first, so a key missing from an older config file keeps its default. The
            // setup leaves an empty config.ini that carries the users' rights.
            bool first_start = !File.Exists(config_file) || new FileInfo(config_file).Length == 0;
            // These three get a value here because set_default_config leaves them untouched. They
            // therefore still have a value when config.ini is empty or lacks them, and read_config
            // may overwrite them.
            app_key = "";
            scheduler_active = "0";
            scheduler_activated = "";
            set_default_config();
            if (!first_start)
            {
                read_config();
            }
            LogMaintenance();
            WriteLog("application started (version " + prg_version + ").", log_file, "INFO");

            // The automatic scan mode scans the subnet of this machine's IPv4 address.
            foreach (NetworkInterface net_if in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.GetIPProperties().GatewayAddresses.Any()))
            {
                // Only interfaces that are up and have a gateway are considered. The first one
                // with an IPv4 address wins, so with several networks the order of
                // GetAllNetworkInterfaces decides. With none, auto_netaddress stays null and
                // auto_netmask stays 0.
                UnicastIPAddressInformation ip_info = net_if.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if (ip_info != null)
                {
                    // PrefixLength is the CIDR length, for example 24 for 255.255.255.0.
                    // scanmode_changed shows it after the slash.
                    auto_netmask = ip_info.PrefixLength;
                    auto_netaddress = get_netaddress(ip_info.Address, auto_netmask);
                    break;
                }
            }

            // licence state from app_key: "<who>#<dd-MM-yyyy>#<token>", encrypted for this machine
            if (string.IsNullOrEmpty(app_key))
            {
                // Any failure below lands in the catch and leaves the mode UNLICENSED. That covers
                // splitting, hex conversion, Decrypt, a missing part or a date in the wrong form.
                create_demo_key();
            }
            try
            {
                // app_key is in BitConverter.ToString form: two hex digits per byte, joined by
                // '-'. Each pair is turned back into a byte before Decrypt, and the plain text is
                // split on '#'.
                string[] key_parts = Decrypt(app_key.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray()).Split('#');
                // If there are fewer than two parts, or the date is not exactly dd-MM-yyyy, this
                // throws into the catch.
                DateTime key_date = DateTime.ParseExact(key_parts[1], "dd-MM-yyyy", CultureInfo.InvariantCulture);
                if (key_parts[0] == "DEMO")
                {
                    activation_mode = "DEMO";
                    // Days truncates toward zero, so an end date 2.7 days away shows 2. After the
                    // end date the count turns negative, while activation_mode stays DEMO.
                    demo_span = (key_date - DateTime.Now).Days;
                    lb_lic_status.Text = "Demo-Modus (Verbleibende Tage: " + demo_span.ToString() + ")";
                    lb_demo_status.Content = "Demo-Modus";
                }
                else
                {
                    licensee = key_parts[0];
                    // A licensed entry must have a third part. Without one, this index throws into
                    // the catch after licensee has already been set.
                    lic_numbers = key_parts[2];
                    // key_date is midnight of the end day and is compared with today's date, so
                    // the licence holds through the whole end day.
                    activation_mode = (key_date >= DateTime.Today) ? "LICENSED" : "UNLICENSED";
                    lb_lic_status.Text = "Lizenziert für " + licensee + " bis " + key_date.ToString("dd.MM.yyyy");
                }
            }
            catch (Exception ex)
            {
                activation_mode = "UNLICENSED";
                WriteLog("app_key could not be read. exception: " + ex.ToString(), log_file, "ERROR");
            }
            // Also reached from the catch, so an unreadable key gets the same labels as an expired
            // one.
            if (activation_mode == "UNLICENSED")
            {
                lb_lic_status.Text = "Keine gültige Lizenz vorhanden.";
                lb_demo_status.Content = "Keine gültige Lizenz - Aufgaben können nicht ausgeführt werden.";
            }
            WriteLog("activation mode: " + activation_mode, log_file, "INFO");
            lb_lic_version.Content = prod_name + " - Version " + prg_version;
            lb_version.Content = "Version " + prg_version;

            fill_settings();
            // Runs after activation_mode is known, because the add button depends on LICENSED. It
            // also runs after fill_settings, whose values it does not change.
            apply_lock_settings();
            bt_create_task.IsEnabled = activation_mode == "LICENSED";
            update_device_list("", "");
            update_task_list();

            // Arguments come from the Windows task entries that write_schtask registers.
            string[] args = Environment.GetCommandLineArgs();
            // Only a first argument that starts with '-' counts. "-scheduler" runs due tasks. Any
            // other such argument names a task with the dash removed, so "-Monthly_Report" starts
            // the worker with "Monthly_Report".
            if (args.Length > 1 && args[1].StartsWith("-"))
            {
                // Automated starts resend queued mails first. This runs synchronously on the UI
                // thread before any scan or report work begins.
                retry_queued_mails();
                if (args[1] == "-scheduler")
                {
                    run_scheduler();
                }
                else
                {
                    WriteLog("started by task entry: " + args[1], log_file, "INFO");
                    main_worker.RunWorkerAsync(args[1].Substring(1));
                }
            }
            else
            {
                // write_schtask stamps scheduler_activated; the first "-scheduler" run comes up to
                // 10 minutes after the registration, so a young stamp counts like a beacon.
                DateTime activated;
                // The stamp must match dd.MM.yyyy HH:mm in the current culture. An empty or
                // malformed stamp counts as not recent.
                bool recently_activated = DateTime.TryParseExact(scheduler_activated, "dd.MM.yyyy HH:mm", CultureInfo.CurrentCulture, DateTimeStyles.None, out activated)
                    && (DateTime.Now - activated).TotalDays <= 1;
                // Suppose the scheduler is on with active schedule tasks and was activated three
                // days ago. A beacon last written two days ago gives the warning; one written an
                // hour ago does not.
                throw_scheduler_warning = scheduler_active == "1" && flag_active_schedule_tasks && !recently_activated
                    && (!File.Exists(scheduler_beacon) || (DateTime.Now - File.GetLastWriteTime(scheduler_beacon)).TotalDays > 1);
                // Queued at ApplicationIdle so the message box and setup assistant come up only
                // after the dispatcher has finished the window's pending startup work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new delegate_startup_messagebox(() =>
                {
                    startup_messagebox();
                    if (first_start)
                    {
                        setup_assistent();
                    }
                }));
            }
        }

        /// <summary>
        /// lock_settings "1" locks the settings and the advanced settings. Add, delete and web page
        /// then follow as stop_worker decides them.
        /// </summary>
        private void apply_lock_settings()
        {
            bool unlocked = lock_settings != "1";
            grid_settings.IsEnabled = unlocked;
            sv_advanced_settings.IsEnabled = unlocked;
            lb_lock_settings.Visibility = unlocked ? Visibility.Collapsed : Visibility.Visible;
            // Adding needs both a licence and unlocked settings.
            bt_add_device.IsEnabled = activation_mode == "LICENSED" && unlocked;
            // Derived from bt_add_device.IsEnabled, so this line must come after the previous one.
            // It also needs a selected device.
            bt_delete_device.IsEnabled = bt_add_device.IsEnabled && lv_devicelist.SelectedItems.Count > 0;
            bt_open_webui.IsEnabled = bt_delete_device.IsEnabled;
        }

        /// <summary>
        /// AltGr + L (Ctrl + Alt to WPF) on the Information tab switches the settings lock, as the
        /// setup assistant tells the user.
        /// </summary>
        private void toggle_lock_settings(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so the
            // L of AltGr + L arrives there.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // The modifiers must be exactly Ctrl and Alt. An extra Shift, or the same keys on
            // another tab, does nothing.
            if (key != Key.L || Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Alt) || window_tabcontrol.SelectedItem != tab_extras)
            {
                return;
            }
            // Marked handled so the key press goes no further once it has switched the lock.
            e.Handled = true;
            // Any value other than "1" counts as unlocked, so it toggles to "1".
            lock_settings = lock_settings == "1" ? "0" : "1";
            update_config();
            apply_lock_settings();
            WriteLog("settings lock switched by AltGr + L: lock_settings=" + lock_settings, log_file, "INFO");
        }

        /// <summary>
        /// The settings of a first start; clearing the settings returns to them. app_key and the
        /// scheduler state belong to the machine, not to the settings, and are left alone.
        /// </summary>
        private void set_default_config()
        {
            // All values are strings as config.ini stores them. "0" and "1" are flags, and the
            // combo values are SelectedIndex numbers, as write_settings writes them.
            lock_settings = "0";
            limit_logfiles = "30";
            limit_db_filesize = "1024";
            cust_no = "";
            ks_target = "";
            add_desc = "";
            dept_mode = "0";
            highlight_old_mfps = "7";
            db_maint = "180";
            scan_mode = "1";
            custom_scan_list = "";
            override_dnsname = "";
            sort_report = "2";
            sort_report_dir = "0";
            community = "public";
            retry = "1";
            timeout = "500";
            notifications = "0";
            notify_address = "";
            notify_cc = "";
            notify_level_k = "10";
            notify_level_cmy = "10";
            notify_level_other = "10";
            notify_tolerance_k_tb = "10";
            notify_tolerance_cmy_drum = "10";
            order_tb_at_near_empty = "0";
            activate_order_new_mfp = "0";
            notify_remark = "";
            from_address = "";
            smtp_server = "";
            smtp_port = "587";
            smtp_ssltls = "1";
            smtp_user = "";
            smtp_pwd = "";
        }

        /// <summary>
        /// Fills the settings controls from the config fields. The change events this raises are
        /// no user changes, so the save bar is disabled at the end.
        /// </summary>
        private void fill_settings()
        {
            tb_cust_no.Text = cust_no;
            tb_add_desc.Text = add_desc;
            cb_dept_output.IsChecked = dept_mode == "1";
            cb_notifications.IsChecked = notifications == "1";
            // Called directly so the address panels match the check state even when setting
            // IsChecked raised no change event.
            notifications_changed(null, null);
            tb_notify_address.Text = notify_address;
            tb_notify_cc.Text = notify_cc;
            tb_from_mail.Text = from_address;
            tb_smtp_server.Text = smtp_server;
            tb_smtp_port.Text = smtp_port;
            combo_smtp_ssltls.SelectedIndex = combo_index(smtp_ssltls);
            tb_smtp_user.Text = smtp_user;
            // A stored password is never shown, only the mask. write_settings treats an unchanged
            // mask as "keep the stored value".
            tb_smtp_pass.Password = string.IsNullOrEmpty(smtp_pwd) ? "" : "********";
            bt_scanmode.IsChecked = scan_mode == "2";
            scanmode_changed(null, null);
            lv_iplist.Items.Clear();
            // Entries are "range#group" joined by ';', for example "A#Office;B". The filter drops
            // the single empty piece of an empty list. An entry without '#' gets an empty group.
            foreach (string entry in custom_scan_list.Split(';').Where(entry => entry != ""))
            {
                lv_iplist.Items.Add(new iplist_item() { col_iprange = entry.Split('#')[0], col_group = entry.Contains('#') ? entry.Split('#')[1] : "" });
            }
            bt_scheduler.IsChecked = scheduler_active == "1";
            tb_community.Text = community;
            tb_retry.Text = retry;
            tb_timeout.Text = timeout;
            tb_highlight_old.Text = highlight_old_mfps;
            tb_db_maint.Text = db_maint;
            tb_limit_db_filesize.Text = limit_db_filesize;
            tb_limit_logfiles.Text = limit_logfiles;
            combo_sort_report.SelectedIndex = combo_index(sort_report);
            combo_sort_report_dir.SelectedIndex = combo_index(sort_report_dir);
            tb_override_dnsname.Text = override_dnsname;
            tb_notify_level_k.Text = notify_level_k;
            tb_notify_level_cmy.Text = notify_level_cmy;
            tb_notify_level_other.Text = notify_level_other;
            tb_notify_tolerance_k_tb.Text = notify_tolerance_k_tb;
            tb_notify_tolerance_cmy_drum.Text = notify_tolerance_cmy_drum;
            cb_order_tb_at_near_empty.IsChecked = order_tb_at_near_empty == "1";
            combo_activate_order_new_mfp.SelectedIndex = combo_index(activate_order_new_mfp);
            tb_notify_remark.Text = notify_remark;
            sp_maincontrol_bt.IsEnabled = false;
        }

        /// <summary>
        /// Non-numeric config text maps to -1, which leaves the ComboBox without a selection.
        /// write_settings then stores "-1" back.
        /// </summary>
        private static int combo_index(string config_value)
        {
            int index;
            return int.TryParse(config_value, out index) ? index : -1;
        }

        public void write_settings(object sender, RoutedEventArgs e)
        {
            cust_no = tb_cust_no.Text;
            add_desc = tb_add_desc.Text;
            dept_mode = cb_dept_output.IsChecked == true ? "1" : "0";
            notifications = cb_notifications.IsChecked == true ? "1" : "0";
            notify_address = tb_notify_address.Text;
            notify_cc = tb_notify_cc.Text;
            from_address = tb_from_mail.Text;
            smtp_server = tb_smtp_server.Text;
            smtp_port = tb_smtp_port.Text;
            // Combo choices are stored as their index, the reverse of combo_index.
            smtp_ssltls = combo_smtp_ssltls.SelectedIndex.ToString();
            smtp_user = tb_smtp_user.Text;
            // The mask stands for the stored password; anything else is a new one (or none).
            if (tb_smtp_pass.Password != "********")
            {
                // The encrypted bytes are written as hyphenated hex, the same form the constructor
                // parses for app_key.
                smtp_pwd = string.IsNullOrEmpty(tb_smtp_pass.Password) ? "" : BitConverter.ToString(Encrypt(tb_smtp_pass.Password));
                // Showing the mask again means a second save sees "********" and does not encrypt
                // the password again.
                tb_smtp_pass.Password = string.IsNullOrEmpty(smtp_pwd) ? "" : "********";
            }
            scan_mode = bt_scanmode.IsChecked == true ? "2" : "1";
            // Every item gets a '#', even with an empty group. fill_settings reads "range#" back
            // with an empty group.
            custom_scan_list = string.Join(";", lv_iplist.Items.Cast<iplist_item>().Select(item => item.col_iprange + "#" + item.col_group));
            community = tb_community.Text;
            retry = tb_retry.Text;
            timeout = tb_timeout.Text;
            highlight_old_mfps = tb_highlight_old.Text;
            db_maint = tb_db_maint.Text;
            limit_db_filesize = tb_limit_db_filesize.Text;
            limit_logfiles = tb_limit_logfiles.Text;
            sort_report = combo_sort_report.SelectedIndex.ToString();
            sort_report_dir = combo_sort_report_dir.SelectedIndex.ToString();
            override_dnsname = tb_override_dnsname.Text;
            notify_level_k = tb_notify_level_k.Text;
            notify_level_cmy = tb_notify_level_cmy.Text;
            notify_level_other = tb_notify_level_other.Text;
            notify_tolerance_k_tb = tb_notify_tolerance_k_tb.Text;
            notify_tolerance_cmy_drum = tb_notify_tolerance_cmy_drum.Text;
            order_tb_at_near_empty = cb_order_tb_at_near_empty.IsChecked == true ? "1" : "0";
            activate_order_new_mfp = combo_activate_order_new_mfp.SelectedIndex.ToString();
            notify_remark = tb_notify_remark.Text;

            // update_config also writes the order state of each device while the flag is set.
            update_config();
            // Cleared after saving, so the next save does not rewrite device files unless an order
            // box is clicked again.
            flag_update_db_files = false;
            sp_maincontrol_bt.IsEnabled = false;
        }

        private void settings_changed(object sender, RoutedEventArgs e)
        {
            sp_maincontrol_bt.IsEnabled = true;
        }

        private void cancel_settings(object sender, RoutedEventArgs e)
        {
            fill_settings();
            flag_update_db_files = false;
            // Reloading the list from the files drops order checkbox changes that lived only in
            // the list items.
            update_device_list("", "");
        }

        private void notifications_changed(object sender, RoutedEventArgs e)
        {
            Visibility notify_visibility = cb_notifications.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            sp_notify_address.Visibility = notify_visibility;
            sp_notify_cc.Visibility = notify_visibility;
            // Also called by fill_settings, which disables the bar again at its end.
            sp_maincontrol_bt.IsEnabled = true;
        }

        /// <summary>
        /// Pressed is scan mode "2" (own IP list), released mode "1" (the local subnet).
        /// </summary>
        private void scanmode_changed(object sender, RoutedEventArgs e)
        {
            sp_iplist.IsEnabled = bt_scanmode.IsChecked == true;
            // If no suitable interface was found, the automatic text shows an empty address and
            // "/0".
            bt_scanmode.Content = bt_scanmode.IsChecked == true ? "Eigene IP-Liste durchsuchen" : "Automatik: lokales Subnetz " + auto_netaddress + "/" + auto_netmask.ToString();
            sp_maincontrol_bt.IsEnabled = true;
        }

        private void iplist_add(object sender, RoutedEventArgs e)
        {
            EditRange edit_range = new EditRange("", "") { Owner = this };
            if (edit_range.ShowDialog() == true)
            {
                lv_iplist.Items.Add(new iplist_item() { col_iprange = edit_range.range_input, col_group = edit_range.group_input });
                sp_maincontrol_bt.IsEnabled = true;
            }
        }

        private void iplist_edit(object sender, RoutedEventArgs e)
        {
            iplist_item item = lv_iplist.SelectedItem as iplist_item;
            if (item == null)
            {
                return;
            }
            EditRange edit_range = new EditRange(item.col_iprange, item.col_group) { Owner = this };
            if (edit_range.ShowDialog() == true)
            {
                lv_iplist.Items[lv_iplist.SelectedIndex] = new iplist_item() { col_iprange = edit_range.range_input, col_group = edit_range.group_input };
                sp_maincontrol_bt.IsEnabled = true;
            }
        }

        private void iplist_remove(object sender, RoutedEventArgs e)
        {
            if (lv_iplist.SelectedItem != null)
            {
                lv_iplist.Items.Remove(lv_iplist.SelectedItem);
                sp_maincontrol_bt.IsEnabled = true;
            }
        }

        private void smtp_test(object sender, RoutedEventArgs e)
        {
            // The test uses the saved SMTP settings.
            if (sp_maincontrol_bt.IsEnabled)
            {
                // The bar is enabled only while there are unsaved edits. Yes saves first, No tests
                // with the old saved values, and Cancel stops.
                MessageBoxResult save_q = MessageBox.Show("Vorher Einstellungen speichern?", "Hinweis", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (save_q == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (save_q == MessageBoxResult.Yes)
                {
                    write_settings(sender, e);
                }
            }
            SmtpTest smtp_test_window = new SmtpTest(test_address) { Owner = this };
            if (smtp_test_window.ShowDialog() != true)
            {
                return;
            }
            // Kept for the rest of this session as the dialog's starting address for the next
            // test.
            test_address = smtp_test_window.user_input;
            // The message is built as .eml and sent directly, so a failed test is not queued for
            // retry the way send_mail queues other mails.
            string smtp_result = send_mail(test_address, "", prod_name + " Test E-Mail", "Wenn Sie diese Nachricht empfangen haben, ist der SMTP-Test von " + prod_name + " erfolgreich gewesen.", "", true);
            // The send_mail result is either the path of a built .eml file or, when no file exists
            // under that text, the send result itself: empty or an error text.
            if (File.Exists(smtp_result))
            {
                string eml_file = smtp_result;
                smtp_result = smtp_connect(MimeMessage.Load(eml_file));
                // The test .eml is removed whatever smtp_connect returned, so nothing of the test
                // remains in eml_dir.
                File.Delete(eml_file);
            }
            // An empty result means success, the same rule retry_queued_mails relies on.
            if (string.IsNullOrEmpty(smtp_result))
            {
                WriteLog("smtp-testmail is sent successfully.", log_file, "INFO");
                MessageBox.Show("Die Test-Mail wurde erfolgreich versendet!", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                WriteLog("error sending smtp-testmail: " + smtp_result, log_file, "ERROR");
                MessageBox.Show("Fehler beim Senden der Test-Mail:\r\n\r\n" + smtp_result, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// One devicelist_item per .rdb file: line 3 holds the device data, the last line the
        /// latest scan. An empty sort_by keeps the file order.
        /// </summary>
        public void update_device_list(string sort_by, string sort_direction)
        {
            lv_devicelist.Items.Clear();
            // Clears every sort arrow. lv_devicelist_header_click sets one again after this call
            // returns.
            foreach (GridViewColumn column in gv_devicelist.Columns)
            {
                column.HeaderTemplate = null;
            }
            DataTable dt_devices = new DataTable();
            foreach (string column_name in new[] { "col_name", "col_model", "col_serial", "col_ipaddress", "col_group", "col_old_data" })
            {
                dt_devices.Columns.Add(column_name, typeof(string));
            }
            // Typed as bool so that sorting by the order column puts false before true.
            dt_devices.Columns.Add("col_order_supply_checked", typeof(bool));
            dt_devices.Columns.Add("col_order_supply_enabled", typeof(bool));
            if (Directory.Exists(db_dir))
            {
                foreach (FileInfo db_file in new DirectoryInfo(db_dir).GetFiles("*.rdb"))
                {
                    try
                    {
                        // ElementAtOrDefault(2) is the third line. A file with fewer lines gives
                        // null, and Split then throws, so that device is logged and skipped.
                        string[] device_info = File.ReadLines(db_file.FullName).ElementAtOrDefault(2).Split(';');
                        // The file is read a second time for its last row. The first field of that
                        // row is the scan time in dd.MM.yyyy HH:mm.
                        DateTime last_scan = DateTime.ParseExact(File.ReadLines(db_file.FullName).Last().Split(';')[0], "dd.MM.yyyy HH:mm", CultureInfo.CurrentCulture);
                        // Same rule as the report: older than highlight_old_mfps days, "0" is off.
                        string old_data = ((DateTime.Now - last_scan).TotalDays > int.Parse(highlight_old_mfps) && highlight_old_mfps != "0") ? "1" : "0";
                        dt_devices.Rows.Add(device_info[4], device_info[1], device_info[2], device_info[3], device_info[5], old_data, device_info[8] == "1", device_info[8] != "-1");
                    }
                    catch (Exception ex)
                    {
                        WriteLog("error reading db file for device list: " + db_file.Name + " exception: " + ex.ToString(), log_file, "ERROR");
                    }
                }
            }
            DataView dv_devices = new DataView(dt_devices);
            // An empty sort_by leaves the rows in the order GetFiles returned the files.
            if (!string.IsNullOrEmpty(sort_by))
            {
                dv_devices.Sort = sort_by + " " + sort_direction;
            }
            foreach (DataRowView row in dv_devices)
            {
                // The casts match the column types declared above. A null cell would make them
                // throw, but every row is added with all eight values.
                lv_devicelist.Items.Add(new devicelist_item() { col_name = (string)row["col_name"], col_model = (string)row["col_model"], col_serial = (string)row["col_serial"], col_ipaddress = (string)row["col_ipaddress"], col_group = (string)row["col_group"], col_old_data = (string)row["col_old_data"], col_order_supply_checked = (bool)row["col_order_supply_checked"], col_order_supply_enabled = (bool)row["col_order_supply_enabled"] });
            }
        }

        private void lv_devicelist_header_click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // A click in the filler space right of the last column has the Padding role and no
            // column, so it is ignored.
            if (headerClicked == null || headerClicked.Role == GridViewColumnHeaderRole.Padding)
            {
                return;
            }
            // Clicking the serial header twice gives ASC and then DESC, and a third click gives
            // ASC again. Clicking any other header restarts at ASC.
            ListSortDirection direction = (headerClicked == _lastHeaderClicked && _lastDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            // The column's binding names the field to sort by; the order column has none.
            System.Windows.Data.Binding column_binding = headerClicked.Column.DisplayMemberBinding as System.Windows.Data.Binding;
            // Binding.Path.Path is the bound property name, for example col_serial. It matches a
            // DataTable column of the same name.
            string sort_by = column_binding != null ? column_binding.Path.Path : "col_order_supply_checked";
            update_device_list(sort_by, direction == ListSortDirection.Ascending ? "ASC" : "DESC");
            // Set after update_device_list because that call clears all arrows. The template is
            // looked up in the window's Resources.
            headerClicked.Column.HeaderTemplate = Resources[direction == ListSortDirection.Ascending ? "HeaderTemplateArrowUp" : "HeaderTemplateArrowDown"] as DataTemplate;
            _lastHeaderClicked = headerClicked;
            _lastDirection = direction;
        }

        /// <summary>
        /// Shows the selected device: line 3 of its .rdb, the supply names of the history header
        /// (line 6) and the counters and levels of the last row. -1 means not available.
        /// </summary>
        private void devicelist_selection_changed(object sender, SelectionChangedEventArgs e)
        {
            devicelist_item item = lv_devicelist.SelectedItem as devicelist_item;
            sp_device_info.Visibility = item == null ? Visibility.Collapsed : Visibility.Visible;
            sp_deviceinfo_placeholder.Visibility = item == null ? Visibility.Visible : Visibility.Collapsed;
            // The same rule as apply_lock_settings, with grid_settings.IsEnabled standing for
            // unlocked settings.
            bt_delete_device.IsEnabled = item != null && activation_mode == "LICENSED" && grid_settings.IsEnabled;
            bt_open_webui.IsEnabled = bt_delete_device.IsEnabled;
            if (item == null)
            {
                return;
            }
            try
            {
                // The file is found by serial, so col_serial must equal the .rdb file name without
                // extension.
                string[] db_lines = File.ReadAllLines(db_dir + "\\" + item.col_serial + ".rdb");
                string[] supply_names = db_lines[5].Split(';');
                // Fields of the last row: 0 is the time and 1 to 4 are the four counters. From
                // field 5 on come level and flag pairs for 14 supplies.
                string[] last_scan = db_lines[db_lines.Length - 1].Split(';');
                tb_db_date.Text = last_scan[0];
                tb_location.Text = db_lines[2].Split(';')[6];
                StackPanel[] counter_panels = { sp_counter_total, sp_counter_bw, sp_counter_color, sp_counter_scan };
                TextBox[] counter_boxes = { tb_counter_total, tb_counter_bw, tb_counter_color, tb_counter_scan };
                // A counter of "-1" hides its row. Any other value is shown as stored.
                for (int i = 0; i < 4; i++)
                {
                    counter_boxes[i].Text = last_scan[i + 1];
                    counter_panels[i].Visibility = last_scan[i + 1] == "-1" ? Visibility.Collapsed : Visibility.Visible;
                }
                StackPanel[] supply_panels = { sp_supply_k, sp_supply_c, sp_supply_m, sp_supply_y, sp_supply_tb, sp_supply_other1, sp_supply_other2, sp_supply_other3, sp_supply_other4, sp_supply_other5, sp_supply_other6, sp_supply_other7, sp_supply_other8, sp_supply_other9 };
                Label[] supply_headers = { lb_header_k, lb_header_c, lb_header_m, lb_header_y, lb_header_tb, lb_header_other1, lb_header_other2, lb_header_other3, lb_header_other4, lb_header_other5, lb_header_other6, lb_header_other7, lb_header_other8, lb_header_other9 };
                ProgressBar[] supply_bars = { pbar_supply_k, pbar_supply_c, pbar_supply_m, pbar_supply_y, pbar_supply_tb, pbar_supply_other1, pbar_supply_other2, pbar_supply_other3, pbar_supply_other4, pbar_supply_other5, pbar_supply_other6, pbar_supply_other7, pbar_supply_other8, pbar_supply_other9 };
                Label[] supply_labels = { lb_supply_k, lb_supply_c, lb_supply_m, lb_supply_y, lb_supply_tb, lb_supply_other1, lb_supply_other2, lb_supply_other3, lb_supply_other4, lb_supply_other5, lb_supply_other6, lb_supply_other7, lb_supply_other8, lb_supply_other9 };
                // The four arrays must stay in this order, matching the supply columns: K, C, M,
                // Y, tonerbag, then nine others.
                for (int i = 0; i < 14; i++)
                {
                    // levels at fields 5, 7, ..., 31; the ordered flags sit in between
                    int level = int.Parse(last_scan[5 + 2 * i]);
                    // Only the prefix is removed, so "supply_level_X" shows as "X".
                    supply_headers[i].Content = supply_names[5 + 2 * i].Replace("supply_level_", "");
                    // The tonerbag reads -8 when nearly full and -3 when it has room (a new bag).
                    supply_bars[i].Value = level == -8 ? 100 : Math.Max(level, 0);
                    // A level of 45 shows "45 %", -8 shows "fast voll" and -3 shows "OK". Other
                    // negatives show "unbekannt", apart from -1, whose panel the next line hides.
                    supply_labels[i].Content = level >= 0 ? level + " %" : level == -8 ? "fast voll" : level == -3 ? "OK" : "unbekannt";
                    supply_panels[i].Visibility = level == -1 ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // A short file or a non-numeric level ends the update at that point. Controls
                // already set keep their new values, and the error is only logged.
                WriteLog("error showing device info for " + item.col_serial + ". exception: " + ex.ToString(), log_file, "ERROR");
            }
        }

        private void order_supply_click(object sender, RoutedEventArgs e)
        {
            // The checkbox binding has set col_order_supply_checked; saving writes it to the file.
            flag_update_db_files = true;
            sp_maincontrol_bt.IsEnabled = true;
        }

        private void add_device(object sender, RoutedEventArgs e)
        {
            AddDevice add_device_window = new AddDevice() { Owner = this };
            // The dialog can return true together with "#cancel#". Only other input starts the
            // worker, with the input wrapped as "#multiadd#…#".
            if (add_device_window.ShowDialog() == true && add_device_window.user_input != "#cancel#")
            {
                start_worker_on_main_tab("#multiadd#" + add_device_window.user_input + "#");
            }
        }

        private void delete_device(object sender, RoutedEventArgs e)
        {
            devicelist_item item = lv_devicelist.SelectedItem as devicelist_item;
            if (item == null || MessageBox.Show("Soll das Gerät " + item.col_model + " (#" + item.col_serial + ") mit allen erfassten Zählerständen gelöscht werden?", "Gerät löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                File.Delete(db_dir + "\\" + item.col_serial + ".rdb");
                if (Directory.Exists(db_dept_dir))
                {
                    // The pattern matches the department counter files whose names end in "_" plus
                    // this serial and ".rdc".
                    foreach (string dept_file in Directory.GetFiles(db_dept_dir, "*_" + item.col_serial + ".rdc"))
                    {
                        File.Delete(dept_file);
                    }
                }
                WriteLog("device deleted from database: " + item.col_serial, log_file, "INFO");
            }
            catch (Exception ex)
            {
                WriteLog("error deleting device " + item.col_serial + ". exception: " + ex.ToString(), log_file, "ERROR");
            }
            // Refreshed even after a failed delete, so the list shows what is actually on disk.
            update_device_list("", "");
        }

        private void open_webui(object sender, RoutedEventArgs e)
        {
            devicelist_item item = lv_devicelist.SelectedItem as devicelist_item;
            if (item != null)
            {
                // Plain http to the device address, opened by the shell in the default browser.
                open_with_shell("http://" + item.col_ipaddress);
            }
        }

        private void open_with_shell(string target)
        {
            try
            {
                // UseShellExecute lets the shell pick the handler, so a folder opens in the file
                // manager and a URL in the browser.
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                WriteLog("error opening " + target + ". exception: " + ex.ToString(), log_file, "ERROR");
            }
        }

        private void open_reports(object sender, RoutedEventArgs e)
        {
            // CreateDirectory does nothing if the folder exists, so opening works even before the
            // first report.
            Directory.CreateDirectory(rep_dir);
            open_with_shell(rep_dir);
        }

        private void open_tasks(object sender, RoutedEventArgs e)
        {
            Directory.CreateDirectory(task_dir);
            open_with_shell(task_dir);
        }

        private void main_tasklist_selection_changed(object sender, SelectionChangedEventArgs e)
        {
            bt_start_worker.IsEnabled = combo_main_tasklist.SelectedItem != null;
        }

        private void tasklist_selection_changed(object sender, SelectionChangedEventArgs e)
        {
            bt_edit_task.IsEnabled = lv_tasklist.SelectedItem != null;
            bt_delete_task.IsEnabled = lv_tasklist.SelectedItem != null;
        }

        private void create_task(object sender, RoutedEventArgs e)
        {
            apply_task_window(new EditTask("", dept_mode) { Owner = this });
        }

        private void edit_task(object sender, RoutedEventArgs e)
        {
            // The list shows the names with spaces, the file names have '_'.
            apply_task_window(new EditTask(((tasklist_item)lv_tasklist.SelectedItem).col_task.Replace(' ', '_'), dept_mode) { Owner = this });
        }

        private void apply_task_window(EditTask task_window)
        {
            // update_needed reports what the dialog did to the task file. The Windows task entry
            // follows through write_schtask or delete_schtask. The list is refreshed even if the
            // dialog was cancelled.
            if (task_window.ShowDialog() == true)
            {
                if (task_window.update_needed == "update")
                {
                    write_schtask(task_window.saved_task, false);
                }
                if (task_window.update_needed == "delete")
                {
                    delete_schtask(task_window.saved_task, false);
                }
            }
            update_task_list();
        }

        private void delete_task(object sender, RoutedEventArgs e)
        {
            string task_name = ((tasklist_item)lv_tasklist.SelectedItem).col_task.Replace(' ', '_');
            if (MessageBox.Show("Soll die Aufgabe '" + task_name.Replace('_', ' ') + "' gelöscht werden?", "Aufgabe löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                string task_file = task_dir + "\\" + task_name + ".tsk";
                // Only foreground tasks have a Windows task entry.
                bool has_schtask = File.ReadAllText(task_file).Contains("background_mode=0");
                // The background check has to come first, because the file is gone after this
                // line.
                File.Delete(task_file);
                WriteLog("task deleted: " + task_file, log_file, "INFO");
                if (has_schtask)
                {
                    delete_schtask(task_name, false);
                }
            }
            catch (Exception ex)
            {
                WriteLog("error deleting task " + task_name + ". exception: " + ex.ToString(), log_file, "ERROR");
            }
            update_task_list();
        }

        private void scheduler_click(object sender, RoutedEventArgs e)
        {
            if (bt_scheduler.IsChecked == true)
            {
                scheduler_active = "1";
                // Registers the scheduler entry and every foreground task; on success it stamps
                // scheduler_activated.
                write_schtask("all_tasks", true);
            }
            else
            {
                // delete_schtask includes the scheduler entry only while scheduler_active is "1".
                delete_schtask("all_tasks", false);
                scheduler_active = "0";
                scheduler_activated = "";
            }
            // Saves the new scheduler state and cleared stamp, so the next interactive start
            // judges the warning by them.
            update_config();
            update_task_list();
        }

        /// <summary>
        /// The "-scheduler" start, every 10 minutes by the Windows task entry: due background
        /// tasks run one after the other in this process, due foreground tasks are started in the
        /// user's session through their own Windows task entry.
        /// </summary>
        private void run_scheduler()
        {
            try
            {
                Directory.CreateDirectory(temp_dir);
                // The beacon's write time is what an interactive start checks to see whether the
                // scheduler ran within a day. It is written before the task loop, so a run with
                // nothing due still counts.
                File.WriteAllText(scheduler_beacon, DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
                if (Directory.Exists(task_dir))
                {
                    foreach (FileInfo task_file in new DirectoryInfo(task_dir).GetFiles("*.tsk"))
                    {
                        // Strips the ".tsk" extension, so "Monthly_Report.tsk" gives
                        // "Monthly_Report".
                        string task_name = task_file.Name.Substring(0, task_file.Name.Length - 4);
                        // A task that became due at several times since its last run is still
                        // started only once here.
                        if (!task_due(File.ReadAllLines(task_file.FullName), DateTime.Now))
                        {
                            continue;
                        }
                        // Any file without "background_mode=1" is treated as foreground, including
                        // one with no such key.
                        if (File.ReadAllText(task_file.FullName).Contains("background_mode=1"))
                        {
                            start_by_scheduler.Add(task_name);
                        }
                        else
                        {
                            // Runs the task's own entry, named prod_name + " - " + task name, so
                            // the task starts in the user's session. This process does not wait
                            // for it.
                            Process.Start(new ProcessStartInfo("SCHTASKS.exe", "/Run /tn \"" + prod_name + " - " + task_name + "\"") { UseShellExecute = false, CreateNoWindow = true });
                        }
                        WriteLog("scheduler: task is due: " + task_name, log_file, "INFO");
                    }
                }
            }
            catch (Exception ex)
            {
                // An error ends the loop over the files. Tasks already queued still run below.
                WriteLog("scheduler error. exception: " + ex.ToString(), log_file, "ERROR");
            }
            if (start_by_scheduler.Count > 0)
            {
                // DoWork takes the next one from start_by_scheduler and shuts down after the last.
                string first_task = (string)start_by_scheduler[start_by_scheduler.Count - 1];
                start_by_scheduler.RemoveAt(start_by_scheduler.Count - 1);
                main_worker.RunWorkerAsync(first_task);
            }
            else
            {
                WriteLog("scheduler: no background task is due. shutting down.", log_file, "INFO");
                // Nothing is left for this process to do. Due foreground tasks run in their own
                // processes started above.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// A task is due when one of its scheduled times lies after its last run (or, before the
        /// first run, after its creation) and not after now.
        /// </summary>
        private static bool task_due(string[] task_lines, DateTime now)
        {
            // Looks up a key=value line. A repeated key takes its last line, and a missing key
            // gives "". Only the text between the first and second '=' is kept.
            Func<string, string> task_value = key => task_lines.Where(line => line.StartsWith(key + "=")).Select(line => line.Split('=')[1]).LastOrDefault() ?? "";
            DateTime last_run;
            // If neither stamp parses, last_run stays DateTime.MinValue, so only the 366-day limit
            // bounds the day loop below.
            if (!DateTime.TryParseExact(task_value("last_run"), "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out last_run))
            {
                DateTime.TryParseExact(task_value("task_created"), "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out last_run);
            }
            TimeSpan task_time;
            // A time that does not match hh:mm makes the task never due.
            if (!TimeSpan.TryParseExact(task_value("task_time"), "hh\\:mm", CultureInfo.InvariantCulture, out task_time))
            {
                return false;
            }
            // "3H" or "30M"; repeats apply to weekly runs until the end of the day.
            string task_repeat = task_value("task_repeat");
            TimeSpan repeat = TimeSpan.Zero;
            int repeat_count;
            // "30M" gives 30 minutes and "3H" three hours. Any other last letter counts as
            // minutes. A one-character or non-numeric value leaves no repeat.
            if (task_value("task_cycle_repeat") == "1" && task_repeat.Length > 1 && int.TryParse(task_repeat.Substring(0, task_repeat.Length - 1), out repeat_count))
            {
                repeat = task_repeat.EndsWith("H") ? TimeSpan.FromHours(repeat_count) : TimeSpan.FromMinutes(repeat_count);
            }
            // Walks back one day at a time from today. It stops at the day of last_run or 366 days
            // back, so a missed run within that window is still found.
            for (DateTime day = now.Date; day >= last_run.Date && day >= now.Date.AddDays(-366); day = day.AddDays(-1))
            {
                int task_day;
                // DayOfWeek numbers Sunday 0, so it is mapped to 7. Monday to Saturday stay 1 to
                // 6, to match a task_week list such as "1,3,5".
                string weekday = day.DayOfWeek == DayOfWeek.Sunday ? "7" : ((int)day.DayOfWeek).ToString();
                // task_month holds two-digit months such as "01,07", and task_day is the day of
                // the month. A task_day of 31 never matches a 30-day month.
                bool month_run = task_value("task_cycle_month") == "1" && task_value("task_month").Split(',').Contains(day.Month.ToString("D2")) && int.TryParse(task_value("task_day"), out task_day) && task_day == day.Day;
                bool week_run = task_value("task_cycle_week") == "1" && task_value("task_week").Split(',').Contains(weekday);
                bool once_run = task_value("task_cycle_once") == "1" && task_value("task_once") == day.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                if (!month_run && !week_run && !once_run)
                {
                    continue;
                }
                // With task_time 08:00 and repeat 3H on a weekly day, the runs are 08:00, 11:00
                // and so on up to 23:00. If last_run is 10:00 today and now is 12:15, the 11:00
                // run makes the task due.
                for (DateTime run = day + task_time; run < day.AddDays(1); run += repeat)
                {
                    if (run > last_run && run <= now)
                    {
                        return true;
                    }
                    // Only weekly days repeat; month and once runs check the start time alone. A
                    // zero repeat would never advance, so it also breaks.
                    if (!week_run || repeat <= TimeSpan.Zero)
                    {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// send_mail queues a failed mail as .eml in smtp_retry_dir; an automated start sends the
        /// queue again and deletes what went out.
        /// </summary>
        private void retry_queued_mails()
        {
            if (!Directory.Exists(smtp_retry_dir))
            {
                return;
            }
            foreach (string eml_file in Directory.GetFiles(smtp_retry_dir, "*.eml"))
            {
                try
                {
                    // A failed send keeps the file for the next automated start. Load or send
                    // exceptions are logged and the loop goes on with the next file.
                    if (string.IsNullOrEmpty(smtp_connect(MimeMessage.Load(eml_file))))
                    {
                        File.Delete(eml_file);
                        WriteLog("queued mail sent successfully: " + eml_file, log_file, "INFO");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("error sending queued mail: " + eml_file + " exception: " + ex.ToString(), log_file, "ERROR");
                }
            }
        }

        private void enter_lic_key(object sender, RoutedEventArgs e)
        {
            license_popup();
        }

        /// <summary>
        /// Keys are checked by the licence service; an accepted key's licence entry becomes the
        /// new app_key, and the program restarts to apply it.
        /// </summary>
        public void license_popup()
        {
            LicensePopup license_window = new LicensePopup() { Owner = this };
            // The dialog signals cancel either through a non-true result or through the "#cancel#"
            // text.
            if (license_window.ShowDialog() != true || license_window.user_input == "#cancel#")
            {
                return;
            }
            if (string.IsNullOrEmpty(license_window.user_input.Trim()))
            {
                MessageBox.Show("Bitte geben Sie einen Lizenzschlüssel ein.", "Aktivierung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Empty or null means rejected. Whatever comes back is encrypted as it stands, so it
            // must have the form the constructor splits on '#'.
            string license_entry = license_service.check_key(license_window.user_input.Trim());
            if (string.IsNullOrEmpty(license_entry))
            {
                WriteLog("entered license key is invalid.", log_file, "WARNING");
                MessageBox.Show("Der eingegebene Lizenzschlüssel ist ungültig.", "Aktivierung", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The same hyphenated hex form as the password, which the constructor's Split('-') and
            // ToByte reverse.
            app_key = BitConverter.ToString(Encrypt(license_entry));
            update_config();
            sp_maincontrol_bt.IsEnabled = false;
            WriteLog("license key accepted. restarting application.", log_file, "INFO");
            MessageBox.Show("Der Lizenzschlüssel wurde aktiviert. Die Anwendung wird neu gestartet!", "Aktivierung", MessageBoxButton.OK, MessageBoxImage.Information);
            Application.Current.Shutdown();
            // Code after Shutdown still runs in this handler, so the new process is started from
            // the same program folder as this one ends.
            Process.Start(prg_path + "\\" + exe_file);
        }

        private void open_snmpdiag(object sender, RoutedEventArgs e)
        {
            // Opened without blocking, with the saved SNMP values rather than unsaved text box
            // contents.
            new SNMPDiag(community, retry, timeout) { Owner = this }.Show();
        }

        private void start_setup_assistent(object sender, RoutedEventArgs e)
        {
            setup_assistent();
        }

        private void clear_settings(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Sollen alle Einstellungen auf die Standardwerte zurückgesetzt werden?", "Einstellungen zurücksetzen", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            // The defaults are saved at once. app_key and the scheduler state stay, and the
            // restart reloads the controls from config.ini.
            set_default_config();
            update_config();
            sp_maincontrol_bt.IsEnabled = false;
            WriteLog("settings cleared. restarting application.", log_file, "WARNING");
            MessageBox.Show("Die Einstellungen wurden zurückgesetzt. Die Anwendung wird neu gestartet!", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
            Application.Current.Shutdown();
            Process.Start(prg_path + "\\" + exe_file);
        }
    }
}
