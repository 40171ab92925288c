/*
 * Drives the window's single BackgroundWorker from the UI thread. The start handlers can save
 * pending settings first, then lock the tabs and controls and pass the worker a string argument:
 * the chosen task name, "#quickscan#" or "#fullscan#". Stopping only requests cancellation. The
 * completed handler either chains another run, using main_worker_exitcode as its argument, or
 * unlocks the controls. Stop and completion both restore the device-management buttons if a device
 * update was running, and both refresh the device list. A separate startup routine shows the
 * scheduler and activation prompts.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace NorreLin_SmartCount_PRO
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows up to two prompts in order: a scheduler warning if throw_scheduler_warning is set,
        /// then a Yes/No offer to open license_popup when activation_mode is "DEMO" (showing
        /// demo_span as the remaining days) or "UNLICENSED"; any other mode gets no activation
        /// prompt.
        /// </summary>
        private void startup_messagebox()
        {
            if (throw_scheduler_warning)
            {
                MessageBox.Show("Die integrierte Aufgabenplanung wurde für eine ungewöhnlich lange Zeit nicht ausgeführt. Dies kann dazu führen, dass geplante Aufgaben nicht ausgeführt werden.\r\n\r\n" +
                                "Bitte prüfen Sie den Status der Aufgabe '" + prod_name + "' in der Windows-Aufgabenplanung oder kontaktieren den Support.", "Warnung", 
                                MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (activation_mode == "DEMO")
            {
                if (MessageBox.Show("Die Demo-Phase läuft in " + demo_span.ToString() + " Tagen aus. Möchten Sie einen Lizenzschlüssel eingeben?", "Aktivierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    license_popup();
                }
            }

            if (activation_mode == "UNLICENSED")
            {
                if (MessageBox.Show("Die Lizenz ist abgelaufen. Möchten Sie einen Lizenzschlüssel eingeben?", "Aktivierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    license_popup();
                }
            }
        }

        private void start_worker(object sender, RoutedEventArgs e)
        {
            bool flag_start_ok = true;

            // An enabled sp_maincontrol_bt is taken as a sign of settings to save: Yes saves
            // through write_settings and then starts, No starts without saving, and Cancel clears
            // the flag so nothing is locked or started.
            if (sp_maincontrol_bt.IsEnabled == true)
            {
                MessageBoxResult save_q = MessageBox.Show("Vorher Einstellungen speichern?", "Hinweis", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (save_q == MessageBoxResult.Yes)
                {
                    write_settings(sender, e);
                }
                else if (save_q == MessageBoxResult.Cancel)
                {
                    flag_start_ok = false;
                }
            }

            if (flag_start_ok == true)
            {
                // Start is disabled and Stop enabled for the length of the run; stop_worker or
                // main_worker_RunWorkerCompleted unlocks these controls and the tabs again.
                bt_start_worker.IsEnabled = false;
                bt_stop_worker.IsEnabled = true;
                combo_main_tasklist.IsEnabled = false;
                tab_settings.IsEnabled = false;
                tab_devicemgmt.IsEnabled = false;
                tab_extras.IsEnabled = false;
                flag_ui_start = true;

                // The selected task's text becomes the worker argument with each space replaced by
                // an underscore, so an item shown as "Daily Report" is passed as "Daily_Report".
                main_worker.RunWorkerAsync(combo_main_tasklist.SelectedItem.ToString().Replace(' ', '_'));
            }
        }

        /// <summary>
        /// Uses the same save prompt as start_worker, then starts the worker with "#quickscan#"
        /// without switching tabs; it also locks the main tab, the device list and its buttons, and
        /// shows a busy caption on the update button.
        /// </summary>
        private void start_worker_quickscan(object sender, RoutedEventArgs e)
        {
            bool flag_start_ok = true;

            if (sp_maincontrol_bt.IsEnabled == true)
            {
                MessageBoxResult save_q = MessageBox.Show("Vorher Einstellungen speichern?", "Hinweis", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (save_q == MessageBoxResult.Yes)
                {
                    write_settings(sender, e);
                }
                else if (save_q == MessageBoxResult.Cancel)
                {
                    flag_start_ok = false;
                }
            }

            if (flag_start_ok == true)
            {
                tab_mainprogram.IsEnabled = false;
                tab_devicemgmt.IsEnabled = false;
                tab_settings.IsEnabled = false;
                tab_extras.IsEnabled = false;
                flag_ui_start = true;
                // The stop and completion handlers test this disabled state to know that the
                // device buttons must be re-enabled and the caption reset.
                bt_update_devices.IsEnabled = false;
                bt_add_device.IsEnabled = false;
                bt_delete_device.IsEnabled = false;
                bt_open_webui.IsEnabled = false;
                bt_search_devices.IsEnabled = false;
                bt_update_devices.Content = "wird aktualisiert...";
                lv_devicelist.IsEnabled = false;

                // With no task selected, the completion handler leaves Start disabled until the
                // user picks a task again.
                combo_main_tasklist.SelectedItem = null;

                main_worker.RunWorkerAsync("#quickscan#");
            }
        }

        /// <summary>
        /// Nothing starts if the save prompt gets Cancel or the confirmation of the long network
        /// search gets No; otherwise the worker runs with "#fullscan#" from the main tab.
        /// </summary>
        private void start_worker_fullscan(object sender, RoutedEventArgs e)
        {
            bool flag_start_ok = true;

            if (sp_maincontrol_bt.IsEnabled == true)
            {
                MessageBoxResult save_q = MessageBox.Show("Vorher Einstellungen speichern?", "Hinweis", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (save_q == MessageBoxResult.Yes)
                {
                    write_settings(sender, e);
                }
                else if (save_q == MessageBoxResult.Cancel)
                {
                    flag_start_ok = false;
                }
            }

            if (flag_start_ok == true)
            {
                if (MessageBox.Show("Diese Funktion wechselt auf den Tab 'Aufgabe starten' und durchsucht das Netzwerk anhand der Geräte-Sucheinstellungen. Dies kann einige Minuten dauern. Sind Sie sicher?",
                    "Geräte aktualisieren", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    start_worker_on_main_tab("#fullscan#");
                }
            }
        }

        /// <summary>
        /// Full scan and device add report their progress on the main tab, so the view is switched
        /// there before the other tabs are locked.
        /// </summary>
        private void start_worker_on_main_tab(string worker_argument)
        {
            window_tabcontrol.SelectedItem = tab_mainprogram;

            bt_start_worker.IsEnabled = false;
            bt_stop_worker.IsEnabled = true;
            combo_main_tasklist.IsEnabled = false;
            tab_settings.IsEnabled = false;
            tab_devicemgmt.IsEnabled = false;
            tab_extras.IsEnabled = false;
            flag_ui_start = true;

            // As in the quick scan, clearing the selection keeps Start disabled after the run
            // completes.
            combo_main_tasklist.SelectedItem = null;

            main_worker.RunWorkerAsync(worker_argument);
        }

        private void stop_worker(object sender, RoutedEventArgs e)
        {
            // CancelAsync only requests cancellation; the worker may keep running, and the
            // completed handler resets the controls once it has ended. Until then they stay
            // locked, since a start on the busy worker would throw.
            main_worker.CancelAsync();
            if (main_worker.IsBusy) { return; }
            // Start is re-enabled only when a task is selected, because start_worker reads the
            // selected item.
            if (combo_main_tasklist.SelectedItem != null) { bt_start_worker.IsEnabled = true; }
            bt_stop_worker.IsEnabled = false;
            combo_main_tasklist.IsEnabled = true;
            tab_settings.IsEnabled = true;
            tab_devicemgmt.IsEnabled = true;
            tab_extras.IsEnabled = true;

            if (bt_update_devices.IsEnabled == false)   // Sofern die Abfrage von "Geräte aktualisieren" läuft (fehlendes ping, falsches SNMP etc.), müssen die Buttons aktiviert werden
            {
                // Add comes back only for a licensed product with the settings grid enabled, and
                // delete and web UI only if a device is still selected; the update and search
                // buttons come back in every case.
                if (activation_mode == "LICENSED" && grid_settings.IsEnabled == true)
                {
                    bt_add_device.IsEnabled = true;
                    if (lv_devicelist.SelectedItems.Count > 0) { bt_delete_device.IsEnabled = true; bt_open_webui.IsEnabled = true; }
                }

                bt_update_devices.IsEnabled = true;
                bt_search_devices.IsEnabled = true;
                bt_update_devices.Content = "Geräte aktualisieren";
                lv_devicelist.IsEnabled = true;

            }
            // Refreshes the device list, passing two empty strings, after any stop that got past
            // the busy check.
            update_device_list("", "");
        }

        /// <summary>
        /// Runs on the UI thread once DoWork has ended, whether by finishing, by cancellation or by
        /// an exception.
        /// </summary>
        private void main_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception that left DoWork is shown and logged, not taken for a finished run.
            if (e.Error != null)
            {
                main_display.Inlines.Add(new System.Windows.Documents.Run("\r\nFehler bei der Ausführung der Aufgabe! Siehe Log für weitere Infos.") { Foreground = System.Windows.Media.Brushes.Red, FontStyle = System.Windows.FontStyles.Normal, FontWeight = System.Windows.FontWeights.Bold });
                WriteLog("main_worker failed. exception: " + e.Error.ToString(), log_file, "ERROR");
            }
            // A non-empty main_worker_exitcode starts a follow-up run with that string as its
            // argument instead of unlocking the UI. This works because IsBusy is already false
            // when this event is raised. The controls stay locked across the chain until a run
            // ends with the field empty.
            if (!String.IsNullOrEmpty(main_worker_exitcode))
            {
                // The two-second pause runs on the UI thread, so the window does not respond while
                // it lasts.
                System.Threading.Thread.Sleep(2000);
                // Set before the follow-up run starts, so that run sees it from its beginning.
                flag_worker_disable_flush_window = true;
                main_worker.RunWorkerAsync(main_worker_exitcode);
            }
            else
            {
                // The main tab is re-enabled here because the quick scan disabled it; the other
                // lines undo the locks set by the start handlers.
                tab_mainprogram.IsEnabled = true;
                if (combo_main_tasklist.SelectedItem != null) { bt_start_worker.IsEnabled = true; }
                bt_stop_worker.IsEnabled = false;
                combo_main_tasklist.IsEnabled = true;
                tab_settings.IsEnabled = true;
                tab_devicemgmt.IsEnabled = true;
                tab_extras.IsEnabled = true;
            }

            // Same restore as in stop_worker. It runs even when a follow-up run has just been
            // started, so the device buttons are unlocked while that run proceeds.
            if (bt_update_devices.IsEnabled == false)   // Sofern die Abfrage von "Geräte aktualisieren" läuft (fehlendes ping, falsches SNMP etc.), müssen die Buttons aktiviert werden
            {
                if (activation_mode == "LICENSED" && grid_settings.IsEnabled == true)
                {
                    bt_add_device.IsEnabled = true;
                    if (lv_devicelist.SelectedItems.Count > 0) { bt_delete_device.IsEnabled = true; bt_open_webui.IsEnabled = true; }
                }

                bt_update_devices.IsEnabled = true;
                bt_search_devices.IsEnabled = true;
                bt_update_devices.Content = "Geräte aktualisieren";
                lv_devicelist.IsEnabled = true;
            }
            // The device list is refreshed after every completed run, including one that failed or
            // was chained into another.
            update_device_list("", "");
        }
    }
}
