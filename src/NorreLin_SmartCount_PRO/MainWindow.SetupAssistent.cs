/*
 * Runs the setup assistant dialog and turns its answers into the application's scheduled task
 * files and config fields. When the dialog is confirmed, setup_assistent first works out the
 * report months and picks the report and notification recipients from the dialog's index choices.
 * It then removes the current schedule, empties task_dir and writes fresh .tsk files: an update
 * task, a device discovery task and, when counter sending is on, one report task, with a hidden
 * chained task in the redirect case. After that it re-registers the tasks, copies the answers into
 * the window's fields, stores the SMTP password as encrypted hex, saves through update_config and
 * restarts the application. A cancelled dialog skips the task rewrite but still saves and
 * restarts, and each stage has its own try block, so a failure is shown and logged while later
 * stages still run.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace NorreLin_SmartCount_PRO
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Takes no arguments and returns nothing: its inputs are the window's current config
        /// fields plus the dialog's answers, and its results are the task files, the updated fields
        /// and the restart.
        /// </summary>
        public void setup_assistent()
        {
            // determine mail settings
            string mail_mode_update_var = "";
            // A non-empty smtp_server marks the current setup as custom and is handed to the
            // dialog as its mail mode hint.
            if (!String.IsNullOrEmpty(smtp_server)) { mail_mode_update_var = "custom"; }
            // This check runs after the one above, so a login in the preset mail domain yields
            // "rr" even when a server is also set.
            if (smtp_user.Contains("@dealer-mail.example")) { mail_mode_update_var = "rr"; }

            // These preset SMTP values go to the dialog and are only copied into the config later
            // when mail mode "1" is chosen. They stay empty strings unless the licensee passes the
            // length check below.
            string smtp_server_tmp = ""; 
            string smtp_port_tmp = "";
            string smtp_ssltls_tmp = "";
            string from_address_tmp = "";
            string smtp_user_tmp = "";

            // Only a licensee of exactly three characters gets the preset server, port 587 and the
            // TLS flag "1"; any other length leaves all five presets empty.
            if (licensee.Length == 3)
            {
                smtp_server_tmp = "smtp.ionos.de";
                smtp_port_tmp = "587";
                smtp_ssltls_tmp = "1";
                // The sender and the login get the same value, with the licensee placed between a
                // fixed prefix and the preset domain.
                from_address_tmp = "zaehlererfassung." + licensee + "@dealer-mail.example";
                smtp_user_tmp = "zaehlererfassung." + licensee + "@dealer-mail.example";
            }

            // call setup assistent dialog
            SetupAssistent setup_window = new SetupAssistent(cust_no, licensee, mail_mode_update_var, smtp_server_tmp, smtp_user_tmp, from_address_tmp, smtp_ssltls_tmp, smtp_port_tmp, order_tb_at_near_empty, activate_order_new_mfp);
            // ShowDialog returns a nullable bool, and only an explicit true takes the
            // configuration path. False or null, for example when the window is closed, goes to
            // the else branch, which saves and restarts without touching any task files.
            if (setup_window.ShowDialog() == true)
            {
                // determine returned variables from setup
                string mail_mode_input = setup_window.mail_mode_input;
                // cust_no_input is applied to cust_no only inside the configuration try block
                // below, so if that block fails the old customer number is kept.
                string cust_no_input = setup_window.cust_no_input;
                string smtp_pwd_input = setup_window.smtp_pwd_input;
                // A value of "1" turns on counter reports and gates three things below: the month
                // list, the choice of report recipient and the writing of any report task file.
                string send_counters_input = setup_window.send_counters_input;
                string cc_report_input = setup_window.cc_report_input;
                string manual_report_input = setup_window.manual_report_input;
                // A value of "1" gates the notification recipient, selects the repeating variant
                // of the update task and is stored as notifications.
                string order_supplies_input = setup_window.order_supplies_input;
                string cc_notify_input = setup_window.cc_notify_input;
                string manual_notify_input = setup_window.manual_notify_input;
                // task_time_input and task_day_input are copied verbatim into task_time and
                // task_day of whichever report task gets written.
                string task_time_input = setup_window.task_time_input;
                string task_day_input = setup_window.task_day_input;
                // task_month_input is the first report month as a number, expanded into a
                // comma-separated two-digit list below.
                int task_month_input = setup_window.task_month_input;
                string task_rotation_input = setup_window.task_rotation_input;
                string task_add_input = setup_window.task_add_input;
                string lock_settings_input = setup_window.lock_settings_input;
                string order_tb_at_near_empty_input = setup_window.order_tb_at_near_empty_input;
                string order_new_device_input = setup_window.order_new_device_input;
                // rr_counter_input and rr_notify_input are indexes 0 to 10 into the fixed
                // recipient tables below, where 10 selects the address the user typed by hand.
                int rr_counter_input = setup_window.rr_counter_input;
                int rr_notify_input = setup_window.rr_notify_input;

                // set one time send flag
                string task_cycle_once_var = "0";
                // Any non-empty one-time entry sets task_cycle_once to "1" in the report task, and
                // the same text is written into its task_once.
                if (!String.IsNullOrEmpty(task_add_input)) { task_cycle_once_var = "1"; }

                // get application version
                task_config_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

                // create months value string
                string month_string = "";
                // The month list is only used by report tasks, which are only written when counter
                // sending is "1"; in every other case month_string stays empty.
                if (send_counters_input == "1")
                {
                    // In cases "1" and "2", a month outside 1 to 12 makes ParseExact throw. The
                    // catch shows and logs the error, month_string stays empty, and setup still
                    // goes on to write the task files.
                    try
                    {
                        // Rotation "0" gives one month, "1" two months six apart, "2" four months
                        // three apart and "3" all twelve. Any other value matches no case and
                        // leaves month_string empty.
                        switch (task_rotation_input)
                        {
                            case "0":
                                // D2 pads to two digits, so 3 becomes "03", which matches the
                                // zero-padded list used in case "3".
                                month_string = task_month_input.ToString("D2"); break;
                            case "1":
                                // The month is parsed as the first day of that month in a fixed
                                // year only so that AddMonths can wrap past December. For example,
                                // month 11 plus 6 lands in May, giving "11,05", and month 2 gives
                                // "02,08".
                                month_string = task_month_input.ToString("D2") + "," + DateTime.ParseExact("01." + task_month_input.ToString("D2") + ".2023", "dd.MM.yyyy", CultureInfo.InvariantCulture).AddMonths(6).ToString("MM"); break;
                            case "2":
                                // Same technique with offsets 3, 6 and 9: month 11 gives
                                // "11,02,05,08" and month 1 gives "01,04,07,10".
                                month_string = task_month_input.ToString("D2") + "," + DateTime.ParseExact("01." + task_month_input.ToString("D2") + ".2023", "dd.MM.yyyy", CultureInfo.InvariantCulture).AddMonths(3).ToString("MM") + "," + DateTime.ParseExact("01." + task_month_input.ToString("D2") + ".2023", "dd.MM.yyyy", CultureInfo.InvariantCulture).AddMonths(6).ToString("MM") + "," + DateTime.ParseExact("01." + task_month_input.ToString("D2") + ".2023", "dd.MM.yyyy", CultureInfo.InvariantCulture).AddMonths(9).ToString("MM"); break;
                            case "3":
                                month_string = "01,02,03,04,05,06,07,08,09,10,11,12"; break;
                        }
                    }
                    catch (Exception ex) { MessageBox.Show("Fehler bei der Turnus-Berechnung. Siehe Log für mehr Informationen.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error); WriteLog("error calculating task months. exception: " + ex.ToString(), log_file, "ERROR"); }
                }

                // transform variables to tsk declarations
                try
                {
                    // set email adresses depending on KS
                    string report_mailto_redirect = "zaehlererfassung@dealer.example";

                    // counter reports
                    string report_task_path_tmp = "";
                    // report_task_name_tmp is used twice: as the task_chain value of the report
                    // task and as the file name of the hidden chained task. It is only set for
                    // indexes 0 to 8, which are the indexes that take the redirect path.
                    string report_task_name_tmp = "";
                    string report_mailto_tmp = "";
                    string notify_mailto_tmp = "";

                    // Without counter sending no recipient is chosen here, the report paths stay
                    // empty and no report task is written further down.
                    if (send_counters_input == "1")
                    {
                        // Each of indexes 0 to 8 sets a fixed recipient, the ks_target code and
                        // the report file path. Indexes 0 to 5 share one file name, while 6 to 8
                        // each have their own. ks_target is a window field, so it keeps the value
                        // after this method returns.
                        switch (rr_counter_input)
                        {
                            case 0:
                                report_mailto_tmp = "zabfrage.essen@dealer.example"; ks_target = "100"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_NorreLin.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 1:
                                report_mailto_tmp = "zabfrage.werdau@dealer.example"; ks_target = "200"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_NorreLin.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 2:
                                report_mailto_tmp = "zabfrage.duesseldorf@dealer.example"; ks_target = "300"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_NorreLin.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 3:
                                report_mailto_tmp = "zabfrage.hannover@dealer.example"; ks_target = "400"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_NorreLin.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 4:
                                report_mailto_tmp = "zabfrage.koeln@dealer.example"; ks_target = "500"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_NorreLin.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 5:
                                report_mailto_tmp = "zabfrage.rhein-main@dealer.example"; ks_target = "600"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_NorreLin.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 6:
                                report_mailto_tmp = "zabfrage@partner-a.example"; ks_target = "700"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_Partner-A.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 7:
                                report_mailto_tmp = "zabfrage@partner-b.example"; ks_target = "800"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_Partner-B.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 8:
                                report_mailto_tmp = "zabfrage@partner-c.example"; ks_target = "850"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_Partner-C.tsk"; report_task_name_tmp = "Bericht_Zählerstände_ZAbfrage"; break;
                            case 9:
                                // Index 9 leaves report_task_name_tmp empty. With its index of 9
                                // it takes the direct-mail branch further down, not the redirect
                                // pair.
                                report_mailto_tmp = "zaehlermeldung@partner-d.example"; ks_target = "JPBC"; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände_Partner-D.tsk"; break;
                            case 10:
                                // Index 10 mails the address the user typed, clears ks_target and
                                // uses the plain Bericht_Zählerstände.tsk file.
                                report_mailto_tmp = manual_report_input; ks_target = ""; report_task_path_tmp = task_dir + "\\Bericht_Zählerstände.tsk"; break;
                        }
                    }

                    // status notifications
                    if (order_supplies_input == "1")
                    {
                        // The notification recipient uses the same index scheme as the counter
                        // recipient but a separate dialog value, so the two can point to different
                        // targets. With supply ordering off, notify_mailto_tmp stays empty and is
                        // still stored in notify_address below.
                        switch (rr_notify_input)
                        {
                            case 0:
                                notify_mailto_tmp = "bestellung.essen@dealer.example"; break;
                            case 1:
                                notify_mailto_tmp = "bestellung.werdau@dealer.example"; break;
                            case 2:
                                notify_mailto_tmp = "bestellung.duesseldorf@dealer.example"; break;
                            case 3:
                                notify_mailto_tmp = "bestellung.hannover@dealer.example"; break;
                            case 4:
                                notify_mailto_tmp = "bestellung.koeln@dealer.example"; break;
                            case 5:
                                notify_mailto_tmp = "bestellung.rhein-main@dealer.example"; break;
                            case 6:
                                notify_mailto_tmp = "bestellung@partner-a.example"; break;
                            case 7:
                                notify_mailto_tmp = "bestellung@partner-b.example"; break;
                            case 8:
                                notify_mailto_tmp = "bestellung@partner-c.example"; break;
                            case 9:
                                notify_mailto_tmp = "info@partner-d.example"; break;
                            case 10:
                                // Index 10 takes the notification address the user typed,
                                // unchanged.
                                notify_mailto_tmp = manual_notify_input; break;
                        }
                    }

                    // delete current schedule and config
                    delete_schtask("all_tasks", false);
                    // empty the config folder; users may change its files but may not create
                    // folders in the program folder, so the folder itself stays
                    if (Directory.Exists(task_dir)) { foreach (string old_task_file in Directory.GetFiles(task_dir)) { File.Delete(old_task_file); } }
                    // recreate config folder
                    Directory.CreateDirectory(task_dir);

                    // counter update task
                    string update_task_name_tmp = task_dir + "\\MFP-Daten_aktualisieren.tsk";
                    // The config folder was emptied just above, after the scheduled
                    // tasks were removed, so no .tsk file from an earlier setup survives. Every
                    // task below is written into an empty folder.
                    if (File.Exists(update_task_name_tmp)) { File.Delete(update_task_name_tmp); }
                    // Both variants of the update task scan (run_scan=2) without a report. With
                    // supply ordering on, it runs on all seven weekdays from 07:00 and repeats
                    // every two hours (task_cycle_repeat=1, task_repeat=2H).
                    if (order_supplies_input == "1")
                    {
                        // Each .tsk file is a single section of key=value lines joined with CRLF,
                        // and every file written here starts with the same header and key order.
                        File.WriteAllText(update_task_name_tmp,
                            "[telretia_counter_taskconfig]" +
                            "\r\ntask_config_version=" + task_config_version +
                            "\r\ntask_locked=1" +
                            "\r\ntask_hidden=0" +
                            "\r\nrun_scan=2" +
                            "\r\nrun_report=0" +
                            "\r\nbackground_mode=1" +
                            "\r\nrep_pdf=0" +
                            "\r\nrep_csv=0" +
                            "\r\nrep_dept_pdf=0" +
                            "\r\nrep_dept_csv=0" +
                            "\r\nmail_mode=0" +
                            "\r\nto_mail=" +
                            "\r\ncc_address=" +
                            "\r\ntask_cycle_month=0" +
                            "\r\ntask_cycle_week=1" +
                            "\r\ntask_cycle_once=0" +
                            "\r\ntask_cycle_repeat=1" +
                            "\r\ntask_time=07:00" +
                            "\r\ntask_day=" +
                            "\r\ntask_once=" +
                            "\r\ntask_month=" +
                            "\r\ntask_week=1,2,3,4,5,6,7" +
                            "\r\ntask_repeat=2H" +
                            "\r\ntask_chain=" +
                            "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                            "\r\nlast_run=");
                    }
                    else
                    {
                        // Without supply ordering, the same task runs once a day at 09:30 with no
                        // repeat.
                        File.WriteAllText(update_task_name_tmp,
                            "[telretia_counter_taskconfig]" +
                            "\r\ntask_config_version=" + task_config_version +
                            "\r\ntask_locked=1" +
                            "\r\ntask_hidden=0" +
                            "\r\nrun_scan=2" +
                            "\r\nrun_report=0" +
                            "\r\nbackground_mode=1" +
                            "\r\nrep_pdf=0" +
                            "\r\nrep_csv=0" +
                            "\r\nrep_dept_pdf=0" +
                            "\r\nrep_dept_csv=0" +
                            "\r\nmail_mode=0" +
                            "\r\nto_mail=" +
                            "\r\ncc_address=" +
                            "\r\ntask_cycle_month=0" +
                            "\r\ntask_cycle_week=1" +
                            "\r\ntask_cycle_once=0" +
                            "\r\ntask_cycle_repeat=0" +
                            "\r\ntask_time=09:30" +
                            "\r\ntask_day=" +
                            "\r\ntask_once=" +
                            "\r\ntask_month=" +
                            "\r\ntask_week=1,2,3,4,5,6,7" +
                            "\r\ntask_repeat=" +
                            "\r\ntask_chain=" +
                            "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                            "\r\nlast_run=");
                    }

                    // discover new devices task
                    string discovery_task_name_tmp = task_dir + "\\Neue_MFPs_suchen.tsk";
                    // The discovery task (run_scan=1) is written whatever the dialog answers were.
                    // It runs monthly on day 25 at 11:00 in every month.
                    if (File.Exists(discovery_task_name_tmp)) { File.Delete(discovery_task_name_tmp); }
                    File.WriteAllText(discovery_task_name_tmp,
                                "[telretia_counter_taskconfig]" +
                                "\r\ntask_config_version=" + task_config_version +
                                "\r\ntask_locked=1" +
                                "\r\ntask_hidden=0" +
                                "\r\nrun_scan=1" +
                                "\r\nrun_report=0" +
                                "\r\nbackground_mode=1" +
                                "\r\nrep_pdf=0" +
                                "\r\nrep_csv=0" +
                                "\r\nrep_dept_pdf=0" +
                                "\r\nrep_dept_csv=0" +
                                "\r\nmail_mode=0" +
                                "\r\nto_mail=" +
                                "\r\ncc_address=" +
                                "\r\ntask_cycle_month=1" +
                                "\r\ntask_cycle_week=0" +
                                "\r\ntask_cycle_once=0" +
                                "\r\ntask_cycle_repeat=0" +
                                "\r\ntask_time=11:00" +
                                "\r\ntask_day=25" +
                                "\r\ntask_once=" +
                                "\r\ntask_month=01,02,03,04,05,06,07,08,09,10,11,12" +
                                "\r\ntask_week=" +
                                "\r\ntask_repeat=" +
                                "\r\ntask_chain=" +
                                "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                                "\r\nlast_run=");
                    // Each branch below tests mail_mode_input against different values ("1" or "3"
                    // split by rr_counter_input at 9, then "2", then "0"), so at most one of them
                    // writes a report. Any other mail mode writes no report task at all.
                    if (send_counters_input == "1")
                    {
                        // for standard KS with redirect
                        if ((mail_mode_input == "1" || mail_mode_input == "3") && rr_counter_input < 9)
                        {
                            // Redirect case: the visible task scans on the user's schedule and
                            // mails a CSV report to the central redirect address. Its task_chain
                            // names the hidden task written next.
                            if (File.Exists(report_task_path_tmp)) { File.Delete(report_task_path_tmp); }
                            // task_month takes month_string as built above, so it is empty if the
                            // month calculation failed or the rotation was unknown.
                            File.WriteAllText(report_task_path_tmp,
                                "[telretia_counter_taskconfig]" +
                                "\r\ntask_config_version=" + task_config_version +
                                "\r\ntask_locked=1" +
                                "\r\ntask_hidden=0" +
                                "\r\nrun_scan=2" +
                                "\r\nrun_report=1" +
                                "\r\nbackground_mode=1" +
                                "\r\nrep_pdf=0" +
                                "\r\nrep_csv=1" +
                                "\r\nrep_dept_pdf=0" +
                                "\r\nrep_dept_csv=0" +
                                "\r\nmail_mode=1" +
                                "\r\nto_mail=" + report_mailto_redirect +
                                "\r\ncc_address=" +
                                "\r\ntask_cycle_month=1" +
                                "\r\ntask_cycle_week=0" +
                                "\r\ntask_cycle_once=" + task_cycle_once_var +
                                "\r\ntask_cycle_repeat=0" +
                                "\r\ntask_time=" + task_time_input +
                                "\r\ntask_day=" + task_day_input +
                                "\r\ntask_once=" + task_add_input +
                                "\r\ntask_month=" + month_string +
                                "\r\ntask_week=" +
                                "\r\ntask_repeat=" +
                                "\r\ntask_chain=" + report_task_name_tmp +
                                "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                                "\r\nlast_run=");

                            // The chained file is named after report_task_name_tmp, so it has to
                            // match the task_chain value above. It is hidden, skips the scan, has
                            // no schedule of its own and mails a PDF report to the chosen
                            // recipient with the user's cc.
                            string redirect_task_path_tmp = task_dir + "\\" + report_task_name_tmp + ".tsk";
                            if (File.Exists(redirect_task_path_tmp)) { File.Delete(redirect_task_path_tmp); }
                            // Hidden task for the redirect case; its empty schedule keys leave it
                            // no schedule of its own.
                            File.WriteAllText(redirect_task_path_tmp,
                                "[telretia_counter_taskconfig]" +
                                "\r\ntask_config_version=" + task_config_version +
                                "\r\ntask_locked=1" +
                                "\r\ntask_hidden=1" +
                                "\r\nrun_scan=0" +
                                "\r\nrun_report=1" +
                                "\r\nbackground_mode=1" +
                                "\r\nrep_pdf=1" +
                                "\r\nrep_csv=0" +
                                "\r\nrep_dept_pdf=0" +
                                "\r\nrep_dept_csv=0" +
                                "\r\nmail_mode=1" +
                                "\r\nto_mail=" + report_mailto_tmp +
                                "\r\ncc_address=" + cc_report_input +
                                "\r\ntask_cycle_month=0" +
                                "\r\ntask_cycle_week=0" +
                                "\r\ntask_cycle_once=0" +
                                "\r\ntask_cycle_repeat=0" +
                                "\r\ntask_time=" +
                                "\r\ntask_day=" +
                                "\r\ntask_once=" +
                                "\r\ntask_month=" +
                                "\r\ntask_week=" +
                                "\r\ntask_repeat=" +
                                "\r\ntask_chain=" +
                                "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                                "\r\nlast_run=");
                        }

                        // for further targets and manual selection
                        if ((mail_mode_input == "3" || mail_mode_input == "1") && rr_counter_input >= 9)
                        {
                            // Indexes 9 and 10 get a single visible task that mails a PDF report
                            // straight to report_mailto_tmp with the cc and has an empty
                            // task_chain.
                            if (File.Exists(report_task_path_tmp)) { File.Delete(report_task_path_tmp); }
                            // Apart from rep_pdf, to_mail and cc_address, this file matches the
                            // redirect report task above.
                            File.WriteAllText(report_task_path_tmp,
                                "[telretia_counter_taskconfig]" +
                                "\r\ntask_config_version=" + task_config_version +
                                "\r\ntask_locked=1" +
                                "\r\ntask_hidden=0" +
                                "\r\nrun_scan=2" +
                                "\r\nrun_report=1" +
                                "\r\nbackground_mode=1" +
                                "\r\nrep_pdf=1" +
                                "\r\nrep_csv=0" +
                                "\r\nrep_dept_pdf=0" +
                                "\r\nrep_dept_csv=0" +
                                "\r\nmail_mode=1" +
                                "\r\nto_mail=" + report_mailto_tmp +
                                "\r\ncc_address=" + cc_report_input +
                                "\r\ntask_cycle_month=1" +
                                "\r\ntask_cycle_week=0" +
                                "\r\ntask_cycle_once=" + task_cycle_once_var +
                                "\r\ntask_cycle_repeat=0" +
                                "\r\ntask_time=" + task_time_input +
                                "\r\ntask_day=" + task_day_input +
                                "\r\ntask_once=" + task_add_input +
                                "\r\ntask_month=" + month_string +
                                "\r\ntask_week=" +
                                "\r\ntask_repeat=" +
                                "\r\ntask_chain=" +
                                "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                                "\r\nlast_run=");
                        }
                        // for selfsigned reports
                        if (mail_mode_input == "2")
                        {
                            // Mode "2" writes to the index-chosen report path with mail_mode=2, no
                            // cc and background_mode=0. The recipient is still report_mailto_tmp
                            // from the index choice.
                            if (File.Exists(report_task_path_tmp)) { File.Delete(report_task_path_tmp); }
                            // Apart from mail_mode, background_mode and the empty cc, this file
                            // matches the direct-mail variant above.
                            File.WriteAllText(report_task_path_tmp,
                                "[telretia_counter_taskconfig]" +
                                "\r\ntask_config_version=" + task_config_version +
                                "\r\ntask_locked=1" +
                                "\r\ntask_hidden=0" +
                                "\r\nrun_scan=2" +
                                "\r\nrun_report=1" +
                                "\r\nbackground_mode=0" +
                                "\r\nrep_pdf=1" +
                                "\r\nrep_csv=0" +
                                "\r\nrep_dept_pdf=0" +
                                "\r\nrep_dept_csv=0" +
                                "\r\nmail_mode=2" +
                                "\r\nto_mail=" + report_mailto_tmp +
                                "\r\ncc_address=" +
                                "\r\ntask_cycle_month=1" +
                                "\r\ntask_cycle_week=0" +
                                "\r\ntask_cycle_once=" + task_cycle_once_var +
                                "\r\ntask_cycle_repeat=0" +
                                "\r\ntask_time=" + task_time_input +
                                "\r\ntask_day=" + task_day_input +
                                "\r\ntask_once=" + task_add_input +
                                "\r\ntask_month=" + month_string +
                                "\r\ntask_week=" +
                                "\r\ntask_repeat=" +
                                "\r\ntask_chain=" +
                                "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                                "\r\nlast_run=");
                        }
                        // for local shared folder targets
                        if (mail_mode_input == "0")
                        {
                            // Mode "0" sends no mail and uses a file name of its own instead of
                            // report_task_path_tmp. Here the index choice only affects ks_target.
                            string counter_report_task_name_tmp = task_dir + "\\Zählerstandsbericht_erstellen.tsk";
                            // Besides the file name, this task differs from the mode "2" one only
                            // in mail_mode=0 and an empty to_mail.
                            if (File.Exists(counter_report_task_name_tmp)) { File.Delete(counter_report_task_name_tmp); }
                            // The report is still built as a PDF with background_mode=0, on the
                            // same user schedule as the other report variants.
                            File.WriteAllText(counter_report_task_name_tmp,
                                "[telretia_counter_taskconfig]" +
                                "\r\ntask_config_version=" + task_config_version +
                                "\r\ntask_locked=1" +
                                "\r\ntask_hidden=0" +
                                "\r\nrun_scan=2" +
                                "\r\nrun_report=1" +
                                "\r\nbackground_mode=0" +
                                "\r\nrep_pdf=1" +
                                "\r\nrep_csv=0" +
                                "\r\nrep_dept_pdf=0" +
                                "\r\nrep_dept_csv=0" +
                                "\r\nmail_mode=0" +
                                "\r\nto_mail=" +
                                "\r\ncc_address=" +
                                "\r\ntask_cycle_month=1" +
                                "\r\ntask_cycle_week=0" +
                                "\r\ntask_cycle_once=" + task_cycle_once_var +
                                "\r\ntask_cycle_repeat=0" +
                                "\r\ntask_time=" + task_time_input +
                                "\r\ntask_day=" + task_day_input +
                                "\r\ntask_once=" + task_add_input +
                                "\r\ntask_month=" + month_string +
                                "\r\ntask_week=" +
                                "\r\ntask_repeat=" +
                                "\r\ntask_chain=" +
                                "\r\ntask_created=" + DateTime.Now.ToString("dd.MM.yyyy HH:mm") +
                                "\r\nlast_run=");
                        }
                    }
                    // create scheduler task
                    write_schtask("all_tasks", true);

                    // set application config variables
                    cust_no = cust_no_input;
                    // write_schtask is called just above, only after every .tsk file for this
                    // setup has been written. scheduler_active is set to "1" whatever options were
                    // chosen.
                    scheduler_active = "1";
                    // The lock choice is only stored here, while every task file above already
                    // carries task_locked=1.
                    lock_settings = lock_settings_input;
                    // set application config for rr mail mode
                    if (mail_mode_input == "1")
                    {
                        // Only mail mode "1" takes over the presets. With a licensee that is not
                        // three characters long those presets are empty, so the SMTP fields are
                        // cleared. Every other mode keeps the existing SMTP fields.
                        smtp_server = smtp_server_tmp;
                        smtp_port = smtp_port_tmp;
                        smtp_ssltls = smtp_ssltls_tmp;
                        from_address = from_address_tmp;
                        smtp_user = smtp_user_tmp;
                    }
                    // set application config for notifications
                    notifications = order_supplies_input;
                    // When supply ordering is off this is an empty string, and it replaces any
                    // earlier notification address.
                    notify_address = notify_mailto_tmp;
                    notify_cc = cc_notify_input;
                    // These two values were passed into the dialog when it was built and are now
                    // replaced by what the dialog returned.
                    order_tb_at_near_empty = order_tb_at_near_empty_input;
                    activate_order_new_mfp = order_new_device_input;
                }
                catch (Exception ex) { MessageBox.Show("Fehler bei der Anwendungs-Konfiguration. Siehe Log für mehr Informationen.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error); WriteLog("error configuring application after setup dialog. exception: " + ex.ToString(), log_file, "ERROR"); }

                // encrypt password if provided
                try
                {
                    // An input of exactly eight asterisks leaves smtp_pwd untouched. So does any
                    // mail mode other than "1", whatever was typed.
                    if (smtp_pwd_input != "********" && mail_mode_input == "1")
                    {
                        if (!String.IsNullOrEmpty(smtp_pwd_input))
                        {
                            // Encrypt returns a byte array, and BitConverter.ToString stores it as
                            // hyphen-separated hex pairs: the bytes 0x0A and 0xFF become "0A-FF".
                            byte[] encrypted = Encrypt(smtp_pwd_input);
                            smtp_pwd = BitConverter.ToString(encrypted);
                        }
                        else
                        {
                            // An empty input in mode "1" clears the stored password.
                            smtp_pwd = "";
                        }

                    }
                }
                catch (Exception ex) { MessageBox.Show("Fehler beim Speichern des E-Mail Passwortes.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error); WriteLog("error updating smtp password. exception: " + ex.ToString(), log_file, "ERROR"); }

                // update master config
                try
                {
                    // inform user about missing config 
                    string scan_window_info = "";
                    // auto_netmask is a prefix length. 22 or more means at most 1024 addresses (a
                    // /24 covers 256), so the scan range is listed. A smaller prefix, such as /16
                    // with 65536 addresses, produces only the warning.
                    if (auto_netmask >= 22)
                    {
                        scan_window_info = "Folgende IP-Adressen / IP-Netzwerke werden regelmäßig nach neuen Geräten durchsucht:\r\n\r\n";
                        // scan_mode "1" shows the automatic subnet as address/prefix. Otherwise
                        // each ';'-separated entry of custom_scan_list goes on its own line and
                        // each '#' becomes a space.
                        if (scan_mode == "1") { scan_window_info = scan_window_info + auto_netaddress + "/" + auto_netmask.ToString() + " (Automatik, lokales Subnetz)"; }
                        else { scan_window_info += custom_scan_list.Replace(";", "\r\n").Replace("#", " "); }
                        // The closing hint is only added in this branch; the too-large case ends
                        // with its own single line.
                        scan_window_info += "\r\n\r\nBitte passen Sie die Werte im Tab 'Einstellungen' an, falls notwendig.\r\n";
                    }
                    else { scan_window_info = "Das automatisch erkannte Subnetz ist zu groß. Bitte passen Sie den IP-Suchbereich in den Einstellungen an.\r\n"; }

                    // update config in constants
                    update_config();
                    // update_config runs just before this line, so the saved config holds every
                    // field set above. A field whose stage failed keeps its previous value. The
                    // button is disabled for the remaining time before the restart.
                    sp_maincontrol_bt.IsEnabled = false;

                    // The scan text goes in front of the restart notice. The message box blocks
                    // until it is confirmed, so the log entry and the restart wait for the user.
                    MessageBox.Show(scan_window_info + "Die Konfiguration wurde aktualisiert. Die Anwendung wird neu gestartet!", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                    // This entry is written even if an earlier stage failed and was logged as an
                    // error.
                    WriteLog("config successfully updated. restarting application.", log_file, "INFO");

                    // restart program & ui
                    Application.Current.Shutdown();
                    // Application.Current.Shutdown only requests the end of the running instance,
                    // so this line still runs and launches a new instance from prg_path and
                    // exe_file. If either call throws, the catch shows and logs the error.
                    System.Diagnostics.Process.Start(prg_path + "\\" + exe_file);
                }
                catch (Exception ex) { MessageBox.Show("Fehler beim Speichern der Einstellungen.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error); WriteLog("error updating config file. exception: " + ex.ToString(), log_file, "ERROR"); }
            }
            else
            {
                // update config in constants
                update_config();
                // Cancel path: the dialog's answers are discarded and the task files, schedule and
                // SMTP password stay as they were, yet the current config is still saved before
                // restarting.
                sp_maincontrol_bt.IsEnabled = false;

                // restart program & ui
                WriteLog("setup-assistent was aborted. restarting application.", log_file, "WARNING");
                // Unlike the confirmed path, no scan range text is shown here, only the pointer to
                // the 'Information' tab and the restart notice.
                MessageBox.Show("Die Konfiguration wurde aktualisiert. Sie können den Assistenten jederzeit über den 'Information'-Tab erneut starten.\r\n\r\nDie Anwendung wird neu gestartet!", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
                // Same restart pattern as the confirmed path, but with no try block around it, so
                // an exception here is not caught in this method.
                System.Diagnostics.Process.Start(prg_path + "\\" + exe_file);
            }
        }
    }
}
