/*
 * Queries a device over SNMP from a diagnostic window and shows the results as a sortable table
 * that can be saved as CSV. run checks the address and OID input, packs the settings into one
 * semicolon-separated string and starts a background worker. snmp_worker_DoWork unpacks that
 * string into fields, pings the device, and reads either a single OID or one or more subtrees
 * through GetSNMPTree into the shared DataTable. It then hands update_snmp_list to the UI thread,
 * and snmp_worker_RunWorkerCompleted turns the buttons back on. Header clicks re-sort the same
 * DataView, and export writes the list view rows in their current order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Timers;
using System.Data;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// One row of the result list view; export reads its three strings back out of
    /// lv_snmplist.Items, so the list view holds these objects rather than the DataRowViews
    /// themselves.
    /// </summary>
    public class snmplist_item
    {
        public string col_desc { get; set; }
        public string col_oid { get; set; }
        public string col_value { get; set; }
    }

    public partial class SNMPDiag : Window
    {
        /// <summary>
        /// Created once per window and reused for every query, so a new query can only start after
        /// the previous one has completed.
        /// </summary>
        BackgroundWorker snmp_worker = null;
        /// <summary>
        /// Retry count given to the constructor; unlike community and timeout it has no input box,
        /// so every query in this window uses that same value.
        /// </summary>
        private string test_retry = "1";
        /// <summary>
        /// Filled on the worker thread by DoWork and GetSNMPTree and then wrapped by dv_list;
        /// update_snmp_list rebuilds the list view from dv_list instead of editing it row by row.
        /// </summary>
        System.Data.DataTable dt_list = null;
        System.Data.DataView dv_list = null;
        /// <summary>
        /// The last sorted header and its direction, so that a second click on the same header
        /// flips the direction.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Session object and connection settings are written by DoWork before it calls
        /// GetSNMPTree, which reads them from these fields instead of taking them as parameters;
        /// both run on the worker thread.
        /// </summary>
        OLEPRNLib.SNMP snmp = null;
        string printer_ip = "";
        string snmp_community = "";
        string snmp_retry = "";
        string snmp_timeout = "";

        public SNMPDiag(string diag_community, string diag_retry, string diag_timeout)
        {
            InitializeComponent();

            snmp_worker = new BackgroundWorker();
            snmp_worker.WorkerReportsProgress = true;
            snmp_worker.WorkerSupportsCancellation = true;
            snmp_worker.DoWork += new DoWorkEventHandler(snmp_worker_DoWork);
            snmp_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(snmp_worker_RunWorkerCompleted);

            tb_community_input.Text = diag_community;
            tb_timeout_input.Text = diag_timeout;
            test_retry = diag_retry;
            combo_read_mode.SelectedIndex = 0;

            tb_ip_input.Focus();
        }


        /// <summary>
        /// Started from the run button. The pattern only checks for four dot-separated groups of
        /// one to three digits, not their range. Modes 0 and 1 need an OID, while the other modes
        /// read fixed subtrees and ignore the OID box.
        /// </summary>
        private void run(object sender, RoutedEventArgs e)
        {
            Match match_ip = Regex.Match(tb_ip_input.Text, @"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}$");

            if (match_ip.Success)
            {
                if ((combo_read_mode.SelectedIndex == 0 || combo_read_mode.SelectedIndex == 1) && (string.IsNullOrEmpty(tb_oid_input.Text)))
                {
                    System.Windows.MessageBox.Show("Bitte geben Sie eine OID ein.", "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // Buttons are disabled and the list is cleared before the worker starts, so a
                    // second click cannot call RunWorkerAsync on the busy worker;
                    // RunWorkerCompleted turns them back on.
                    bt_run.IsEnabled = false;
                    bt_run.Content = "Abfrage läuft...";
                    bt_export.IsEnabled = false;
                    lv_snmplist.Items.Clear();

                    // Fields are joined in the fixed order address, community, retry, timeout,
                    // mode index, OID, which DoWork splits back by position. The mode index
                    // travels as text, e.g. index 2 becomes the field "2", which DoWork compares
                    // against "0" to "5".
                    string start_parameters = tb_ip_input.Text + ";" +
                                              tb_community_input.Text + ";" +
                                              test_retry + ";" +
                                              tb_timeout_input.Text + ";" +
                                              combo_read_mode.SelectedIndex.ToString() + ";" +
                                              tb_oid_input.Text;

                    snmp_worker.RunWorkerAsync(start_parameters);

                }
            }
            else
            {
                System.Windows.MessageBox.Show("Bitte überprüfen Sie die eingegebene Adresse.", "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only resets the buttons. The background worker keeps running, so the run button comes
        /// back only once it has completed; a run on the busy worker would throw.
        /// </summary>
        private void stop_worker(object sender, RoutedEventArgs e)
        {
            if (!snmp_worker.IsBusy)
            {
                bt_run.IsEnabled = true;
                bt_run.Content = "Abfrage starten";
            }
            
            if (lv_snmplist.Items.Count > 0)
            {
                bt_export.IsEnabled = true;
            }
            else
            {
                bt_export.IsEnabled = false;
            }
        }

        /// <summary>
        /// Raised on the UI thread once DoWork has returned or thrown, so the buttons and the list
        /// can be touched directly here.
        /// </summary>
        private void snmp_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bt_run.IsEnabled = true;
            bt_run.Content = "Abfrage starten";

            // An exception that left DoWork, e.g. from the ping of an address that is no valid
            // IPv4 address, is shown like any other query error.
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show("Fehler beim Abruf der Daten. Ausnahme:\r\n" + e.Error.ToString(), "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Export stays off when the query produced no rows.
            if (lv_snmplist.Items.Count > 0)
            {
                bt_export.IsEnabled = true;
            }
            else
            {
                bt_export.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread, so every message box and the list update go through
        /// Dispatcher.Invoke.
        /// </summary>
        private void snmp_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string start_parameters = "";

            try
            {
                start_parameters = (string)e.Argument;
            }
            catch
            {
                
            }

            // Positions match the order built in run; if a field is missing, the indexing throws,
            // and the exception reaches RunWorkerCompleted as e.Error.
            printer_ip = start_parameters.Split(';')[0];
            snmp_community = start_parameters.Split(';')[1];
            snmp_retry = start_parameters.Split(';')[2];
            snmp_timeout = start_parameters.Split(';')[3];
            string sel_mode = start_parameters.Split(';')[4];
            string input_oid = start_parameters.Split(';')[5];

            // A new session object for each query; GetSNMPTree uses this same instance through the
            // field.
            snmp = new OLEPRNLib.SNMP();
            
            using Ping ping_printer = new Ping();
            // Only a successful ping leads to any SNMP request; otherwise one message is shown,
            // and dt_list and dv_list keep the data of the previous query.
            PingReply pingReply = ping_printer.Send(printer_ip);

            if (pingReply.Status == IPStatus.Success)
            {
                try
                {
                    // A fresh table for each query, with the three string columns that
                    // update_snmp_list reads back by the indexes 0, 1 and 2.
                    dt_list = null;
                    dt_list = new System.Data.DataTable();
                    dt_list.Columns.Add("desc", typeof(string));
                    dt_list.Columns.Add("oid", typeof(string));
                    dt_list.Columns.Add("value", typeof(string));

                    // The mode checks are separate ifs, not else-ifs: mode 5 matches both the 3
                    // and the 4 block, so it reads two subtrees into the same table, one after the
                    // other.
                    if (sel_mode == "0")
                    {
                        if (!string.IsNullOrEmpty(input_oid))
                        {
                            try
                            {
                                // Errors are caught here for the single read, so the view below is
                                // still built, possibly with no rows.
                                snmp.Open(printer_ip, snmp_community, snmp_retry, snmp_timeout);
                                string oid_value = snmp.Get(input_oid).ToString();
                                snmp.Close();

                                // A single value is stored with the fixed description user_defined
                                // and the OID as typed.
                                dt_list.Rows.Add("user_defined", input_oid, oid_value);
                            }
                            catch (Exception ex)
                            {
                                snmp.Close();
                                this.Dispatcher.Invoke(() => System.Windows.MessageBox.Show("Fehler beim Abruf. Exception:\r\n\r\n" + ex.ToString(), "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error));
                            }
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() => System.Windows.MessageBox.Show("Bitte geben Sie eine gültige OID an.", "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error));
                        }
                    }

                    if (sel_mode == "1")
                    {
                        if (!string.IsNullOrEmpty(input_oid))
                        {
                            GetSNMPTree(input_oid);
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() => System.Windows.MessageBox.Show("Bitte geben Sie eine gültige OID-node an.", "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error));
                        }
                    }

                    if (sel_mode == "2")
                    {
                        GetSNMPTree(".1.3.6.1.2.1.43");
                    }

                    if (sel_mode == "3" || sel_mode == "5")
                    {
                        GetSNMPTree(".1.3.6.1.2");
                        
                    }

                    if (sel_mode == "4" || sel_mode == "5")
                    {
                        GetSNMPTree(".1.3.6.1.4");
                    }
                                        
                    // The view is created only after all rows have been added; the list view
                    // itself is filled only on the UI thread, through update_snmp_list.
                    dv_list = null;
                    dv_list = new System.Data.DataView(dt_list);

                    // Empty sort arguments leave the view in the order the rows were added, and
                    // they clear any sort arrow left from an earlier query.
                    this.Dispatcher.Invoke(new Action(() => update_snmp_list("", "")));

                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(() => System.Windows.MessageBox.Show("Fehler beim Abruf der Daten. Ausnahme:\r\n" + ex.ToString(), "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error));
                }
            }
            else
            {
                this.Dispatcher.Invoke(() => System.Windows.MessageBox.Show("MFP antwortet nicht (Ping nicht erfolgreich).", "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error));
            }
        }

        /// <summary>
        /// Reads one subtree into dt_list with its own open and close, so several calls in one
        /// query each get their own session. GetTree returns a two-row array: row 0 holds each
        /// entry's name, row 1 its value, and the second dimension counts the entries. If the whole
        /// request fails, a box is shown and the method returns, leaving rows from earlier calls in
        /// place, so a later subtree in the same query is still read.
        /// </summary>
        private void GetSNMPTree(string input_oid)
        {
            try
            {
                snmp.Open(printer_ip, snmp_community, snmp_retry, snmp_timeout);
                object[,] snmp_tree_list = snmp.GetTree(input_oid);

                for (int tree_index = 0; tree_index < snmp_tree_list.GetLength(1); tree_index++)
                {
                    try
                    {
                        // The name is turned into its numeric parts and joined with a leading dot,
                        // e.g. the parts 1, 3, 6 become ".1.3.6"; an entry that cannot be
                        // converted this way is skipped without notice.
                        object[] snmp_oid_array = snmp.OIDFromString(snmp_tree_list[0, tree_index].ToString());

                        string oid_string = "." + String.Join(".", snmp_oid_array);
                        dt_list.Rows.Add(snmp_tree_list[0, tree_index].ToString(), oid_string, snmp_tree_list[1, tree_index].ToString());
                    }
                    catch
                    {
                        
                    }
                }

                snmp.Close();
            }
            catch (Exception ex)
            {
                snmp.Close();
                this.Dispatcher.Invoke(() => System.Windows.MessageBox.Show("Fehler beim Abruf. Gewählte OID (-Node): " + input_oid + "\r\n\r\nDer Test wird eventuell fortgesetzt, falls weitere Nodes abgefragt werden!\r\n\r\nException:\r\n" + ex.ToString(), "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error));
            }
        }

        /// <summary>
        /// Rebuilds the list view from dv_list on the UI thread. sort_by is a header text that is
        /// mapped to a table column, and sort_direction is ASC or DESC; an empty sort_by keeps the
        /// view's current order.
        /// </summary>
        private void update_snmp_list(string sort_by, string sort_direction)
        {
            lv_snmplist.Items.Clear();
            // All three sort arrows are cleared here, and the header click handler sets its own
            // column's arrow again after this call.
            col_desc.HeaderTemplate = null;
            col_oid.HeaderTemplate = null;
            col_value.HeaderTemplate = null;

            // Before the first query there is no view yet to sort or show.
            if (dv_list == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(sort_by))
            {
                string sorting = "";

                // Header texts map to column names, and an unknown header sorts by oid. For
                // example, sort_by Wert with DESC gives "value DESC". Every column is a string, so
                // OIDs sort as text, with .1.10 placed before .1.2.
                switch (sort_by)
                {
                    case "Beschreibung":
                        sorting = "desc";
                        break;
                    case "OID":
                        sorting = "oid";
                        break;
                    case "Wert":
                        sorting = "value";
                        break;
                    default:
                        sorting = "oid";
                        break;
                }
                
                if (string.IsNullOrEmpty(sort_direction))
                {
                    sorting += " ASC";
                }
                else
                {
                    sorting = sorting + " " + sort_direction;
                }

                dv_list.Sort = sorting;
            }

            if (dv_list.Count > 0)
            {
                foreach (DataRowView dr in dv_list)
                {
                    lv_snmplist.Items.Add(new snmplist_item() { col_desc = dr[0].ToString(), col_oid = dr[1].ToString(), col_value = dr[2].ToString() });
                }
            }
        }

        /// <summary>
        /// Handles clicks on any column header of the list. A newly clicked header starts ascending
        /// and a repeated click toggles the direction; the padding header, which fills the space
        /// after the last column, is ignored.
        /// </summary>
        void lv_snmplist_header_click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;

                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // The header text is what update_snmp_list maps to a column, so renaming a
                    // header in the layout changes which column it sorts by, with oid as the
                    // fallback.
                    string sorting_type = headerClicked.Column.Header as string;

                    if (direction == ListSortDirection.Ascending)
                    {
                        update_snmp_list(sorting_type, "ASC");

                        // The arrow is set after update_snmp_list, because that method clears all
                        // three header templates first.
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        update_snmp_list(sorting_type, "DESC");
                        
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }
        
        /// <summary>
        /// Writes the rows shown in the list view, in their current sort order, to a
        /// semicolon-separated file that starts with a header line.
        /// </summary>
        private void export(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();

            saveFileDialog1.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The suggested name joins the typed address, the read mode text with its spaces
            // turned into dashes, and the current date and time to the minute.
            saveFileDialog1.FileName = tb_ip_input.Text + "_" + combo_read_mode.Text.Replace(' ', '-') + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm");
            saveFileDialog1.Filter = "CSV-Datei (*.csv)|*.csv";
            if (saveFileDialog1.ShowDialog() == true)
            {
                try
                {
                    // Deleting first makes AppendText start from an empty file, so an existing
                    // file is replaced rather than extended.
                    if (File.Exists(saveFileDialog1.FileName))
                    {
                        File.Delete(saveFileDialog1.FileName);
                    }

                    using (StreamWriter sw = File.AppendText(saveFileDialog1.FileName))
                    {
                        sw.WriteLine("description;oid;value");
                     
                        foreach (snmplist_item line in lv_snmplist.Items)
                        {
                            // Semicolons inside the description and the value become spaces, so
                            // each line keeps exactly three fields; the OID is written unchanged.
                            sw.WriteLine(line.col_desc.Replace(';', ' ') + ";" + line.col_oid + ";" + line.col_value.Replace(';', ' '));
                        }

                        System.Windows.MessageBox.Show("Die Daten wurden erfolgreich exportiert:\r\n" + saveFileDialog1.FileName, "Export erfolgreich", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Fehler beim Export. Exception:\r\n" + ex.ToString(), "Fehler", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }

        /// <summary>
        /// Enables the OID box only for the two modes that use it, matching the check in run.
        /// </summary>
        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combo_read_mode.SelectedIndex == 0 || combo_read_mode.SelectedIndex == 1)
            {
                tb_oid_input.IsEnabled = true;
            }
            else
            {
                tb_oid_input.IsEnabled = false;
            }
        }

        /// <summary>
        /// Selects the address text once the window is shown, so typing replaces it.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tb_ip_input.SelectAll();
            tb_ip_input.Focus();
        }
    }
}
