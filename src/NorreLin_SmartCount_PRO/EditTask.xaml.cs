/*
 * Creates or edits one scheduled task that is stored as a key=value text file named after the
 * task, in a tasks folder under the working directory. The constructor picks the newest .log file,
 * reads the task file when a name is passed in, copies the parsed string fields into the controls,
 * and fills the chain combo box with the other task files. The checked and unchecked handlers then
 * enable or disable groups of controls as the user switches options. ok_click validates the
 * inputs, turns the control states back into the same string fields, writes the whole file again
 * and sets DialogResult. The caller can then read update_needed, which comes from comparing the
 * loaded background_mode with the saved one, and saved_task.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace NorreLin_SmartCount_PRO
{
    public partial class EditTask : Window
    {
        /// <summary>
        /// Path of the most recently written *.log file in the log folder, chosen in the
        /// constructor; it stays "" when none is found, and WriteLog then writes nothing.
        /// </summary>
        private string log_file = "";
        /// <summary>
        /// Built from the process's current working directory when the window is created, so the
        /// tasks folder moves with the working directory.
        /// </summary>
        private string task_dir = Directory.GetCurrentDirectory() +  @"\tasks";
        /// <summary>
        /// Full path of the form tasks\&lt;task_name&gt;.tsk; ok_click recomputes it from the
        /// edited name before validating.
        /// </summary>
        private string task_file = "";
        private string task_name = "";
        /// <summary>
        /// Holds "no", "update" or "delete"; it is set only after a successful write in ok_click
        /// and is exposed through update_needed.
        /// </summary>
        private string tasksched_update_needed = "no";
        /// <summary>
        /// When "1", task_report_checked also enables the department report formats.
        /// </summary>
        private string dept_mode_enabled = "0";
        /// <summary>
        /// Receives the version read from the file; a save always writes
        /// generate_task_config_version instead, so the file is stamped with the running build.
        /// </summary>
        private string task_config_version = "";
        private string generate_task_config_version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        /// <summary>
        /// Every flag is held as a string, "0" or "1" (run_scan also "2"). These initial values
        /// apply to a new task and to any key that is missing from the file.
        /// </summary>
        private string task_locked = "0";
        private string task_hidden = "0";
        private string run_scan = "0";
        private string run_report = "0";
        private string background_mode = "1";
        private string rep_pdf = "0";
        private string rep_csv = "0";
        private string rep_dept_pdf = "0";
        private string rep_dept_csv = "0";
        private string mail_mode = "0";
        private string to_mail = "";
        private string cc_address = "";
        private string task_cycle_month = "";
        private string task_cycle_week = "";
        private string task_cycle_once = "";
        private string task_cycle_repeat = "";
        private string task_time = "";
        /// <summary>
        /// New tasks start with day 26 in tb_sched_day; the loader replaces it when the file has
        /// task_day.
        /// </summary>
        private string task_day = "26";
        private string task_month = "";
        private string task_week = "";
        private string task_once = "";
        private string task_repeat = "";
        /// <summary>
        /// Underscore form of another task's name, or "" when no task is chained.
        /// </summary>
        private string task_chain = "";
        private string task_created = "";
        private string last_run = "";
        /// <summary>
        /// Snapshots of the schedule values as loaded; ok_click compares old_background_mode with
        /// the saved background_mode to decide update_needed.
        /// </summary>
        private string old_task_cycle_month = "0";
        private string old_task_cycle_week = "0";
        private string old_task_cycle_once = "0";
        private string old_task_cycle_repeat = "0";
        private string old_task_time = "";
        private string old_task_day = "26";
        private string old_task_month = "";
        private string old_task_week = "";
        private string old_task_once = "";
        private string old_task_repeat = "";
        private string old_background_mode = "1";
        /// <summary>
        /// Cleared when the constructor gets a non-empty name. It decides whether ok_click rejects
        /// an existing file name, deletes the old file before writing, and stamps task_created.
        /// </summary>
        private bool new_task = true;

        /// <summary>
        /// input_task_name is the underscore file form of an existing task; null or empty opens the
        /// dialog for a new task.
        /// </summary>
        public EditTask(string input_task_name, string input_dept_mode_enabled)
        {
            InitializeComponent();
            // Log-Datei ermitteln
            try
            {
                // Sorts the log files newest first and takes the first one; an empty or missing
                // log folder makes First or GetFiles throw, which lands in the catch below with
                // log_file still "".
                log_file = (from f in new DirectoryInfo(Directory.GetCurrentDirectory() + @"\log").GetFiles("*.log") orderby f.LastWriteTime descending select f).First().FullName;
            }
            catch
            {
                // The window still opens after this message, and every later WriteLog call returns
                // without writing because log_file is empty.
                MessageBox.Show("Probleme mit Log-Datei. Bitte Anwendung neustarten!");
            }
            // Programm-Parameter übernehmen
            task_name = input_task_name;
            // For a new task this gives tasks\.tsk, but the file is only opened when a name was
            // passed in.
            task_file = task_dir + "\\" + task_name + ".tsk";
            dept_mode_enabled = input_dept_mode_enabled;

            // wenn Task-Name übergeben
            if (!String.IsNullOrEmpty(task_name))
            {
                try
                {
                    // The name cannot be edited for an existing task, so in ok_click the sanitised
                    // name maps back to the same file.
                    lb_task_name.IsEnabled = false;
                    tb_task_name.IsEnabled = false;
                    new_task = false;
                    int line_counter = 0;

                    // Daten aus Config-File einlesen
                    using (FileStream fs = new FileStream(task_file, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                        {
                            // Each line is checked against every key. A key that is absent leaves
                            // its field at the initial value.
                            while (!reader.EndOfStream)
                            {
                                line_counter += 1;
                                string line_content = reader.ReadLine();

                                // Konfigurations-Version ermitteln
                                if (line_content.Contains("task_config_version="))
                                {
                                    // Split('=')[1] keeps only the text after the first '=' and
                                    // before any second one. The header line has no '=' and
                                    // matches no key.
                                    task_config_version = line_content.Split('=')[1];
                                }

                                // Task Gesperrt
                                if (line_content.Contains("task_locked="))
                                {
                                    task_locked = line_content.Split('=')[1];
                                }

                                // Task Versteckt
                                if (line_content.Contains("task_hidden="))
                                {
                                    task_hidden = line_content.Split('=')[1];
                                }

                                // Programmablauf: Scan-Durchlauf
                                if (line_content.Contains("run_scan="))
                                {
                                    run_scan = line_content.Split('=')[1];
                                }

                                // Programmablauf: Report erstellen
                                if (line_content.Contains("run_report="))
                                {
                                    run_report = line_content.Split('=')[1];
                                }

                                // Programmablauf: Background mode
                                if (line_content.Contains("background_mode="))
                                {
                                    // Also copied into old_background_mode so that ok_click can
                                    // see whether the run mode changed.
                                    background_mode = line_content.Split('=')[1];
                                    old_background_mode = line_content.Split('=')[1];
                                }

                                // Report-Output: PDF
                                if (line_content.Contains("rep_pdf="))
                                {
                                    rep_pdf = line_content.Split('=')[1];
                                }

                                // Report-Output: CSV
                                if (line_content.Contains("rep_csv="))
                                {
                                    rep_csv = line_content.Split('=')[1];
                                }

                                // Report-Output: Abteilung PDF
                                if (line_content.Contains("rep_dept_pdf="))
                                {
                                    rep_dept_pdf = line_content.Split('=')[1];
                                }

                                // Report-Output: Abteilung CSV
                                if (line_content.Contains("rep_dept_csv="))
                                {
                                    rep_dept_csv = line_content.Split('=')[1];
                                }

                                // Mail-Config: Modus
                                if (line_content.Contains("mail_mode="))
                                {
                                    mail_mode = line_content.Split('=')[1];
                                }

                                // Mail-To
                                if (line_content.Contains("to_mail="))
                                {
                                    to_mail = line_content.Split('=')[1];
                                }

                                // CC-Address
                                if (line_content.Contains("cc_address="))
                                {
                                    cc_address = line_content.Split('=')[1];
                                }

                                // Task-Cycle: Monatlich
                                if (line_content.Contains("task_cycle_month="))
                                {
                                    // Each schedule key is stored twice: the working field and its
                                    // old_ snapshot.
                                    task_cycle_month = line_content.Split('=')[1];
                                    old_task_cycle_month = line_content.Split('=')[1];
                                }

                                // Task-Cycle: Wöchentlich
                                if (line_content.Contains("task_cycle_week="))
                                {
                                    task_cycle_week = line_content.Split('=')[1];
                                    old_task_cycle_week = line_content.Split('=')[1];
                                }

                                // Task-Cycle: Einmalig
                                if (line_content.Contains("task_cycle_once="))
                                {
                                    task_cycle_once = line_content.Split('=')[1];
                                    old_task_cycle_once = line_content.Split('=')[1];
                                }

                                // Task-Cycle: Wiederkehrend
                                if (line_content.Contains("task_cycle_repeat="))
                                {
                                    task_cycle_repeat = line_content.Split('=')[1];
                                    old_task_cycle_repeat = line_content.Split('=')[1];
                                }

                                // Task-Zeit: Uhrzeit
                                if (line_content.Contains("task_time="))
                                {
                                    task_time = line_content.Split('=')[1];
                                    old_task_time = line_content.Split('=')[1];
                                }

                                // Task-Zeit: Tag
                                if (line_content.Contains("task_day="))
                                {
                                    task_day = line_content.Split('=')[1];
                                    old_task_day = line_content.Split('=')[1];
                                }

                                // Task-Zeit: Monat
                                if (line_content.Contains("task_month="))
                                {
                                    task_month = line_content.Split('=')[1];
                                    old_task_month = line_content.Split('=')[1];
                                }

                                // Task-Zeit: Wochentag
                                if (line_content.Contains("task_week="))
                                {
                                    task_week = line_content.Split('=')[1];
                                    old_task_week = line_content.Split('=')[1];
                                }

                                // Task-Zeit: Einmalig
                                if (line_content.Contains("task_once="))
                                {
                                    task_once = line_content.Split('=')[1];
                                    old_task_once = line_content.Split('=')[1];
                                }

                                // Task-Zeit: Wiederholung
                                if (line_content.Contains("task_repeat="))
                                {
                                    task_repeat = line_content.Split('=')[1];
                                    old_task_repeat = line_content.Split('=')[1];
                                }

                                // Task-Chain: Kettenglied
                                if (line_content.Contains("task_chain="))
                                {
                                    task_chain = line_content.Split('=')[1];
                                }

                                // Erstellungsdatum
                                if (line_content.Contains("task_created="))
                                {
                                    task_created = line_content.Split('=')[1];
                                }

                                // Letzte Ausgeführt
                                if (line_content.Contains("last_run="))
                                {
                                    last_run = line_content.Split('=')[1];
                                }
                            }
                        }
                    }
                    // Reached only if the whole file was read; on an error, fields read before the
                    // failure keep their file values and the rest keep their initial values.
                    WriteLog("successfully loaded task file in task window: " + task_file, log_file, "INFO");
                }
                catch (Exception e)
                {
                    // The window still opens, with the name fields disabled, so saving writes the
                    // file again from whatever was loaded.
                    WriteLog("error reading task config file. exception: " + e.ToString(), log_file, "ERROR");
                }
            }
            // Werte in Task-Fenster einfügen
            try
            {
                // Bestehende Task-Namen ermitteln für Task-Chain-Auswahl
                if (Directory.Exists(task_dir) && Directory.EnumerateFileSystemEntries(task_dir).Any())
                {
                    // Every file in the folder is listed with its last four characters removed,
                    // which strips the ".tsk" extension. Underscores become spaces for display.
                    DirectoryInfo task_dirinfo = new DirectoryInfo(task_dir);
                    foreach (FileInfo task_dirfile in task_dirinfo.GetFiles())
                    {
                        // Compares against the underscore form of the current task, so a task is
                        // never offered as its own chain target.
                        if (task_dirfile.Name.Substring(0, task_dirfile.Name.Length-4) != task_name)
                        {
                            combo_task_chain.Items.Add(task_dirfile.Name.Substring(0, task_dirfile.Name.Length-4).Replace('_',' '));
                        }
                    }
                }
                // Added last as the no-chain entry; ok_click turns this text back into an empty
                // task_chain.
                combo_task_chain.Items.Add("- keine -");
                if (!String.IsNullOrEmpty(task_chain))
                {
                    // If the chained task's file no longer exists, the selection falls back to "-
                    // keine -", so the next save drops the link.
                    if (File.Exists(task_dir +"\\"+ task_chain + ".tsk"))
                    {
                        // Selection works by string equality with the space form added above, for
                        // example "Weekly_Scan" selects "Weekly Scan".
                        combo_task_chain.SelectedItem = task_chain.Replace('_', ' ');
                    }
                    else
                    {
                        combo_task_chain.SelectedItem = "- keine -";
                    }
                }
                else
                {
                    combo_task_chain.SelectedItem = "- keine -";
                }

                // The file name "Daily_Report" shows as "Daily Report"; ok_click turns spaces back
                // into underscores, so the same file is written. For a new task the box starts
                // empty.
                tb_task_name.Text = task_name.Replace('_', ' ');
                if (task_hidden == "1")
                {
                    cb_hide_task.IsChecked = true;
                }
                // run_scan "1" and "2" are the two mutually exclusive scan modes; "0" or any other
                // value leaves both boxes as they are.
                if (run_scan == "1")
                {
                    cb_run_scan1.IsChecked = true;
                    cb_run_scan2.IsChecked = false;
                }
                if (run_scan == "2")
                {
                    cb_run_scan1.IsChecked = false;
                    cb_run_scan2.IsChecked = true;
                }
                if (run_report == "1")
                {
                    cb_run_report.IsChecked = true;
                }
                // Any value other than "1" selects foreground mode, so one of the two radio
                // buttons is checked after loading.
                if (background_mode == "1")
                {
                    rb_background_mode.IsChecked = true;
                }
                else
                {
                    rb_foreground_mode.IsChecked = true;
                }
                if (rep_pdf == "1")
                {
                    cb_output_pdf.IsChecked = true;
                }
                if (rep_csv == "1")
                {
                    cb_output_csv.IsChecked = true;
                }
                if (rep_dept_pdf == "1")
                {
                    cb_dept_output_pdf.IsChecked = true;
                }
                if (rep_dept_csv == "1")
                {
                    cb_dept_output_csv.IsChecked = true;
                }
                // Only mail mode 1 enables the CC field. A value outside 0 to 2 leaves every mail
                // radio unchecked, and ok_click rejects that when a report is selected.
                if (mail_mode == "0")
                {
                    rb_mailmode0.IsChecked = true;
                    sp_task_ccaddress.IsEnabled = false;
                }
                if (mail_mode == "1")
                {
                    rb_mailmode1.IsChecked = true;
                    sp_task_ccaddress.IsEnabled = true;
                }
                if (mail_mode == "2")
                {
                    rb_mailmode2.IsChecked = true;
                    sp_task_ccaddress.IsEnabled = false;
                }
                tb_to_mail.Text = to_mail;
                tb_cc_mail.Text = cc_address;
                // The label joins creation time and last run; when task_created is empty but
                // last_run is set, the text starts with the " - " separator.
                if (!String.IsNullOrEmpty(task_created))
                {
                    lb_last_run.Content = "Erstellt: " + task_created;
                }
                else
                {
                    lb_last_run.Content = "";
                }
                if (!String.IsNullOrEmpty(last_run))
                {
                    lb_last_run.Content += " - Letzte Ausführung: " + last_run;
                }
                if (task_cycle_month == "1")
                {
                    cb_cycle_month.IsChecked = true;
                }
                if (task_cycle_week == "1")
                {
                    cb_cycle_week.IsChecked = true;
                }
                if (task_cycle_once == "1")
                {
                    cb_cycle_once.IsChecked = true;
                }
                if (task_cycle_repeat == "1")
                {
                    cb_cycle_repeat.IsChecked = true;
                }
                if (!String.IsNullOrEmpty(task_time))
                {
                    tb_sched_time.Text = task_time;
                }
                else
                {
                    // With no stored time, a random start time is proposed. Next's upper bound is
                    // exclusive, so hours run 7 to 14 and minutes 0 to 59, and "D2" pads 9 and 5
                    // to "09:05".
                    Random rand = new Random();
                    tb_sched_time.Text = rand.Next(7, 15).ToString("D2") + ":" + rand.Next(0, 60).ToString("D2");
                    // The old_ snapshot gets the random time so that it matches what is shown.
                    old_task_time = tb_sched_time.Text;
                }
                // These fields are filled even when their cycle is off, so values kept in the file
                // reappear when that cycle is switched on again.
                tb_sched_day.Text = task_day;
                tb_sched_once.Text = task_once;
                tb_sched_repeat.Text = task_repeat;
                if (!String.IsNullOrEmpty(task_month))
                {
                    // task_month is a comma list of two-digit month numbers, each selecting the
                    // item at number minus one. For example "03,12" selects Items[2] and
                    // Items[11]; unknown tokens are skipped. The indexes assume the list box holds
                    // the months in calendar order.
                    string[] months = task_month.Split(',');
                    foreach (var mon in months)
                    {
                        switch (mon)
                        {
                            case "01": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[0]); break;
                            case "02": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[1]); break;
                            case "03": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[2]); break;
                            case "04": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[3]); break;
                            case "05": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[4]); break;
                            case "06": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[5]); break;
                            case "07": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[6]); break;
                            case "08": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[7]); break;
                            case "09": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[8]); break;
                            case "10": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[9]); break;
                            case "11": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[10]); break;
                            case "12": lb_sched_month.SelectedItems.Add(lb_sched_month.Items[11]); break;
                        }
                    }
                }
                if (!String.IsNullOrEmpty(task_week))
                {
                    // task_week uses 1 for Monday through 7 for Sunday, matching the mapping in
                    // ok_click. For example "1,5" selects Items[0] and Items[4].
                    string[] weekdays = task_week.Split(',');
                    foreach (var wd in weekdays)
                    {
                        switch (wd)
                        {
                            case "1": lb_sched_week.SelectedItems.Add(lb_sched_week.Items[0]); break;
                            case "2": lb_sched_week.SelectedItems.Add(lb_sched_week.Items[1]); break;
                            case "3": lb_sched_week.SelectedItems.Add(lb_sched_week.Items[2]); break;
                            case "4": lb_sched_week.SelectedItems.Add(lb_sched_week.Items[3]); break;
                            case "5": lb_sched_week.SelectedItems.Add(lb_sched_week.Items[4]); break;
                            case "6": lb_sched_week.SelectedItems.Add(lb_sched_week.Items[5]); break;
                            case "7": lb_sched_week.SelectedItems.Add(lb_sched_week.Items[6]); break;
                        }
                    }
                }

                // A locked task keeps its run, output and mail panels disabled; the name, hide,
                // chain and schedule controls are not touched here.
                if (task_locked == "1")
                {
                    sp_task_options.IsEnabled = false;
                    sp_background_mode.IsEnabled = false;
                    sp_task_rep_format.IsEnabled = false;
                    sp_task_rep_dept_format.IsEnabled = false;
                    sp_task_mailmode.IsEnabled = false;
                    sp_task_tomail.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                // An exception stops the filling at that point, and controls further down keep
                // their initial state.
                WriteLog("error setting values to task window. exception: " + e.ToString(), log_file, "ERROR");
            }
        }
        /// <summary>
        /// Read by the caller after the dialog closes: "delete", "update" or "no", as set at the
        /// end of ok_click.
        /// </summary>
        public string update_needed
        {
            get { return tasksched_update_needed; }
        }
        /// <summary>
        /// Returns the underscore form of the name. ok_click overwrites task_name at its start,
        /// even when validation then fails.
        /// </summary>
        public string saved_task
        {
            get { return task_name; }
        }

        // Task speichern
        public void ok_click(object sender, RoutedEventArgs e)
        {
            // '=', '$', ',' and '_' become '-', then spaces become '_'. For example "Daily
            // Report_v2" becomes "Daily-Report-v2" and then "Daily_Report-v2", and the display
            // converts the underscore back to a space.
            task_name = tb_task_name.Text.Replace('=', '-').Replace('$', '-').Replace(',', '-').Replace('_', '-').Replace(' ', '_');
            // Recomputed so that the duplicate check and the write use the sanitised name.
            task_file = task_dir + "\\" + task_name + ".tsk";

            // Benutzereingaben überprüfen
            bool exit = false;
            try
            {
                // Each check shows its own message and sets exit without returning, so every
                // failing rule is reported in one click.
                if (String.IsNullOrEmpty(tb_task_name.Text))
                {
                    exit = true;
                    MessageBox.Show("Bitte geben Sie einen Namen für die Aufgabe ein.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // A task must do at least one thing: either scan mode or the report.
                if (cb_run_scan1.IsChecked == false && cb_run_scan2.IsChecked == false && cb_run_report.IsChecked == false)
                {
                    exit = true;
                    MessageBox.Show("Die Aufgabe muss mindestens Datenbank-Update oder Report beinhalten.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                if (rb_background_mode.IsChecked == false && rb_foreground_mode.IsChecked == false)
                {
                    exit = true;
                    MessageBox.Show("Bitte wählen Sie aus, ob die Aufgabe im Hinter- oder Vordergrund ausgeführt werden soll.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // The report-related checks below apply only while the report box is checked.
                if (cb_output_pdf.IsChecked == false && cb_output_csv.IsChecked == false && cb_dept_output_pdf.IsChecked == false && cb_dept_output_csv.IsChecked == false && cb_run_report.IsChecked == true)
                {
                    exit = true;
                    MessageBox.Show("Bitte wählen Sie mindestens einen Bericht-Dateityp aus.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                if (rb_mailmode0.IsChecked == false && rb_mailmode1.IsChecked == false && rb_mailmode2.IsChecked == false && cb_run_report.IsChecked == true)
                {
                    exit = true;
                    MessageBox.Show("Bitte geben Sie an, wie der Bericht ausgegeben werden soll.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // A target address is needed for mail modes 1 and 2; mode 0 needs none.
                if (String.IsNullOrEmpty(tb_to_mail.Text) && cb_run_report.IsChecked == true && (rb_mailmode1.IsChecked == true || rb_mailmode2.IsChecked == true))
                {
                    exit = true;
                    MessageBox.Show("Bitte geben Sie eine Ziel-Adresse ein.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Accepts DD.MM.YYYY with day 01 to 31, month 01 to 12 and a year from 2020 to
                // 2049, or an empty string. The empty case is rejected by the IsNullOrEmpty test
                // when the one-time cycle is checked. Day and month are not checked against each
                // other.
                Match checkOnceDate = Regex.Match(tb_sched_once.Text, (@"(^(0[1-9]|[1-2][0-9]|3[0-1])\.(0[1-9]|1[0-2])\.(20[2-4][0-9])$)|(^$)"));
                if (cb_cycle_once.IsChecked == true && (String.IsNullOrEmpty(tb_sched_once.Text) || !checkOnceDate.Success))
                {
                    exit = true;
                    MessageBox.Show("Bitte geben Sie einen gültigen Termin für die Aufgabe an (DD.MM.YYYY).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // The day must be two digits from 01 to 31, so "5" fails and "05" passes; it is
                // checked only for the monthly cycle.
                Match checkDay = Regex.Match(tb_sched_day.Text, (@"^(0[1-9]|[1-2][0-9]|3[0-1])$"));
                if (cb_cycle_month.IsChecked == true && (String.IsNullOrEmpty(tb_sched_day.Text) || !checkDay.Success))
                {
                    exit = true;
                    MessageBox.Show("Bitte geben Sie einen gültigen Tag für die Aufgabe an (DD).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Accepts 24-hour HH:MM with two digits each, so "7:30" fails and "07:30" passes.
                // It is required for the one-time, weekly and monthly cycles, but not for repeat
                // alone.
                Match checkTime = Regex.Match(tb_sched_time.Text, (@"^(0[0-9]|1[0-9]|2[0-3]):[0-5][0-9]$"));
                if ((cb_cycle_once.IsChecked == true || cb_cycle_week.IsChecked == true || cb_cycle_month.IsChecked == true) && (String.IsNullOrEmpty(tb_sched_time.Text) || !checkTime.Success))
                {
                    exit = true;
                    MessageBox.Show("Bitte geben Sie eine gültige Uhrzeit für die Aufgabe an (HH:MM).", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                if (cb_cycle_week.IsChecked == true && lb_sched_week.SelectedItems.Count == 0)
                {
                    exit = true;
                    MessageBox.Show("Bitte wählen Sie mindestens einen Wochentag aus.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                if (cb_cycle_month.IsChecked == true && lb_sched_month.SelectedItems.Count == 0)
                {
                    exit = true;
                    MessageBox.Show("Bitte wählen Sie mindestens einen Monat aus.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Accepts 0H to 23H, with one or two digits, or two-digit minutes from 10M to 59M.
                // So "3H" and "30M" pass while "5M", "60M" and "24H" fail.
                Match checkRepeat = Regex.Match(tb_sched_repeat.Text, (@"^(((([0-9])|(1[0-9])|(2[0-3]))H)|((([1-5][0-9]))M))$"));
                // Checked only while the repeat box is enabled, which the weekly handlers tie to
                // the weekly cycle.
                if (cb_cycle_repeat.IsChecked == true && cb_cycle_repeat.IsEnabled == true && !checkRepeat.Success)
                {
                    exit = true;
                    MessageBox.Show("Bitte geben Sie ein gültiges Intervall ein.\r\nBeispiel: '3H' für 3 Stunden oder '30M' für 30 Minuten. Das minimale erlaubte Intervall ist 10 Minuten.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Blocks overwriting another task only when creating one; an edit keeps its own
                // file name.
                if (File.Exists(task_file) && new_task)
                {
                    exit = true;
                    MessageBox.Show("Es existiert bereits eine Aufgabe mit diesem Namen.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // If a check throws, exit keeps whatever value it had at that point, and the save
                // below runs with it.
                WriteLog("error checking user input in task window. exception: " + ex.ToString(), log_file, "ERROR");
            }

            // Task-Config-File erstellen
            try
            {
                // When exit is set, nothing is written and the window stays open for correction.
                if (exit == false)
                {
                    if (cb_hide_task.IsChecked == true)
                    {
                        task_hidden = "1";
                    }
                    else
                    {
                        task_hidden = "0";
                    }
                    // Maps the display entry back: "- keine -" gives no chain, and any other entry
                    // gets its underscores back to match that task's file name.
                    if (combo_task_chain.SelectedItem.ToString() == "- keine -")
                    {
                        task_chain = "";
                    }
                    else
                    {
                        task_chain = combo_task_chain.SelectedItem.ToString().Replace(' ', '_');
                    }
                    // If both scan boxes were checked, scan 2 wins because it is assigned last;
                    // the scan handlers normally keep only one checked.
                    if (cb_run_scan1.IsChecked == true)
                    {
                        run_scan = "1";
                    }
                    if (cb_run_scan2.IsChecked == true)
                    {
                        run_scan = "2";
                    }
                    if (cb_run_scan1.IsChecked == false && cb_run_scan2.IsChecked == false)
                    {
                        run_scan = "0";
                    }
                    if (cb_run_report.IsChecked == true)
                    {
                        run_report = "1";
                    }
                    else
                    {
                        run_report = "0";
                    }
                    if (rb_background_mode.IsChecked == true)
                    {
                        background_mode = "1";
                    }
                    else
                    {
                        background_mode = "0";
                    }
                    // The format flags are saved from the box states even when the report is off,
                    // so the chosen formats survive switching the report off and on.
                    if (cb_output_pdf.IsChecked == true)
                    {
                        rep_pdf = "1";
                    }
                    else
                    {
                        rep_pdf = "0";
                    }
                    if (cb_output_csv.IsChecked == true)
                    {
                        rep_csv = "1";
                    }
                    else
                    {
                        rep_csv = "0";
                    }
                    if (cb_dept_output_pdf.IsChecked == true)
                    {
                        rep_dept_pdf = "1";
                    }
                    else
                    {
                        rep_dept_pdf = "0";
                    }
                    if (cb_dept_output_csv.IsChecked == true)
                    {
                        rep_dept_csv = "1";
                    }
                    else
                    {
                        rep_dept_csv = "0";
                    }
                    // With no mail radio checked, which is allowed when no report is made,
                    // mail_mode keeps its loaded or initial value.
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
                    to_mail = tb_to_mail.Text;
                    cc_address = tb_cc_mail.Text;
                    if (cb_cycle_month.IsChecked == true)
                    {
                        task_cycle_month = "1";
                    }
                    else
                    {
                        task_cycle_month = "0";
                    }
                    if (cb_cycle_week.IsChecked == true)
                    {
                        task_cycle_week = "1";
                    }
                    else
                    {
                        task_cycle_week = "0";
                    }
                    if (cb_cycle_once.IsChecked == true)
                    {
                        task_cycle_once = "1";
                    }
                    else
                    {
                        task_cycle_once = "0";
                    }
                    // Repeat is stored as on only while its box is enabled, that is while the
                    // weekly cycle is on; otherwise a checked box is saved as "0".
                    if (cb_cycle_repeat.IsChecked == true && cb_cycle_repeat.IsEnabled == true)
                    {
                        task_cycle_repeat = "1";
                    }
                    else
                    {
                        task_cycle_repeat = "0";
                    }
                    // These texts are stored verbatim, even for cycles that are off, so they are
                    // not validated in that case.
                    task_time = tb_sched_time.Text;
                    task_day = tb_sched_day.Text;
                    task_once = tb_sched_once.Text;
                    task_repeat = tb_sched_repeat.Text;
                    // Reset before rebuilding, so months that were deselected do not remain.
                    task_month = "";
                    if (lb_sched_month.SelectedItems.Count > 0)
                    {
                        // Maps each selected display name to its two-digit number in the order
                        // SelectedItems yields them. The Cast assumes the items are ListBoxItem
                        // objects with string content.
                        foreach (var item in lb_sched_month.SelectedItems.Cast<ListBoxItem>().Select(p => p.Content as string))
                        {
                            switch (item)
                            {
                                case "Januar": task_month += "01,"; break;
                                case "Februar": task_month += "02,"; break;
                                case "März": task_month += "03,"; break;
                                case "April": task_month += "04,"; break;
                                case "Mai": task_month += "05,"; break;
                                case "Juni": task_month += "06,"; break;
                                case "Juli": task_month += "07,"; break;
                                case "August": task_month += "08,"; break;
                                case "September": task_month += "09,"; break;
                                case "Oktober": task_month += "10,"; break;
                                case "November": task_month += "11,"; break;
                                case "Dezember": task_month += "12,"; break;
                            }
                        }
                        // Removes the trailing comma, so "01,03," becomes "01,03", the form the
                        // constructor splits.
                        if (!String.IsNullOrEmpty(task_month))
                        {
                            task_month = task_month.Substring(0, task_month.Length - 1);
                        }
                    }
                    // Built the same way as the months, using 1 for Monday through 7 for Sunday;
                    // "1,3," is trimmed to "1,3".
                    task_week = "";
                    if (lb_sched_week.SelectedItems.Count > 0)
                    {
                        foreach (var item in lb_sched_week.SelectedItems.Cast<ListBoxItem>().Select(p => p.Content as string))
                        {
                            switch (item)
                            {
                                case "Montag": task_week += "1,"; break;
                                case "Dienstag": task_week += "2,"; break;
                                case "Mittwoch": task_week += "3,"; break;
                                case "Donnerstag": task_week += "4,"; break;
                                case "Freitag": task_week += "5,"; break;
                                case "Samstag": task_week += "6,"; break;
                                case "Sonntag": task_week += "7,"; break;
                            }
                        }
                        if (!String.IsNullOrEmpty(task_week))
                        {
                            task_week = task_week.Substring(0, task_week.Length - 1);
                        }
                    }
                    // Creates the tasks folder on the first save if it is missing.
                    if (!Directory.Exists(task_dir))
                    {
                        Directory.CreateDirectory(task_dir);
                    }
                    // An edit removes the existing file before writing it again. A new task gets
                    // its creation stamp in "dd.MM.yyyy HH:mm" form instead.
                    if (!new_task)
                    {
                        File.Delete(task_file);
                    }
                    else
                    {
                        task_created = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                    }
                    // The header line is followed by one key per line, in a fixed order, separated
                    // by CRLF and with no newline after last_run. task_locked and last_run are
                    // written back exactly as loaded, since nothing here changes them.
                    string new_task_file = "[telretia_counter_taskconfig]\r\n" +
                                    "task_config_version=" + generate_task_config_version + "\r\n" + 
                                    "task_locked=" + task_locked + "\r\n" +
                                    "task_hidden=" + task_hidden + "\r\n" +
                                    "run_scan=" + run_scan + "\r\n" +
                                    "run_report=" + run_report + "\r\n" +
                                    "background_mode=" + background_mode + "\r\n" +
                                    "rep_pdf=" + rep_pdf + "\r\n" +
                                    "rep_csv=" + rep_csv + "\r\n" +
                                    "rep_dept_pdf=" + rep_dept_pdf + "\r\n" +
                                    "rep_dept_csv=" + rep_dept_csv + "\r\n" +
                                    "mail_mode=" + mail_mode + "\r\n" +
                                    "to_mail=" + to_mail + "\r\n" +
                                    "cc_address=" + cc_address + "\r\n" +
                                    "task_cycle_month=" + task_cycle_month + "\r\n" +
                                    "task_cycle_week=" + task_cycle_week + "\r\n" +
                                    "task_cycle_once=" + task_cycle_once + "\r\n" +
                                    "task_cycle_repeat=" + task_cycle_repeat + "\r\n" +
                                    "task_time=" + task_time + "\r\n" +
                                    "task_day=" + task_day + "\r\n" +
                                    "task_once=" + task_once + "\r\n" +
                                    "task_month=" + task_month + "\r\n" +
                                    "task_week=" + task_week + "\r\n" +
                                    "task_repeat=" + task_repeat + "\r\n" +
                                    "task_chain=" + task_chain + "\r\n" +
                                    "task_created=" + task_created + "\r\n" + 
                                    "last_run="  + last_run;


                    // File.WriteAllText writes UTF-8 by default, which the constructor reads back
                    // with Encoding.UTF8.
                    File.WriteAllText(task_file, new_task_file);

                    WriteLog("successfully written config in task file: " + task_file, log_file, "INFO");
                    // Only a change of run mode needs action. Switching to background gives
                    // "delete" and switching to foreground gives "update". Because
                    // old_background_mode starts at "1", a new foreground task gives "update" and
                    // a new background task gives "no".
                    tasksched_update_needed = "no";
                    if (old_background_mode != background_mode)
                    {
                        if (background_mode == "1")
                        {
                            tasksched_update_needed = "delete";
                        }
                        else
                        {
                            tasksched_update_needed = "update";
                        }
                    }
                    // Setting DialogResult closes a window shown with ShowDialog and returns true
                    // to the caller.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or writing shows this message and leaves the window
                // open; DialogResult is not set.
                MessageBox.Show("Fehler beim Speichern der Einstellungen. Siehe Log für mehr Infos.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                WriteLog("error saving user input to task config file. exception: " + ex.ToString(), log_file, "ERROR");
            }
        }
        // ---------------
        // Action Listener
        // ---------------
        //
        // Report-Window: CC enabled/disabled
        private void rb_mailmode1_checked(object sender, RoutedEventArgs e)
        {
            // Mail mode 1 is the only mode that uses the CC address.
            sp_task_ccaddress.IsEnabled = true;
        }
        private void rb_mailmode1_unchecked(object sender, RoutedEventArgs e)
        {
            sp_task_ccaddress.IsEnabled = false;
        }
        // Report-Window: Bericht erstellen
        private void task_report_checked(object sender, RoutedEventArgs e)
        {
            // Re-enables the report panels; the department formats are enabled only when
            // department mode was passed in as "1".
            sp_task_rep_format.IsEnabled = true;
            if (dept_mode_enabled == "1")
            {
                sp_task_rep_dept_format.IsEnabled = true;
            }
            sp_task_mailmode.IsEnabled = true;
            sp_task_tomail.IsEnabled = true;
            // Restores the CC field only if mail mode 1 is still selected.
            if (rb_mailmode1.IsChecked == true)
            {
                sp_task_ccaddress.IsEnabled = true;
            }
        }
        /// <summary>
        /// Disables every report panel, including CC, whatever mail mode is selected; the box
        /// states are kept.
        /// </summary>
        private void task_report_unchecked(object sender, RoutedEventArgs e)
        {
            sp_task_rep_format.IsEnabled = false;
            sp_task_rep_dept_format.IsEnabled = false;
            sp_task_mailmode.IsEnabled = false;
            sp_task_tomail.IsEnabled = false;
            sp_task_ccaddress.IsEnabled = false;
        }
        // Scan-Modus auswählen
        private void scan1_checked(object sender, RoutedEventArgs e)
        {
            // Makes the two scan boxes act like one choice. Unchecking a box leaves neither
            // checked, which ok_click stores as run_scan "0".
            if (cb_run_scan2.IsChecked == true)
            {
                cb_run_scan2.IsChecked = false;
            }
        }
        private void scan2_checked(object sender, RoutedEventArgs e)
        {
            if (cb_run_scan1.IsChecked == true)
            {
                cb_run_scan1.IsChecked = false;
            }
        }
        // Zeitplan-Fenster: einmalige Ausführung
        private void task_once_checked(object sender, RoutedEventArgs e)
        {
            // A one-time run needs both the date and the shared time field.
            dp_sched_once.IsEnabled = true;
            dp_sched_time.IsEnabled = true;
        }
        private void task_once_unchecked(object sender, RoutedEventArgs e)
        {
            dp_sched_once.IsEnabled = false;
             // The time field is shared by the one-time, weekly and monthly cycles, so it is
             // disabled only when none of them is still checked.
             if (cb_cycle_week.IsChecked == false && cb_cycle_month.IsChecked == false)
            {
                dp_sched_time.IsEnabled = false;
            }
        }
        // Zeitplan-Fenster: wöchentliche Ausführung
        private void task_week_checked(object sender, RoutedEventArgs e)
        {
            sp_sched_week.IsEnabled = true;
            dp_sched_time.IsEnabled = true;
            // Repeat is available only together with the weekly cycle; its interval field opens
            // again if repeat was already checked.
            cb_cycle_repeat.IsEnabled = true;
            if (cb_cycle_repeat.IsChecked == true)
            {
                dp_sched_repeat.IsEnabled = true;
            }
        }
        private void task_week_unchecked(object sender, RoutedEventArgs e)
        {
            // Disables the repeat box but keeps its checked state; ok_click then stores repeat as
            // off.
            sp_sched_week.IsEnabled = false;
            dp_sched_repeat.IsEnabled = false;
            cb_cycle_repeat.IsEnabled = false;
            if (cb_cycle_once.IsChecked == false && cb_cycle_month.IsChecked == false)
            {
                dp_sched_time.IsEnabled = false;
            }
        }
        // Zeitplan-Fenster: monatliche Ausführung
        private void task_month_checked(object sender, RoutedEventArgs e)
        {
            // The monthly cycle needs the day field, the month list and the time field.
            dp_sched_day.IsEnabled = true;
            sp_sched_month.IsEnabled = true;
            dp_sched_time.IsEnabled = true;
        }
        private void task_month_unchecked(object sender, RoutedEventArgs e)
        {
            // The day and month inputs keep their values while disabled; ok_click still stores
            // them but validates them only while the monthly cycle is checked.
            dp_sched_day.IsEnabled = false;
            sp_sched_month.IsEnabled = false;
            if (cb_cycle_week.IsChecked == false && cb_cycle_once.IsChecked == false)
            {
                dp_sched_time.IsEnabled = false;
            }
        }
        // Zeitplan-fenster: wiederholende Ausführung
        private void task_repeat_checked(object sender, RoutedEventArgs e)
        {
            // Toggles only the interval field; ok_click also checks that the repeat box is enabled
            // before it validates or stores repeat.
            dp_sched_repeat.IsEnabled = true;
        }
        private void task_repeat_unchecked(object sender, RoutedEventArgs e)
        {
            dp_sched_repeat.IsEnabled = false;
        }
        // -----------------------------
        // Logfile schreiben
        // -----------------------------
        public static void WriteLog(string str_log, string log_file, string log_level)
        {
            // The log folder is created if it is missing. An empty log_file (no log found when
            // the dialog opened) writes nothing, so the callers' catch blocks cannot throw.
            if (string.IsNullOrEmpty(log_file))
            {
                return;
            }
            FileInfo f = new FileInfo(log_file);
            // Uses the directory part of the log path, so the folder is created again if it was
            // removed after the dialog opened.
            DirectoryInfo d = new DirectoryInfo(f.DirectoryName);
            if (!d.Exists) d.Create();

            // FileMode.Append creates the file if it is missing and adds to its end.
            using (FileStream fs = new FileStream(log_file, FileMode.Append))
            {
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    // Writes one line per call, for example "… 14.05.09: ERROR - message", with
                    // dots between the time parts.
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ": " + log_level + " - " + str_log);
                }
            }
        }
    }
}
