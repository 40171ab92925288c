/*
 * Runs one counter-collection job on the main window's background worker. It turns the start
 * argument into job settings, collects device counters over a list of network addresses, builds
 * overall and department reports, and then opens, mails or just stores them. Settings come either
 * from a key=value task file named by the argument or from fixed values for the built-in start
 * flags, and they are held in window fields shared with the rest of the class. The steps run in a
 * fixed order: settings, license and customer-number checks, address list, one update_db_file call
 * per address, database maintenance, reports from the per-device database files, delivery, and the
 * task-file update. The fields flag_ui_start, flag_scan_aborted_run_report,
 * flag_worker_disable_flush_window and main_worker_exitcode carry state between runs, so one run
 * can queue a follow-up task or a report-only resume.
 */
using System;
using System.IO;
using System.Linq;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        // main_worker_DoWork
        private void main_worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Stays empty until the argument is read. If e.Argument is not a string, the cast
            // throws, the error is logged and the empty value goes on through the checks below,
            // where it counts as a task name rather than a built-in flag.
            string start_flag = "";
            try
            {
                start_flag = (string)e.Argument;
            }
            catch (Exception ex)
            {
                WriteLog("error setting start_flag. exception: " + ex.ToString(), log_file, "ERROR");
            }
            // Cleared at the start of every run so a follow-up from an earlier run is not picked
            // up twice. It is set again only by a task chain, a queued scheduler entry, or a
            // cancelled scan whose report the user still wants.
            main_worker_exitcode = "";

            // The two one-shot fields are copied into locals and reset at once, so each affects
            // only this run. flag_ui_start is armed again further down for a chained task or a
            // resumed report, and flag_scan_aborted_run_report only by the cancel path of the scan
            // loop.
            bool begin_flag_ui_start = false;
            bool begin_flag_scan_aborted_run_report = false;
            if (flag_ui_start)
            {
                begin_flag_ui_start = true;
                flag_ui_start = false;
            }
            if (flag_scan_aborted_run_report)
            {
                begin_flag_scan_aborted_run_report = true;
                flag_scan_aborted_run_report = false;
            }

            // Defaults for every job setting. They stay in force for the standard flag and for any
            // key a task file leaves out. All settings are strings holding codes such as "0", "1"
            // and "2". They are window fields, so the last run's values remain visible to the rest
            // of the class.
            task_config_version = "";
            run_scan = "1";
            run_report = "1";
            background_mode = "0";
            rep_pdf = "1";
            rep_csv = "0";
            rep_dept_pdf = "0";
            rep_dept_csv = "0";
            mail_mode = "0";
            to_mail = "";
            cc_address = "";
            task_chain = "";
            // task_file_array keeps the raw task-file lines and task_file keeps its path; both go
            // to update_task_file_run when the job ends. For built-in flags they stay null and
            // empty.
            string[] task_file_array = null;
            string task_file = "";
            // The three fixed flags and any flag containing "#multiadd#" are built-in modes. Any
            // other text is a task name mapped to a file in task_dir; for example, "Weekly"
            // becomes task_dir + "\Weekly.tsk".
            if ((start_flag != "Standard-Zählererfassung") && (start_flag != "#quickscan#") && (start_flag != "#fullscan#") && !start_flag.Contains("#multiadd#"))
            {
                task_file = task_dir + "\\" + start_flag + ".tsk";
                if (File.Exists(task_file))
                {
                    try
                    {
                        // Each line is tested against every key with Contains, so a key may sit
                        // anywhere in the line, and a later line with the same key overwrites an
                        // earlier one. The value is the text between the first and second '='; for
                        // example, "run_scan=2" gives "2", and a key with nothing after the '='
                        // gives an empty value.
                        string[] task_config_raw_items = File.ReadAllLines(task_file);
                        task_file_array = task_config_raw_items;
                        foreach (string task_config_raw_item in task_config_raw_items)
                        {
                            if (task_config_raw_item.Contains("task_config_version="))
                            {
                                task_config_version = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("run_scan="))
                            {
                                run_scan = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("run_report="))
                            {
                                run_report = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("background_mode="))
                            {
                                background_mode = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("rep_pdf="))
                            {
                                rep_pdf = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("rep_csv="))
                            {
                                rep_csv = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("rep_dept_pdf="))
                            {
                                rep_dept_pdf = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("rep_dept_csv="))
                            {
                                rep_dept_csv = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("mail_mode="))
                            {
                                mail_mode = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("to_mail="))
                            {
                                to_mail = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("cc_address="))
                            {
                                cc_address = task_config_raw_item.Split('=')[1];
                            }
                            if (task_config_raw_item.Contains("task_chain="))
                            {
                                task_chain = task_config_raw_item.Split('=')[1];
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If reading fails, the defaults above stay in force, task_file_array
                        // stays null, and the job continues with those values.
                        WriteLog("error reading task_config file. exception: " + ex.ToString(), log_file, "ERROR");
                    }
                }
                else
                {
                    // A named task without a file stops the job here. The display is replaced by a
                    // red error, the path is logged, and the worker returns before any scan,
                    // report or exit code is set.
                    this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("Konnte Aufgabe nicht laden: " + task_file) { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold }));
                    WriteLog("could not load task-file: " + task_file, log_file, "ERROR");
                    if (background_mode == "1")
                    {
                        WriteLog("application will shut down (background mode enabled)", log_file, "ERROR");
                        this.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
                    }
                    System.Threading.Thread.Sleep(1000);
                    return;
                }
            }
            else
            {
                // Full scan and one-time address scans collect counters without a report. Quick
                // scan also skips the report but queries only the known devices (run_scan "2").
                // The standard flag matches neither block and keeps the defaults, so it both scans
                // and reports.
                if ((start_flag == "#fullscan#") || start_flag.Contains("#multiadd#"))
                {
                    task_config_version = "";
                    run_scan = "1";
                    run_report = "0";
                    background_mode = "0";
                    rep_pdf = "1";
                    rep_csv = "0";
                    rep_dept_pdf = "0";
                    rep_dept_csv = "0";
                    mail_mode = "0";
                    to_mail = "";
                    cc_address = "";
                    task_chain = "";
                }
                if (start_flag == "#quickscan#")
                {
                    task_config_version = "";
                    run_scan = "2";
                    run_report = "0";
                    background_mode = "0";
                    rep_pdf = "1";
                    rep_csv = "0";
                    rep_dept_pdf = "0";
                    rep_dept_csv = "0";
                    mail_mode = "0";
                    to_mail = "";
                    cc_address = "";
                    task_chain = "";
                }
            }
            // Auto mode enumerates the whole local subnet. A prefix shorter than /22 (more than
            // 1022 host addresses, e.g. 2046 for /21) therefore switches to the configured address
            // list. The change is made to the scan_mode field itself, so it also holds for later
            // runs.
            if ((auto_netmask < 22) && (scan_mode == "1"))
            {
                scan_mode = "2";
                WriteLog("disabled automatic scan mode due to a too large subnet.", log_file, "WARNING");

            }
            // A resumed run after a cancelled scan goes straight to the reports, built from
            // whatever the database already holds.
            if (begin_flag_scan_aborted_run_report)
            {
                run_scan = "0";
            }

            // Picks the follow-up for after this run. A task chain from the task file takes
            // precedence; otherwise the most recently added scheduler entry is taken and removed,
            // so queued entries are handled last-in-first-out. A chained task inherits the UI
            // start, so it also runs in the foreground without the confirmation box.
            if (!string.IsNullOrEmpty(task_chain))
            {
                main_worker_exitcode = task_chain;
                if (begin_flag_ui_start)
                {
                    flag_ui_start = true;
                }
            }
            else if (start_by_scheduler.Count > 0)
            {
                main_worker_exitcode = (string)start_by_scheduler[start_by_scheduler.Count - 1];
                start_by_scheduler.RemoveAt(start_by_scheduler.Count - 1);
            }

            // A job started from the UI always runs in the foreground, whatever the task file
            // says.
            if (begin_flag_ui_start)
            {
                background_mode = "0";
            }
            // Only foreground jobs started neither from the UI nor as a resumed report ask for
            // confirmation. Cancel ends the job before anything is scanned, although an exit code
            // chosen above stays set. After OK, the start button, task list and settings tabs are
            // disabled and the stop button is enabled.
            if ((background_mode == "0") && (!begin_flag_ui_start) && (!begin_flag_scan_aborted_run_report))
            {
                // Dispatcher.Invoke shows the box on the UI thread and blocks the worker until the
                // user answers; the result is true only for OK.
                bool ret_msg = this.Dispatcher.Invoke(() => (System.Windows.MessageBox.Show("Es ist Zeit für die automatische Zählerstandserfassung Ihrer Multifunktionsgeräte.\r\n\r\nDamit die übermittelten Zählerstände möglichst aktuell sind, sollten Ihre Multifunktionsgeräte jetzt eingeschaltet und mit dem Netzwerk verbunden sein. Andernfalls wird der zuletzt automatisch erfasste Zähler übermittelt.", prod_name, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK));
                if (!ret_msg)
                {
                    return;
                }
                this.Dispatcher.Invoke(() => bt_start_worker.IsEnabled = false);
                this.Dispatcher.Invoke(() => bt_stop_worker.IsEnabled = true);
                this.Dispatcher.Invoke(() => combo_main_tasklist.IsEnabled = false);
                this.Dispatcher.Invoke(() => tab_settings.IsEnabled = false);
                this.Dispatcher.Invoke(() => tab_devicemgmt.IsEnabled = false);
                this.Dispatcher.Invoke(() => tab_extras.IsEnabled = false);
            }

            // For scanning jobs, the progress bar and label start at zero.
            // flag_worker_disable_flush_window is set only when a cancelled scan's report is still
            // wanted. It keeps the earlier output and appends a separator instead of clearing the
            // display. Because it is reset here, this happens only once.
            if ((run_scan == "1") || (run_scan == "2"))
            {
                this.Dispatcher.Invoke(() => main_progressbar.Visibility = System.Windows.Visibility.Visible);
                this.Dispatcher.Invoke(() => main_progressbar.Value = 0.0);
                this.Dispatcher.Invoke(() => main_progress_label.Visibility = System.Windows.Visibility.Visible);
                this.Dispatcher.Invoke(() => main_progress_label.Content = "Erfassung wird gestartet... 0%");

                if (flag_worker_disable_flush_window)
                {
                    flag_worker_disable_flush_window = false;
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\n\r\nErfassung wird gestartet...\r\n\r\n")));
                }
                else
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                }
            }
            else
            {
                // Report-only jobs hide the progress controls and show a report notice, with the
                // same keep-or-clear rule for earlier output.
                this.Dispatcher.Invoke(() => main_progressbar.Visibility = System.Windows.Visibility.Collapsed);
                this.Dispatcher.Invoke(() => main_progress_label.Visibility = System.Windows.Visibility.Collapsed);

                if (flag_worker_disable_flush_window)
                {
                    flag_worker_disable_flush_window = false;
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\n\r\n")));
                }
                else
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                }

                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("Erstelle Report...") { Foreground = System.Windows.Media.Brushes.Black, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Normal }));
            }

            //write log
            string start_by_ui = "no";
            if (begin_flag_ui_start)
            {
                start_by_ui = "yes";
            }
            // Logged once the settings are final, including whether the job was started from the
            // UI.
            WriteLog("main_worker initialized and task_config loaded. selected task: " + start_flag + ", started by ui: " + start_by_ui, log_file, "INFO");

            System.Threading.Thread.Sleep(500);

            // License check: an unlicensed installation stops before any scan or report. An
            // expired demo (demo_span zero or less) stops the same way.
            if (activation_mode == "UNLICENSED")
            {
                this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("Lizenzfehler! Aufgabe wird beendet.") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold }));
                WriteLog("main_worker stopped due to license errors.", log_file, "ERROR");
                System.Threading.Thread.Sleep(1000);
                return;
            }
            if (activation_mode == "DEMO")
            {
                if (demo_span <= 0)
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("Die Demo-Phase ist abgelaufen! Aufgabe wird beendet.") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold }));
                    WriteLog("main_worker stopped due to expired demo license.", log_file, "ERROR");
                    System.Threading.Thread.Sleep(1000);
                    return;
                }
                // A running demo overrides several settings: no mail, no department counters, no
                // extra description, the customer number "DEMO" and a PDF report only. These are
                // field assignments, so they still hold after this run. Both databases then get a
                // maintenance pass with the second argument true before scanning.
                mail_mode = "0";
                dept_mode = "0";
                add_desc = "";
                cust_no = "DEMO";
                rep_csv = "0";
                rep_pdf = "1";
                this.run_db_maintenance(db_dir, true);
                this.run_db_maintenance(db_dept_dir, true);
            }

            try
            {
                // Logs the final job settings, including the mail recipients and chain, so a run
                // can be traced afterwards.
                WriteLog("task settings - scan:" + run_scan + " report:" + run_report + " bgm:" + background_mode + " pdf:" + rep_pdf + " csv:" + rep_csv + " dpdf:" + rep_dept_pdf + " dcsv:" + rep_dept_csv + " mail:" + mail_mode + " to:" + to_mail + " cc:" + cc_address + " chain:" + task_chain, log_file, "INFO");
                // The customer number is part of every report file name and mail subject, so a job
                // without it stops here. The display shows a hint to fill it in under settings.
                if (string.IsNullOrEmpty(cust_no))
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("Aufgabe abgebrochen") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold }));
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run(" - Bitte ergänzen Sie die Kundennummer in den Einstellungen.") { Foreground = System.Windows.Media.Brushes.Black, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Normal }));
                    WriteLog("main_worker stopped due to missing customer-number.", log_file, "ERROR");
                    System.Threading.Thread.Sleep(1000);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any other error in this block is only logged, and the job continues.
                WriteLog("error prepairing values from config. exception: " + ex.ToString(), log_file, "ERROR");
            }

            //check / create database folder
            try
            {
                // Creates the per-device database folder if it is missing; the report step later
                // lists this folder. A creation failure is only logged, and the listing then logs
                // its own error.
                if (!Directory.Exists(db_dir))
                {
                    Directory.CreateDirectory(db_dir);
                    WriteLog("database directory created.", log_file, "INFO");
                }
            }
            catch (Exception ex)
            {
                WriteLog("error creating database folder. exception: " + ex.ToString(), log_file, "ERROR");
            }

            //check scan
            if ((run_scan == "1") || (run_scan == "2"))
            {
                // Addresses to scan, as strings in scan order. Duplicates are not removed, so an
                // address listed twice is queried twice.
                System.Collections.ArrayList scan_ips = new System.Collections.ArrayList();
                // Quick scan takes the addresses from the device list currently shown. With an
                // empty list it falls back to a full scan, handled in the next block. The list
                // belongs to the UI thread, so it is read through the Dispatcher.
                if (run_scan == "2")
                {
                    if (this.Dispatcher.Invoke(() => lv_devicelist.Items.Count) > 0)
                    {
                        // The items are copied to a list on the UI thread. Only their addresses
                        // are used, so changes to the shown list during the scan do not affect it.
                        foreach (devicelist_item item in this.Dispatcher.Invoke(() => lv_devicelist.Items.Cast<devicelist_item>().ToList()))
                        {
                            scan_ips.Add(item.col_ipaddress);
                        }
                    }
                    else
                    {
                        run_scan = "1";
                        WriteLog("quickscan is selected but database is empty - changed setting to full scan.", log_file, "WARNING");
                    }
                }
                // A full scan takes its addresses from the one-time flag if there is one,
                // otherwise from the scan_mode setting.
                if (run_scan == "1")
                {
                    if (start_flag.Contains("#multiadd#"))
                    {
                        // The one-time flag has the form "#multiadd#<spec>", so splitting on '#'
                        // puts the spec at index 2. The spec is then split into four octets, and
                        // the fourth selects the form: a range "a-b", a list "a,b,c", a prefix
                        // "n/p" or a bare "0" (taken as /24), or a single address. For example,
                        // "#multiadd#a.b.c.5-8" yields a.b.c.5 to a.b.c.8.
                        string[] set_onetime_scan = start_flag.Split('#')[2].Split('.');
                        string helpnet_octet1 = set_onetime_scan[0];
                        string helpnet_octet2 = set_onetime_scan[1];
                        string helpnet_octet3 = set_onetime_scan[2];
                        string helpnet_octet4 = set_onetime_scan[3];
                        string helpnet_prefix = helpnet_octet1 + "." + helpnet_octet2 + "." + helpnet_octet3 + ".";
                        if (helpnet_octet4.Contains('-'))
                        {
                            string[] helpnet_range = helpnet_octet4.Split('-');
                            int range_min = int.Parse(helpnet_range[0]);
                            int range_max = int.Parse(helpnet_range[1]);
                            // Both bounds are inclusive, e.g. "10-20" adds 11 addresses. If the
                            // minimum is above the maximum, nothing is added.
                            for (int helpnet_last_octet = range_min; helpnet_last_octet < (range_max + 1); helpnet_last_octet++)
                            {
                                scan_ips.Add(helpnet_prefix + helpnet_last_octet);
                            }
                        }
                        else if (helpnet_octet4.Contains(','))
                        {
                            // List form: each item becomes the last octet as written, without
                            // checking that it is a number.
                            string[] helpnet_range = helpnet_octet4.Split(',');
                            foreach (string ip_single in helpnet_range)
                            {
                                scan_ips.Add(helpnet_prefix + ip_single);
                            }
                        }
                        else if (helpnet_octet4.Contains('/') || (helpnet_octet4 == "0"))
                        {
                            // Prefix form: the host count is 2^(32-p) - 2, and the addresses
                            // follow the given start address one by one. For example, "a.b.c.0/24"
                            // gives 254 addresses, .1 to .254. The start address is used as given,
                            // not masked, so "a.b.c.100/24" runs on past .255 into the next third
                            // octet.
                            int helpnet_range = 24;
                            if (helpnet_octet4.Contains('/'))
                            {
                            // The number after '/' is the prefix length; the part before it is the
                            // fourth octet the counting starts from.
                            helpnet_range = int.Parse(helpnet_octet4.Split('/')[1]);
                            }
                            // Convert.ToInt32 turns the double from Math.Pow into the loop count,
                            // e.g. /28 gives 2^4 - 2 = 14 addresses and /30 gives 2.
                            int helpnet_range_count = Convert.ToInt32(Math.Pow(2, 32 - helpnet_range) - 2);
                            int helpnet_start_octet1 = int.Parse(helpnet_octet1);
                            int helpnet_start_octet2 = int.Parse(helpnet_octet2);
                            int helpnet_start_octet3 = int.Parse(helpnet_octet3);
                            int helpnet_start_octet4 = int.Parse(helpnet_octet4.Split('/')[0]);
                            for (int range_count = 1; range_count <= helpnet_range_count; range_count++)
                            {
                                // Counts up like an odometer: when the last octet is 255, it wraps
                                // to 0 and the next octet increases. Ranges wider than /24
                                // therefore include .0 and .255 of the inner blocks. For example,
                                // a /23 from a.b.0.0 yields a.b.0.1 to a.b.0.255, then a.b.1.0 to
                                // a.b.1.254, 510 in all.
                                if (helpnet_start_octet4 < 255)
                                {
                                    helpnet_start_octet4++;
                                }
                                else
                                {
                                    if (helpnet_start_octet3 < 255)
                                    {
                                        helpnet_start_octet3++;
                                        helpnet_start_octet4 = 0;
                                    }
                                    else
                                    {
                                        if (helpnet_start_octet2 < 255)
                                        {
                                            helpnet_start_octet2++;
                                            helpnet_start_octet3 = 0;
                                            helpnet_start_octet4 = 0;
                                        }
                                        else
                                        {
                                            if (helpnet_start_octet1 < 255)
                                            {
                                                helpnet_start_octet1++;
                                                helpnet_start_octet2 = 0;
                                                helpnet_start_octet3 = 0;
                                                helpnet_start_octet4 = 0;
                                            }
                                        }
                                    }
                                }
                                // The address is added after the increment, so the start address
                                // itself never appears in the list.
                                scan_ips.Add(helpnet_start_octet1.ToString() + "." + helpnet_start_octet2.ToString() + "." + helpnet_start_octet3.ToString() + "." + helpnet_start_octet4.ToString());
                            }
                        }
                        else
                        {
                            // Single-address form: the whole spec after "#multiadd#" is added
                            // unchanged.
                            scan_ips.Add(start_flag.Split('#')[2]);
                        }
                    }
                    else
                    {
                        try
                        {
                            if (scan_mode == "1")
                            {
                                // Auto mode builds the host range from auto_netaddress and
                                // auto_netmask with the same counting as above; for example, a /24
                                // network address gives its 254 hosts. All numbers are parsed
                                // before the loop, so a parse error adds nothing and the scan loop
                                // then has no addresses.
                                int range_count = Convert.ToInt32(Math.Pow(2, 32 - auto_netmask) - 2);
                                int start_octet1 = int.Parse(auto_netaddress.Split('.')[0]);
                                int start_octet2 = int.Parse(auto_netaddress.Split('.')[1]);
                                int start_octet3 = int.Parse(auto_netaddress.Split('.')[2]);
                                int start_octet4 = int.Parse(auto_netaddress.Split('.')[3]);

                                for (int i = 1; i <= range_count; i++)
                                {
                                    if (start_octet4 < 255)
                                    {
                                        start_octet4++;
                                    }
                                    else
                                    {
                                        if (start_octet3 < 255)
                                        {
                                            start_octet3++;
                                            start_octet4 = 0;
                                        }
                                        else
                                        {
                                            if (start_octet2 < 255)
                                            {
                                                start_octet2++;
                                                start_octet3 = 0;
                                                start_octet4 = 0;
                                            }
                                            else
                                            {
                                                if (start_octet1 < 255)
                                                {
                                                    start_octet1++;
                                                    start_octet2 = 0;
                                                    start_octet3 = 0;
                                                    start_octet4 = 0;
                                                }
                                            }
                                        }
                                    }
                                    scan_ips.Add(start_octet1 + "." + start_octet2 + "." + start_octet3 + "." + start_octet4);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only logged; the list-mode block below still runs when scan_mode is
                            // "2".
                            WriteLog("error reading local ip-range. exception: " + ex.ToString(), log_file, "ERROR");
                        }

                        try
                        {
                            if (scan_mode == "2")
                            {
                                // An empty address list ends the job with a red message. In
                                // background mode without a task chain, the whole application also
                                // shuts down.
                                if (string.IsNullOrEmpty(custom_scan_list))
                                {
                                    this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("Es wurden keine Geräte angegeben. Erfassung beendet.") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold }));
                                    WriteLog("could not start scan due to empty ip-list. stopping main_worker.", log_file, "ERROR");
                                    if (background_mode == "1" && string.IsNullOrEmpty(task_chain))
                                    {
                                        this.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
                                    }
                                    return;
                                }
                                // Entries are separated by ';'. The same forms as the one-time
                                // flag apply, except that a bare "0" is a single address here and
                                // only "/p" selects a prefix.
                                string[] add_scan_ip_array = custom_scan_list.Split(';');
                                foreach (string entry in add_scan_ip_array)
                                {
                                    // Only the part before '#' is the address spec; the rest of
                                    // the entry is not used here. For example, "a.b.c.1-5#text"
                                    // adds five addresses.
                                    string add_scan_ip = entry.Split('#')[0];
                                    string[] add_scan_ip_help = add_scan_ip.Split('.');
                                    // An empty or malformed entry is skipped, so the entries after
                                    // it are still scanned.
                                    if (add_scan_ip_help.Length < 4)
                                    {
                                        WriteLog("skipped malformed entry in scan-ip-list: " + entry, log_file, "WARNING");
                                        continue;
                                    }
                                    string helpnet_octet1 = add_scan_ip_help[0];
                                    string helpnet_octet2 = add_scan_ip_help[1];
                                    string helpnet_octet3 = add_scan_ip_help[2];
                                    string helpnet_octet4 = add_scan_ip_help[3];
                                    string helpnet_prefix = helpnet_octet1 + "." + helpnet_octet2 + "." + helpnet_octet3 + ".";
                                    if (helpnet_octet4.Contains('-'))
                                    {
                                        string[] helpnet_range = helpnet_octet4.Split('-');
                                        int range_min = int.Parse(helpnet_range[0]);
                                        int range_max = int.Parse(helpnet_range[1]);
                                        for (int helpnet_last_octet = range_min; helpnet_last_octet < (range_max + 1); helpnet_last_octet++)
                                        {
                                            scan_ips.Add(helpnet_prefix + helpnet_last_octet);
                                        }
                                    }
                                    else if (helpnet_octet4.Contains(','))
                                    {
                                        string[] helpnet_range = helpnet_octet4.Split(',');
                                        foreach (string ip_single in helpnet_range)
                                        {
                                            scan_ips.Add(helpnet_prefix + ip_single);
                                        }
                                    }
                                    else if (helpnet_octet4.Contains('/'))
                                    {
                                        // Same prefix counting as for the one-time flag: 2^(32-p)
                                        // - 2 addresses after the given start address, with the
                                        // same octet carry.
                                        int helpnet_range = int.Parse(helpnet_octet4.Split('/')[1]);
                                        int helpnet_range_count = Convert.ToInt32(Math.Pow(2, 32 - helpnet_range) - 2);
                                        int helpnet_start_octet1 = int.Parse(helpnet_octet1);
                                        int helpnet_start_octet2 = int.Parse(helpnet_octet2);
                                        int helpnet_start_octet3 = int.Parse(helpnet_octet3);
                                        int helpnet_start_octet4 = int.Parse(helpnet_octet4.Split('/')[0]);
                                        for (int range_count = 1; range_count <= helpnet_range_count; range_count++)
                                        {
                                            if (helpnet_start_octet4 < 255)
                                            {
                                                helpnet_start_octet4++;
                                            }
                                            else
                                            {
                                                if (helpnet_start_octet3 < 255)
                                                {
                                                    helpnet_start_octet3++;
                                                    helpnet_start_octet4 = 0;
                                                }
                                                else
                                                {
                                                    if (helpnet_start_octet2 < 255)
                                                    {
                                                        helpnet_start_octet2++;
                                                        helpnet_start_octet3 = 0;
                                                        helpnet_start_octet4 = 0;
                                                    }
                                                    else
                                                    {
                                                        if (helpnet_start_octet1 < 255)
                                                        {
                                                            helpnet_start_octet1++;
                                                            helpnet_start_octet2 = 0;
                                                            helpnet_start_octet3 = 0;
                                                            helpnet_start_octet4 = 0;
                                                        }
                                                    }
                                                }
                                            }
                                            scan_ips.Add(helpnet_start_octet1.ToString() + "." + helpnet_start_octet2.ToString() + "." + helpnet_start_octet3.ToString() + "." + helpnet_start_octet4.ToString());
                                        }
                                    }
                                    else
                                    {
                                        // An entry with no range, list or prefix marker is added
                                        // as a single address, exactly as written before the '#'.
                                        scan_ips.Add(add_scan_ip);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The try wraps the whole entry loop, so a parse error in one entry
                            // stops the list there. Addresses already added are still scanned.
                            WriteLog("error creating scan-ip-list from config. exception: " + ex.ToString(), log_file, "ERROR");
                        }
                    }
                }
                //scan loop
                int scan_counter = scan_ips.Count;
                // progress is an integer percent of the addresses processed so far. The three log
                // flags below make each quarter mark be logged only once.
                int progress = 0;
                int scan_counter_helper = 0;
                int device_counter = 0;

                string log_progress_25 = "no";
                string log_progress_50 = "no";
                string log_progress_75 = "no";

                // Quarter-mark logging is used only for 50 or more addresses; the start message
                // says whether it is on.
                if (scan_counter < 50)
                {
                    WriteLog("starting device scan. number of ips to scan: " + scan_counter.ToString(), log_file, "INFO");
                }
                else
                {
                    WriteLog("starting device scan. number of ips to scan: " + scan_counter.ToString() + " - enabling 25% progress counter in log.", log_file, "INFO");
                }

                // The stop request is checked before each address, so cancellation takes effect
                // between devices, not while one is being queried.
                foreach (string entry in scan_ips)
                {
                    //stop button
                    if (main_worker.CancellationPending)
                    {
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAbbruch durch Benutzer.") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold }));
                        this.Dispatcher.Invoke(() => main_progressbar.Visibility = System.Windows.Visibility.Hidden);
                        this.Dispatcher.Invoke(() => main_progress_label.Visibility = System.Windows.Visibility.Hidden);
                        WriteLog("main_worker stopped by user.", log_file, "WARNING");
                        // Marks the worker result as cancelled. In the foreground, with reports
                        // enabled, the user can still ask for a report. In that case the same
                        // start flag is stored as the exit code, flag_scan_aborted_run_report
                        // makes the next run skip the scan, the UI start is carried over, and the
                        // display is kept. In every case this run ends here without reports or a
                        // task-file update.
                        e.Cancel = true;
                        if (background_mode == "0")
                        {
                            if (run_report == "1")
                            {
                                bool ret_msg = this.Dispatcher.Invoke(() => (System.Windows.MessageBox.Show("Bericht trotzdem erzeugen?", "Abbruch", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes));
                                if (ret_msg)
                                {
                                    main_worker_exitcode = start_flag;
                                    flag_scan_aborted_run_report = true;
                                    if (begin_flag_ui_start)
                                    {
                                        flag_ui_start = true;
                                    }
                                    flag_worker_disable_flush_window = true;
                                }
                            }
                        }
                        return;
                    }
                    //percent progress

                    if (scan_counter != 0)
                    {
                        // Integer percent of the addresses processed; for example, the 3rd of 7
                        // gives 300 / 7 = 42.
                        scan_counter_helper++;
                        progress = 100 * scan_counter_helper / scan_counter;
                        this.Dispatcher.Invoke(() => main_progressbar.Value = progress);
                        this.Dispatcher.Invoke(() => main_progress_label.Content = "Erfassung läuft... " + progress.ToString() + "% - IP: " + entry);
                    }

                    // update_db_file returns an empty string when nothing was recorded for the
                    // address. Otherwise it returns a ';'-separated result: field 0 is shown as
                    // the device type, field 1 as the serial number, and field 3, when "1", marks
                    // collected department counters. Field 2 is not used here.
                    string update_db = update_db_file(entry);
                    if (!string.IsNullOrEmpty(update_db))
                    {
                        // device_counter counts only addresses with a non-empty result; it feeds
                        // the summary after the loop.
                        device_counter++;
                        string printer_devtype = update_db.Split(';')[0];
                        string printer_serialnumber = update_db.Split(';')[1];
                        string dpt_coll_stat = update_db.Split(';')[3];

                        // The first device found replaces the start message with a list heading;
                        // later devices are appended under it.
                        if (device_counter == 1)
                        {
                            this.Dispatcher.Invoke(() => main_display.Inlines.Clear());
                            this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("Erkannte Geräte:\r\n") { Foreground = System.Windows.Media.Brushes.OrangeRed, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold }));
                        }
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\n" + printer_devtype) { Foreground = System.Windows.Media.Brushes.Black, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.SemiBold }));
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run(" #" + printer_serialnumber + " (IP: " + entry + ")") { Foreground = System.Windows.Media.Brushes.Black, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Regular }));
                        // A department note is shown and logged only for devices whose result
                        // marks department counters.
                        if (dpt_coll_stat == "1")
                        {
                            this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run(" - Abteilungszähler erfasst.") { Foreground = System.Windows.Media.Brushes.Black }));
                            WriteLog("SNMP department data collected from " + entry + " (" + printer_devtype + ") - department db updated.", log_file, "INFO");
                        }
                        // Keeps the newest device line in view.
                        this.Dispatcher.Invoke(() => main_display_scroll.ScrollToBottom());
                    }

                    //log progress
                    if (scan_counter != 0)
                    {
                        // The progress display is set again after the device query, with the same
                        // value and address.
                        this.Dispatcher.Invoke(() => main_progressbar.Value = progress);
                        this.Dispatcher.Invoke(() => main_progress_label.Content = "Erfassung läuft... " + progress.ToString() + "% - IP: " + entry);
                    }

                    // Each quarter mark is logged once, at the first address whose percent passes
                    // it. For example, with 200 addresses the 25% mark is logged at the 50th (100
                    // * 50 / 200 = 25).
                    if ((scan_counter > 49) && (log_progress_25 == "no") && (progress > 24))
                    {
                        log_progress_25 = "yes";
                        WriteLog("completed 25% of scanning (IP: " + entry + ")", log_file, "INFO");
                    }
                    if ((scan_counter > 49) && (log_progress_50 == "no") && (progress > 49))
                    {
                        log_progress_50 = "yes";
                        WriteLog("completed 50% of scanning (IP: " + entry + ")", log_file, "INFO");
                    }
                    if ((scan_counter > 49) && (log_progress_75 == "no") && (progress > 74))
                    {
                        log_progress_75 = "yes";
                        WriteLog("completed 75% of scanning (IP: " + entry + ")", log_file, "INFO");
                    }
                }
                System.Threading.Thread.Sleep(1500);

                // Shows the final percent, which stays 0 when the address list was empty, and the
                // number of devices found.
                this.Dispatcher.Invoke(() => main_progress_label.Content = "Erfassung abgeschlossen - " + progress.ToString() + "%");
                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\n\r\nGeräte-Scan abgeschlossen! Anzahl erfasster Geräte: " + device_counter.ToString() + "\r\n") { Foreground = System.Windows.Media.Brushes.Black, FontStyle = System.Windows.FontStyles.Italic, FontWeight = System.Windows.FontWeights.Normal }));

                // With database maintenance enabled, run_db_maintenance is called with false for
                // the device database. If department counters are on, it is also called for the
                // department database. A true result is shown as archived entries.
                if (db_maint != "0")
                {
                    bool shortened_db = this.run_db_maintenance(db_dir, false);
                    if (shortened_db)
                    {
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAlte Datenbank-Einträge wurden archiviert. Siehe Log für weitere Infos.") { Foreground = System.Windows.Media.Brushes.DarkRed, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    }
                    if (dept_mode == "1")
                    {
                        bool shortened_db_dept = this.run_db_maintenance(db_dept_dir, false);
                        if (shortened_db_dept)
                        {
                            this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAlte Datenbank-Abteilungszähler wurden archiviert. Siehe Log für weitere Infos.") { Foreground = System.Windows.Media.Brushes.DarkRed, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                        }
                    }
                }
                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDatenbank wurde aktualisiert.") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));

                WriteLog("device scan completed.", log_file, "INFO");
                System.Threading.Thread.Sleep(1000);
                // Reloads the shown device list on the UI thread so it reflects this scan.
                this.Dispatcher.Invoke(() => update_device_list("", ""));

                // A scan-only job ends here after its task file is updated. The application shuts
                // down only in background mode when nothing is queued, that is, no task chain and
                // no exit code; otherwise the worker simply returns.
                if (run_report == "0")
                {
                    update_task_file_run(task_file, task_file_array);
                    if (background_mode == "1" && string.IsNullOrEmpty(task_chain) && string.IsNullOrEmpty(main_worker_exitcode))
                    {
                        WriteLog("main_worker stopped (running in background and task contains no report). shutting down main application.", log_file, "INFO");
                        this.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
                        return;
                    }
                    else
                    {
                        WriteLog("main_worker stopped (running not background and task contains no report).", log_file, "INFO");
                        return;
                    }
                }
            }
            else
            {
                // Report-only jobs run the same database maintenance before building the reports.
                if (db_maint != "0")
                {
                    bool shortened_db = this.run_db_maintenance(db_dir, false);
                    if (shortened_db)
                    {
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAlte Datenbank-Einträge wurden archiviert. Siehe Log für weitere Infos.") { Foreground = System.Windows.Media.Brushes.DarkRed, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    }
                    if (dept_mode == "1")
                    {
                        bool shortened_db_dept = this.run_db_maintenance(db_dept_dir, false);
                        if (shortened_db_dept)
                        {
                            this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAlte Datenbank-Abteilungszähler wurden archiviert. Siehe Log für weitere Infos.") { Foreground = System.Windows.Media.Brushes.DarkRed, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                        }
                    }
                }
            }

            //prepare reports
            System.Collections.ArrayList device_db_files = new System.Collections.ArrayList();
            // Each file in db_dir stands for one device. The names are collected first; a listing
            // error leaves the list empty, so the report has no rows.
            System.IO.DirectoryInfo dir_info = new System.IO.DirectoryInfo(db_dir);
            string mfp_string = "";
            try
            {
                foreach (System.IO.FileInfo dir_file in dir_info.GetFiles())
                {
                    device_db_files.Add(dir_file.Name);
                }
            }
            catch (Exception ex)
            {
                WriteLog("error reading database folder (or running db maintenance). exception: " + ex.ToString(), log_file, "ERROR");
            }
            // Both stamps are taken once, so every report file of this run shares the same time.
            // The file stamp uses '-' and '_' instead of ':' so it stays valid in Windows file
            // names.
            string file_time_stamp = DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss");
            string pdf_report_date_stamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm");

            //create report directory
            try
            {
                if (!Directory.Exists(rep_dir))
                {
                    Directory.CreateDirectory(rep_dir);
                    WriteLog("report directory created.", log_file, "INFO");
                }
            }
            catch (Exception ex)
            {
                WriteLog("error creating report folder. exception: " + ex.ToString(), log_file, "ERROR");
            }
            string report_file_name = "";
            string rep_pdf_file = "";
            string rep_csv_file = "";
            // The base name is rep_dir\Zählerstände_<customer>[_<description>]_<stamp>, and the
            // extension is added per format. For example, customer 1234 without a description
            // gives ...\Zählerstände_1234_<stamp>.pdf.
            if (!string.IsNullOrEmpty(add_desc))
            {
                report_file_name = rep_dir + "\\" + @"Zählerstände_" + cust_no + "_" + add_desc + "_" + file_time_stamp;
            }
            else
            {
                report_file_name = rep_dir + "\\" + "Zählerstände_" + cust_no + "_" + file_time_stamp;
            }
            if ((rep_pdf == "1") || (rep_csv == "1"))
            {
                //check sort order
                System.Data.DataTable helptable = new System.Data.DataTable();
                string pdf_report_table_data = "";
                try
                {
                    helptable.Columns.Add("0", typeof(string));
                    helptable.Columns.Add("1", typeof(string));
                    helptable.Columns.Add("2", typeof(string));
                    helptable.Columns.Add("3", typeof(string));
                    helptable.Columns.Add("4", typeof(string));
                    helptable.Columns.Add("5", typeof(int));
                    helptable.Columns.Add("6", typeof(int));
                    helptable.Columns.Add("7", typeof(int));
                    helptable.Columns.Add("8", typeof(int));
                    helptable.Columns.Add("9", typeof(string));
                    foreach (string db_file in device_db_files)
                    {
                        try
                        {
                            // The third line of a device file supplies its fixed fields: indexes
                            // 1, 2, 4 and 5, with the address at index 3. The last line supplies
                            // the latest reading: a time stamp and four counters. A file with
                            // fewer than three lines makes ElementAtOrDefault return null, so
                            // Split throws and the catch below skips the file.
                            string[] device_info_helper1 = System.IO.File.ReadLines(db_dir + "\\" + db_file).ElementAtOrDefault(2).Split(';');
                            string[] device_info_helper2 = System.IO.File.ReadLines(db_dir + "\\" + db_file).Last().Split(';');
                            string[] helpip = device_info_helper1[3].Split('.');
                            // int.Parse with "D3" pads each octet, e.g. "9" becomes "009". A
                            // non-numeric octet throws, which drops this file from the report.
                            helpip[0] = (int.Parse(helpip[0])).ToString("D3");
                            helpip[1] = (int.Parse(helpip[1])).ToString("D3");
                            helpip[2] = (int.Parse(helpip[2])).ToString("D3");
                            helpip[3] = (int.Parse(helpip[3])).ToString("D3");
                            string helpip_fix = string.Join(".", helpip);
                            // A file that cannot be read or parsed is logged and left out of the
                            // report; the files after it are still added.
                            helptable.Rows.Add(new object[]{
                                device_info_helper1[1],
                                device_info_helper1[2],
                                helpip_fix,
                                device_info_helper1[4],
                                device_info_helper2[0],
                                int.Parse(device_info_helper2[1]),
                                int.Parse(device_info_helper2[2]),
                                int.Parse(device_info_helper2[3]),
                                int.Parse(device_info_helper2[4]),
                                device_info_helper1[5]
                            });
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error creating table data for " + db_file + ". exception: " + ex.ToString(), log_file, "ERROR");
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("error creating table data. exception: " + ex.ToString(), log_file, "ERROR");
                }

                // The sort expression is the configured column number plus ASC, or DESC when
                // sort_report_dir is "1". An invalid expression is logged, and the rows keep their
                // file-listing order.
                System.Data.DataView helpview = new System.Data.DataView(helptable);
                string asc_desc = " ASC";
                if (sort_report_dir == "1")
                {
                    asc_desc = " DESC";
                }
                try
                {
                    helpview.Sort = sort_report + asc_desc;
                }
                catch (Exception ex)
                {
                    WriteLog("error sorting report table data. exception: " + ex.ToString(), log_file, "ERROR");
                }

                //generate csv report file
                bool csv_skip_flag = false;
                // AppendText creates the file, so the header is written first. Each row below is
                // appended with its own open and close.
                if (rep_csv == "1")
                {
                    rep_csv_file = report_file_name + ".csv";
                    //create file and add csv header
                    try
                    {
                        using (System.IO.StreamWriter file_helper = System.IO.File.AppendText(rep_csv_file))
                        {
                            file_helper.WriteLine("mfp_devtype;mfp_serialnumber;mfp_ip;mfp_hostname;scan_datetime;mfp_pcounter;mfp_bwcounter;mfp_colcounter;mfp_scncounter");
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("error creating csv header in report file. exception: " + ex.ToString(), log_file, "ERROR");
                    }
                }

                //main loop
                try
                {
                    foreach (System.Data.DataRowView entry in helpview)
                    {
                        string[] dev_ip_help = entry[2].ToString().Split('.');
                        dev_ip_help[0] = (int.Parse(dev_ip_help[0])).ToString("D1");
                        dev_ip_help[1] = (int.Parse(dev_ip_help[1])).ToString("D1");
                        dev_ip_help[2] = (int.Parse(dev_ip_help[2])).ToString("D1");
                        dev_ip_help[3] = (int.Parse(dev_ip_help[3])).ToString("D1");
                        string dev_ip_fix = string.Join(".", dev_ip_help);
                        if (!string.IsNullOrEmpty(entry[9].ToString()))
                        {
                            dev_ip_fix = dev_ip_fix + "§(" + entry[9].ToString() + ")";
                        }
                        // Collects one "<br>type (#serial)" line per device, in report order, for
                        // the mail body. It stays empty when neither device report is enabled.
                        mfp_string = mfp_string + "<br>" + entry[0].ToString() + " (#" + entry[1].ToString() + ")";
                        if (rep_pdf == "1")
                        {
                            try
                            {
                                // The reading time must match "dd.MM.yyyy HH:mm". If the reading
                                // is older than highlight_old_mfps days and that setting is not
                                // "0", every cell of the row gets a '$' suffix; for example, a
                                // 45-day-old reading with a setting of 30. A failed parse leaves
                                // only this device out of the PDF; its CSV row is still written.
                                DateTime helpdate1 = DateTime.ParseExact(entry[4].ToString(), "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.CurrentCulture);
                                TimeSpan helpdate2 = DateTime.Now - helpdate1;
                                string highlightvalue = "";
                                if ((helpdate2.TotalDays > int.Parse(highlight_old_mfps)) && (highlight_old_mfps != "0"))
                                {
                                    highlightvalue = "$";
                                }
                                // The PDF table is one flat string of nine ';'-terminated cells
                                // per device. The value -1 in the last three counters becomes an
                                // empty cell; the first counter is written as stored.
                                pdf_report_table_data = pdf_report_table_data
                                    + entry[0].ToString() + highlightvalue + ";"
                                    + entry[1].ToString() + highlightvalue + ";"
                                    + dev_ip_fix + highlightvalue + ";"
                                    + entry[3].ToString() + highlightvalue + ";"
                                    + entry[4].ToString() + highlightvalue + ";"
                                    + entry[5].ToString() + highlightvalue + ";"
                                    + entry[6].ToString().Replace("-1", "") + highlightvalue + ";"
                                    + entry[7].ToString().Replace("-1", "") + highlightvalue + ";"
                                    + entry[8].ToString().Replace("-1", "") + highlightvalue + ";";
                            }
                            catch (Exception ex)
                            {
                                WriteLog("error creating pdf report data table. exception: " + ex.ToString(), log_file, "ERROR");
                            }
                        }
                        if (rep_csv == "1")
                        {
                            try
                            {
                                using (System.IO.StreamWriter file_helper = System.IO.File.AppendText(rep_csv_file))
                                {
                                    // The bracketed suffix added for the PDF is cut off at '§', so
                                    // the CSV address column holds the plain address.
                                    if (dev_ip_fix.Contains('§'))
                                    {
                                        dev_ip_fix = dev_ip_fix.Split('§')[0];
                                    }
                                    file_helper.WriteLine(entry[0].ToString() + ";" + entry[1].ToString() + ";" + dev_ip_fix + ";" + entry[3].ToString() + ";" + entry[4].ToString() + ";" + entry[5].ToString() + ";" + entry[6].ToString().Replace("-1", "") + ";" + entry[7].ToString().Replace("-1", "") + ";" + entry[8].ToString().Replace("-1", ""));
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog("error creating csv header in report file. exception: " + ex.ToString(), log_file, "ERROR");
                                // A failed CSV write only suppresses the success log line below;
                                // later rows are still tried.
                                csv_skip_flag = true;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(pdf_report_table_data))
                    {
                        // Drops the final ';' so Split later gives exactly nine cells per row,
                        // with no empty cell at the end.
                        pdf_report_table_data = pdf_report_table_data.Substring(0, pdf_report_table_data.Length - 1);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("error creating report data table. exception: " + ex.ToString(), log_file, "ERROR");
                }
                if ((rep_csv == "1") && (!csv_skip_flag))
                {
                    WriteLog("csv report file generated: " + rep_csv_file, log_file, "INFO");
                }
                if (rep_pdf == "1")
                {
                    //generate pdf report file
                    rep_pdf_file = report_file_name + ".pdf";
                    try
                    {
                        //calculate total pages
                        int total_pages_int = device_db_files.Count;
                        decimal total_pages_dec = Math.Ceiling((decimal)total_pages_int / 18);
                        if (total_pages_dec == 0)
                        {
                            total_pages_dec = 1;
                        }
                        // Builds a new PDF with one landscape page, titled with the product name.
                        var doc = new PdfSharp.Pdf.PdfDocument();
                        doc.Info.Title = prod_name;
                        PdfSharp.Pdf.PdfPage page = doc.AddPage();
                        page.Orientation = PdfSharp.PageOrientation.Landscape;
                        var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                        int header_page_counter = 1;
                        // The first page gets its header and footer before the table is drawn.
                        // pdfTable receives the document, page and graphics, together with the
                        // same date and page total.
                        pdfHeadFoot(gfx, page, doc, pdf_report_date_stamp, header_page_counter, total_pages_dec, "standard");
                        if (!string.IsNullOrEmpty(pdf_report_table_data))
                        {
                            string[] table_float = pdf_report_table_data.Split(';');
                            pdfTable(table_float, doc, page, gfx, 90, PdfSharp.Drawing.XFontStyleEx.Regular, pdf_report_date_stamp, total_pages_dec, "standard");
                        }
                        // A save error is caught below and logged; the path in rep_pdf_file is
                        // still used afterwards for opening or attaching.
                        doc.Save(rep_pdf_file);
                        WriteLog("pdf report file generated: " + rep_pdf_file, log_file, "INFO");
                    }
                    catch (Exception ex)
                    {
                        WriteLog("error creating pdf report file. exception: " + ex.ToString(), log_file, "ERROR");
                    }
                }
            }

            //dept report
            bool generate_dept_reports = false;
            string dept_report_file_name = "";
            string rep_dept_pdf_file = "";
            string rep_dept_csv_file = "";
            // Department reports need dept_mode "1", an existing department folder, and at least
            // one entry in it.
            if (dept_mode == "1")
            {
                if (Directory.Exists(db_dept_dir))
                {
                    // EnumerateFileSystemEntries counts folders as well as files when deciding
                    // whether the department database is empty.
                    if (Directory.EnumerateFileSystemEntries(db_dept_dir).Any())
                    {
                        //create temp-file-folder
                        string dept_temp_dir = db_dept_dir + "\\" + "tmp";
                        try
                        {
                            if (!Directory.Exists(dept_temp_dir))
                            {
                                // tmp lies inside db_dept_dir, but GetFiles lists only files, so
                                // the folder itself is never read as a department file.
                                Directory.CreateDirectory(dept_temp_dir);
                            }
                            System.IO.DirectoryInfo source_dir_info = new System.IO.DirectoryInfo(db_dept_dir);
                            foreach (System.IO.FileInfo source_dir_file in source_dir_info.GetFiles())
                            {
                                // Each department file name starts with the department code before
                                // the first '_'. The last line of each file, fields 1 to 4, is
                                // appended to tmp\<code>.tmp, so all files of one department
                                // become lines of one temp file; for example, A12_x and A12_y both
                                // feed A12.tmp.
                                string[] source_dir_file_parted = source_dir_file.Name.Split('_');
                                string temp_dir_file = dept_temp_dir + "\\" + source_dir_file_parted[0] + ".tmp";
                                // The file is read through to its last line. An empty file makes
                                // Last throw, which ends the temp-file step for all remaining
                                // files.
                                string[] source_file_content_last_line = System.IO.File.ReadLines(db_dept_dir + "\\" + source_dir_file.Name).Last().Split(';');
                                using (StreamWriter file_helper = File.AppendText(temp_dir_file))
                                {
                                    file_helper.WriteLine(source_file_content_last_line[1] + ";" + source_file_content_last_line[2] + ";" + source_file_content_last_line[3] + ";" + source_file_content_last_line[4]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error creating temp files for department-report. exception: " + ex.ToString(), log_file, "ERROR");
                        }

                        //set filenames
                        if (!string.IsNullOrEmpty(add_desc))
                        {
                            // Department files use the same naming as the device report, with the
                            // prefix Abteilungszähler_. A path stays empty when that format is
                            // disabled.
                            dept_report_file_name = rep_dir + "\\" + @"Abteilungszähler_" + cust_no + "_" + add_desc + "_" + file_time_stamp;
                        }
                        else
                        {
                            dept_report_file_name = rep_dir + "\\" + "Abteilungszähler_" + cust_no + "_" + file_time_stamp;
                        }
                        if (rep_dept_pdf == "1")
                        {
                            rep_dept_pdf_file = dept_report_file_name + ".pdf";
                        }
                        if (rep_dept_csv == "1")
                        {
                            rep_dept_csv_file = dept_report_file_name + ".csv";
                        }

                        //generate report files
                        System.IO.DirectoryInfo temp_dir_info = new System.IO.DirectoryInfo(dept_temp_dir);
                        // Collects five cells per department for the PDF, in the order the temp
                        // files are listed.
                        string table_dept_string = "";
                        try
                        {
                            foreach (System.IO.FileInfo temp_dir_file in temp_dir_info.GetFiles())
                            {
                                string[] file_lines = System.IO.File.ReadAllLines(dept_temp_dir + "\\" + temp_dir_file.Name);
                                string dept_code = "";
                                if (temp_dir_file.Name.Length > 3)
                                {
                                // The code is the temp file name without its four-character ".tmp"
                                // ending.
                                dept_code = temp_dir_file.Name.Substring(0, temp_dir_file.Name.Length - 4);
                                }
                                int pcount_helper = 0;
                                int mono_helper = 0;
                                int color_helper = 0;
                                int scan_helper = 0;
                                // Sums each of the four counters over all lines of the department;
                                // for example, 100;80;20;5 and 50;50;0;1 give 150;130;20;6. A bad
                                // line throws, which ends merging for all remaining departments.
                                foreach (string file_line in file_lines)
                                {
                                    string[] device_counter_helper = file_line.Split(';');
                                    pcount_helper = pcount_helper + Int32.Parse(device_counter_helper[0]);
                                    mono_helper = mono_helper + Int32.Parse(device_counter_helper[1]);
                                    color_helper = color_helper + Int32.Parse(device_counter_helper[2]);
                                    scan_helper = scan_helper + Int32.Parse(device_counter_helper[3]);
                                }
                                if (rep_dept_csv == "1")
                                {
                                    // The header is written only when the file is new. The four
                                    // empty placeholder columns keep the device CSV's layout: the
                                    // code in the first column and the counters in columns six to
                                    // nine.
                                    if (!System.IO.File.Exists(rep_dept_csv_file))
                                    {
                                        using (System.IO.StreamWriter file_helper = System.IO.File.AppendText(rep_dept_csv_file))
                                        {
                                            file_helper.WriteLine("dept_code;placeholder1;placeholder2;placeholder3;placeholder4;dept_pcounter;dept_bwcounter;dept_colcounter;dept_scncounter");
                                        }
                                    }
                                    using (System.IO.StreamWriter dept_csv_helper = System.IO.File.AppendText(rep_dept_csv_file))
                                    {
                                        dept_csv_helper.WriteLine(dept_code + ";;;;;" + pcount_helper.ToString() + ";" + mono_helper.ToString() + ";" + color_helper.ToString() + ";" + scan_helper.ToString());
                                    }
                                }
                                if (rep_dept_pdf == "1")
                                {
                                    table_dept_string = table_dept_string + dept_code + ";" + pcount_helper.ToString() + ";" + mono_helper.ToString() + ";" + color_helper.ToString() + ";" + scan_helper.ToString() + ";";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error merging department temp files. exception: " + ex.ToString(), log_file, "ERROR");
                        }
                        try
                        {
                            if (rep_dept_pdf == "1")
                            {
                                //calculate total pages
                                int total_pages_int = temp_dir_info.GetFiles().Length;
                                decimal total_pages_dec = Math.Ceiling((decimal)total_pages_int / 18);
                                if (total_pages_dec == 0)
                                {
                                    total_pages_dec = 1;
                                }
                                var doc = new PdfSharp.Pdf.PdfDocument();
                                PdfSharp.Pdf.PdfPage page = doc.AddPage();
                                var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                                doc.Info.Title = prod_name;
                                page.Orientation = PdfSharp.PageOrientation.Portrait;
                                int header_page_counter = 1;
                                pdfHeadFoot(gfx, page, doc, pdf_report_date_stamp, header_page_counter, total_pages_dec, "dept");
                                if (!string.IsNullOrEmpty(table_dept_string))
                                {
                                    // Drops the trailing ';' so Split gives exactly five cells per
                                    // department.
                                    table_dept_string = table_dept_string.Substring(0, table_dept_string.Length - 1);
                                    string[] table_float = table_dept_string.Split(';');
                                    pdfTable(table_float, doc, page, gfx, 90, PdfSharp.Drawing.XFontStyleEx.Regular, pdf_report_date_stamp, total_pages_dec, "dept");
                                }
                                try
                                {
                                    // A save error is caught here, so the temp folder is still
                                    // deleted and the missing file is reported below.
                                    doc.Save(rep_dept_pdf_file);
                                }
                                catch (Exception ex)
                                {
                                    WriteLog("error saving pdf department report file. exception: " + ex.ToString(), log_file, "ERROR");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error creating pdf department report. exception: " + ex.ToString(), log_file, "ERROR");
                        }
                        //delete temp folder
                        try
                        {
                            // The temp folder must be removed after each run. The temp files are
                            // appended to, so any left behind would be summed again in the next
                            // report. A failed delete is only logged.
                            Directory.Delete(dept_temp_dir, true);
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error deleting temp folder. exception: " + ex.ToString(), log_file, "ERROR");
                        }
                        // generate_dept_reports becomes true if either department file now exists
                        // on disk. A format that is enabled but has no file gets a grey notice and
                        // a warning.
                        if (System.IO.File.Exists(rep_dept_pdf_file))
                        {
                            generate_dept_reports = true;
                            WriteLog("department pdf report file generated: " + rep_dept_pdf_file, log_file, "INFO");
                        }
                        else
                        {
                            if (rep_dept_pdf == "1")
                            {
                                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDer PDF Abteilungszähler-Bericht konnte nicht generiert werden.") { Foreground = System.Windows.Media.Brushes.DarkGray, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                                WriteLog("department pdf report file is skipped, because no dept-counters could be found.", log_file, "WARNING");
                            }
                        }
                        if (System.IO.File.Exists(rep_dept_csv_file))
                        {
                            generate_dept_reports = true;
                            WriteLog("department csv report file generated: " + rep_dept_csv_file, log_file, "INFO");
                        }
                        else
                        {
                            if (rep_dept_csv == "1")
                            {
                                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDer CSV Abteilungszähler-Bericht konnte nicht generiert werden.") { Foreground = System.Windows.Media.Brushes.DarkGray, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                                WriteLog("department csv report file is skipped, because no dept-counters could be found.", log_file, "WARNING");
                            }
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDer Abteilungszähler-Bericht wurde nicht generiert, da die Abteilungszähler-Datenbank leer ist.") { Foreground = System.Windows.Media.Brushes.DarkGray, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                        WriteLog("department report file is skipped, because department database is empty.", log_file, "WARNING");
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDer Abteilungszähler-Bericht wurde nicht generiert, da keine Abteilungszähler vorhanden sind.") { Foreground = System.Windows.Media.Brushes.DarkGray, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    WriteLog("department report file is skipped, because department database doesnt exist.", log_file, "WARNING");
                }
            }
            else
            {
                // Department output requested while department counting is off is reported in red
                // and skipped.
                if ((rep_dept_pdf == "1") || (rep_dept_csv == "1"))
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDer Abteilungszähler-Bericht wurde nicht erstellt, da die Abteilungszähler-Erfassung deaktiviert ist.") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    WriteLog("department report is skipped, because department counter collection is disabled in settings.", log_file, "WARNING");
                }
            }

            //sendmail
            if ((background_mode == "0") && (mail_mode == "1"))
            {
                // Only foreground jobs in mail mode 1 ask. The result is true for No, which
                // switches this run to local handling (mode 0); Yes keeps sending.
                bool ret_msg = this.Dispatcher.Invoke(() => (System.Windows.MessageBox.Show("Soll der Report wie konfiguriert an " + to_mail + " versendet werden?", "Hinweis", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No));
                if (ret_msg)
                {
                    mail_mode = "0";
                }
            }
            if (mail_mode == "0")
            {
                // Mode 0 only stores the reports. The status text depends on whether department
                // reports exist and whether a device report was enabled.
                if (!generate_dept_reports)
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nZähler-Bericht(e) gespeichert!") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                }
                else
                {
                    if ((rep_pdf == "1") || (rep_csv == "1"))
                    {
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nGesamt-Zählerbericht und Abteilungszähler gespeichert!") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAbteilungszähler gespeichert!") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    }
                }
                // In background mode, nothing is opened. In the foreground, each enabled report is
                // opened with its associated program. UseShellExecute is set because Process.Start
                // otherwise expects an executable rather than a document.
                if (background_mode == "1")
                {
                    WriteLog("mail-mode is unset and background_mode is enabled - no further action.", log_file, "INFO");
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nÖffne erstellte(n) Bericht(e)...") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    if (rep_pdf == "1")
                    {
                        try
                        {
                            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(rep_pdf_file);
                            psi.UseShellExecute = true;
                            System.Diagnostics.Process.Start(psi);
                            WriteLog("successfully opened report pdf file.", log_file, "INFO");
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error opening report pdf file. exception: " + ex.ToString(), log_file, "ERROR");
                        }
                    }
                    if (rep_csv == "1")
                    {
                        try
                        {
                            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(rep_csv_file);
                            psi.UseShellExecute = true;
                            System.Diagnostics.Process.Start(psi);
                            WriteLog("successfully opened report csv file.", log_file, "INFO");
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error opening report csv file. exception: " + ex.ToString(), log_file, "ERROR");
                        }
                    }
                    // Department files are opened only when at least one was generated, and only
                    // in the enabled formats.
                    if (generate_dept_reports)
                    {
                        if (rep_dept_pdf == "1")
                        {
                            try
                            {
                                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(rep_dept_pdf_file);
                                psi.UseShellExecute = true;
                                System.Diagnostics.Process.Start(psi);
                                WriteLog("successfully opened dept_report pdf file.", log_file, "INFO");
                            }
                            catch (Exception ex)
                            {
                                WriteLog("error opening dept_report pdf file. exception: " + ex.ToString(), log_file, "ERROR");
                            }
                        }
                        if (rep_dept_csv == "1")
                        {
                            try
                            {
                                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(rep_dept_csv_file);
                                psi.UseShellExecute = true;
                                System.Diagnostics.Process.Start(psi);
                                WriteLog("successfully opened dept_report csv file.", log_file, "INFO");
                            }
                            catch (Exception ex)
                            {
                                WriteLog("error opening dept_report csv file. exception: " + ex.ToString(), log_file, "ERROR");
                            }
                        }
                    }
                }
            }
            if (mail_mode == "1")
            {
                // Mode 1 sends the reports directly to to_mail, with cc_address as copy. Without a
                // recipient, the reports are kept and a warning is logged.
                if (!string.IsNullOrEmpty(to_mail))
                {
                    try
                    {
                        string mail_subject = "";
                        string mail_body = "";
                        string mail_attachments = "";
                        string ks_subject_string = "";
                        // The subject gets "KS<ks_target>" when ks_target is set and the
                        // description when add_desc is set.
                        if (!string.IsNullOrEmpty(ks_target))
                        {
                            ks_subject_string = "KS" + ks_target + " ";
                        }
                        if (!string.IsNullOrEmpty(add_desc))
                        {
                            mail_subject = "MFP-Zählerstände " + ks_subject_string + "Kd. " + cust_no + " - " + add_desc;
                            mail_body = "Im Anhang befinden sich die Zählerstände des Kunden mit der Kundennummer " + cust_no + " - " + add_desc + ".";
                        }
                        else
                        {
                            mail_subject = "MFP-Zählerstände " + ks_subject_string + "Kd. " + cust_no;
                            mail_body = "Im Anhang befinden sich die Zählerstände des Kunden mit der Kundennummer " + cust_no + ".";
                        }
                        // The body is text joined with <br> markers. It lists the reported devices
                        // when any were collected and always ends with the program version.
                        if (!string.IsNullOrEmpty(mfp_string))
                        {
                            mail_body = mail_body + "<br><br>Die folgenden MFPs sind Bestandteil dieses Berichts:";
                            mail_body = mail_body + mfp_string;
                        }
                        mail_body = mail_body + "<br><br>Programmversion: " + prg_version;

                        // Attachments are the enabled report paths joined by ';', with the
                        // trailing separator removed, e.g. "<pdf path>;<csv path>".
                        if (rep_pdf == "1")
                        {
                            mail_attachments = mail_attachments + rep_pdf_file + ";";
                        }
                        if (rep_csv == "1")
                        {
                            mail_attachments = mail_attachments + rep_csv_file + ";";
                        }
                        if (generate_dept_reports)
                        {
                            if (rep_dept_pdf == "1")
                            {
                                mail_attachments = mail_attachments + rep_dept_pdf_file + ";";
                            }
                            if (rep_dept_csv == "1")
                            {
                                mail_attachments = mail_attachments + rep_dept_csv_file + ";";
                            }
                        }
                        if (!string.IsNullOrEmpty(mail_attachments))
                        {
                            mail_attachments = mail_attachments.Substring(0, mail_attachments.Length - 1);
                        }
                        // send_mail returns an empty string on success and error text otherwise.
                        // For the text "internal mime error", no detail or background-retry lines
                        // are shown.
                        string send_mail_return = send_mail(to_mail, cc_address, mail_subject, mail_body, mail_attachments, false);
                        if (string.IsNullOrEmpty(send_mail_return))
                        {
                            if (!generate_dept_reports)
                            {
                                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nZähler-Bericht(e) gespeichert und E-Mail erfolgreich versendet!") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                            }
                            else
                            {
                                if ((rep_pdf == "1") || (rep_csv == "1"))
                                {
                                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nZähler-Bericht(e) und Abteilungszähler gespeichert und E-Mail erfolgreich versendet!") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAbteilungszähler gespeichert und E-Mail erfolgreich versendet!") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                                }
                            }
                            WriteLog("mail is sent successfully (mail-mode 1).", log_file, "INFO");
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nFehler beim Senden der E-Mail!") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                            if (send_mail_return != "internal mime error")
                            {
                                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nFehlertext: " + send_mail_return) { Foreground = System.Windows.Media.Brushes.DarkGray, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Normal }));
                                this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDie Übertragung wird im Hintergrund erneut gestartet!") { Foreground = System.Windows.Media.Brushes.DarkGray, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception while building or sending is shown as a failed mail and
                        // logged; the job then goes on to the task-file update.
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nFehler beim Senden der E-Mail!") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                        WriteLog("critical error sending report (mail_mode 1). exception: " + ex.ToString(), log_file, "ERROR");
                    }
                }
                else
                {
                    // Without a recipient, the reports are still kept, so the message reports a
                    // successful save.
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nDer Bericht wurde erfolgreich gespeichert.") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    WriteLog("no mail is sent due to missing target-mail-address (mail-mode 1).", log_file, "WARNING");
                }
            }
            if (mail_mode == "2")
            {
                try
                {
                    string ks_subject_string = "";
                    if (!string.IsNullOrEmpty(ks_target))
                    {
                        ks_subject_string = "KS" + ks_target + " ";
                    }
                    // The subject follows the same pattern as mode 1.
                    string mail_subject = "MFP-Zählerstände " + ks_subject_string + "Kd. " + cust_no;
                    if (!string.IsNullOrEmpty(add_desc))
                    {
                        mail_subject = "MFP-Zählerstände " + ks_subject_string + "Kd. " + cust_no + " - " + add_desc;
                    }
                    // The body asks the receiver to forward the message to to_mail.
                    string mail_body = "Im Anhang befinden sich die Zählerstände der im Netzwerk angeschlossenen MFPs. Bitte leiten Sie diese Nachricht an " + to_mail + " weiter!";
                    if (!string.IsNullOrEmpty(mfp_string))
                    {
                        mail_body = mail_body + "<br><br>Die folgenden MFPs sind Bestandteil dieses Berichts:";
                        mail_body = mail_body + mfp_string;
                    }
                    mail_body = mail_body + "<br><br>Programmversion: " + prg_version;
                    string mail_attachments = "";
                    if (rep_pdf == "1")
                    {
                        mail_attachments = mail_attachments + rep_pdf_file + ";";
                    }
                    if (rep_csv == "1")
                    {
                        mail_attachments = mail_attachments + rep_csv_file + ";";
                    }
                    if (generate_dept_reports)
                    {
                        if (rep_dept_pdf == "1")
                        {
                            mail_attachments = mail_attachments + rep_dept_pdf_file + ";";
                        }
                        if (rep_dept_csv == "1")
                        {
                            mail_attachments = mail_attachments + rep_dept_csv_file + ";";
                        }
                    }
                    if (!string.IsNullOrEmpty(mail_attachments))
                    {
                        mail_attachments = mail_attachments.Substring(0, mail_attachments.Length - 1);
                    }
                    // With the last argument true, the returned value is passed to the shell below
                    // to be opened, so it is used as a file path, not as an error text.
                    string mail_result = send_mail(to_mail, cc_address, mail_subject, mail_body, mail_attachments, true);
                    WriteLog("mail is generated successfully (mail-mode 2). trying to open eml...", log_file, "INFO");
                    if (generate_dept_reports)
                    {
                        if ((rep_pdf == "1") || (rep_csv == "1"))
                        {
                            this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nZähler-Bericht(e) und Abteilungszähler gespeichert! E-Mail wird generiert...") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nAbteilungszähler gespeichert! E-Mail wird generiert...") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nZähler-Bericht(e) gespeichert! E-Mail wird generiert...") { Foreground = System.Windows.Media.Brushes.DarkCyan, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    }
                    // Opens the generated message with its associated program. Any error here
                    // lands in the catch below.
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(mail_result);
                    psi.UseShellExecute = true;
                    System.Diagnostics.Process.Start(psi);

                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nFehler beim Generieren der E-Mail!") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Bold }));
                    this.Dispatcher.Invoke(() => main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nFehlertext: " + ex.Message) { Foreground = System.Windows.Media.Brushes.White, FontStyle = System.Windows.FontStyles.Oblique, FontWeight = System.Windows.FontWeights.Normal }));
                    WriteLog("error generating mail (mail-mode 2). exception: " + ex.ToString(), log_file, "ERROR");
                    // A failure here ends the worker without the task-file update and without the
                    // background shutdown below.
                    return;
                }
            }
            // Records the run in the task file; for built-in modes the path is empty and the lines
            // are null.
            update_task_file_run(task_file, task_file_array);
            // The application shuts down only for background jobs that queued nothing. Otherwise
            // main_worker_exitcode or the task chain stays set when the worker returns.
            if (background_mode == "1" && string.IsNullOrEmpty(task_chain) && string.IsNullOrEmpty(main_worker_exitcode))
            {
                System.Threading.Thread.Sleep(1000);
                WriteLog("main_worker stopped (background_mode enabled). shutting down main application.", log_file, "INFO");
                this.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
            }
            else WriteLog("main_worker finished.", log_file, "INFO");
        }
    }
}
