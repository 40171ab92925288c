/*
 * Registers and removes the program's tasks in Windows Task Scheduler, archives database files
 * whose last entry is too old, and draws the page frame and grid tables of PDF reports.
 * write_schtask and delete_schtask work the same way: they collect task names (one given name, or
 * for "all_tasks" the matching files in task_dir plus the $SCHEDULER$ entry) and write one
 * SCHTASKS.exe line per task into a batch file in temp_dir. Each line sends its output to
 * shell_output_<task>.txt. They then run the batch through cmd.exe, wait for it, read and delete
 * each output file, and show the combined text in a message box. run_db_maintenance moves files
 * out of a database folder when the timestamp on their last line is older than db_maint days.
 * pdfHeadFoot and pdfTable call each other: the frame draws a header row through pdfTable, and
 * pdfTable redraws the frame whenever it starts a new page.
 */
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Diagnostics;
using PdfSharp;
using MailKit.Search;
using System.Security.Principal;

namespace NorreLin_SmartCount_PRO
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Returns true only when the combined SCHTASKS output gathered in task_resp is longer than
        /// 5 characters. Every other outcome returns false: an exception, no entries, or nearly
        /// empty output. For each entry it writes a task definition XML file and a batch line, runs
        /// the batch once, then removes the XML of each success and renames the .tsk file of each
        /// failure.
        /// </summary>
        public bool write_schtask(string task_name, bool force_uac_prompt)
        {
            bool passed       = false;
            // Collects "\r\n" plus the output text of every task whose output file exists; its
            // length decides the return value and it is shown to the user.
            string task_resp  = "";
            ArrayList task_list = new();

            try
            {
                // which task is to be added
                if (task_name != "all_tasks") // a particular one
                {
                    // A single name is taken as given and is not checked against the files in
                    // task_dir.
                    task_list.Add(task_name);
                }
                else // all of 'em
                {
                    if (Directory.Exists(task_dir))
                    {
                        // An empty task directory skips the scan, but $SCHEDULER$ is still added
                        // below.
                        if (Directory.EnumerateFileSystemEntries(task_dir).Any())
                        {
                            DirectoryInfo task_files = new(task_dir);
                            foreach (FileInfo file in task_files.GetFiles())
                            {
                                // Only files whose text contains "background_mode=0" get a Windows
                                // task entry; every file in the folder is read, whatever its
                                // extension.
                                string task_file_contents = File.ReadAllText(task_dir + "\\" + file.Name);

                                if (task_file_contents.Contains("background_mode=0"))
                                {
                                    // Drops the last four characters of the file name, so
                                    // "Scan.tsk" becomes the task name "Scan".
                                    task_list.Add(file.Name.Substring(0, file.Name.Length - 4));
                                }
                            }
                        }
                    }
                    // For "all_tasks" the scheduler entry is always added after the scan, even
                    // when task_dir is missing. If the scan throws, the catch below skips this
                    // line and only the names gathered so far remain.
                    task_list.Add("$SCHEDULER$");
                }
            }
            catch (Exception e)
            {
                // A read error is only logged; the method goes on with whatever task_list already
                // holds.
                WriteLog("error reading task config file(s) from task directory. exception: " + e.ToString(), log_file, "ERROR");
            }

            // create the temp directory for internal use 
            if (!Directory.Exists(temp_dir))
            {
                // temp_dir must exist before the batch file, the XML files and the output files
                // are written into it.
                Directory.CreateDirectory(temp_dir);
            }


            // --------  SCHTASKS.exe Command -> Exit Codes: Äquivalent Fehlercodes: https://learn.microsoft.com/de-de/windows/win32/taskschd/schtasks


            string cmd_file_path = temp_dir + "\\" + "add_tasks.bat";  


            // Keeps every name a batch line was written for, so the output files can be found
            // after the single batch run.
            ArrayList added_tasks = new();

            try
            {
                ProcessStartInfo psi = new();

                // Shell execute is needed for the "runas" verb to request elevation. Without
                // redirection of the process streams, the results come back through the per-task
                // output files instead.
                psi.UseShellExecute     = true;    
                psi.FileName            = "cmd.exe";
                psi.CreateNoWindow      = true;
                psi.WindowStyle         = ProcessWindowStyle.Hidden;
                // cmd /c removes the outer pair of quotes, so the path stays quoted and works even
                // when temp_dir contains spaces.
                psi.Arguments           = "/c \"\"" + cmd_file_path + "\"\"";

                if (File.Exists(cmd_file_path))
                {
                    // Deleting first matters because the stream below opens in Append mode;
                    // otherwise lines from an earlier run would stay in the batch.
                    File.Delete(cmd_file_path);
                }

                FileStream batch_file_stream = new(cmd_file_path, FileMode.Append);
                // The output files are later read with the same Encoding.Default that is used here
                // for the batch.
                StreamWriter BatchStreamWriter = new(batch_file_stream, System.Text.Encoding.Default);


                // code page for batch file 
                BatchStreamWriter.WriteLine("chcp 1252"); // output in ansi



                // loop all tasks to be added
                foreach (var task in task_list)
                {
                    // ArrayList holds objects, so each entry is turned back into its string name.
                    string task_string = task.ToString();

                    // For a task "Scan" this gives temp_dir\<prod_name> - Scan.xml; the scheduler
                    // entry uses temp_dir\<prod_name>.xml instead.
                    string xml_file_path = temp_dir + "\\" + prod_name + " - " + task_string + ".xml";
                    string forced_as_system = "0";

                    // The scheduler entry is the only one registered under the bare prod_name and
                    // under the SYSTEM account.
                    if (task_string == "$SCHEDULER$")
                    {
                        forced_as_system = "1";
                        xml_file_path    = temp_dir + "\\" + prod_name + ".xml";
                    }

                    // as a sure-check, we save the task_string, because we would otherwise have to check each and every of the tasks in the results-file of the executed shell for each iteration of schtasks.exe!
                    added_tasks.Add(task_string);


                    // SCHTASKS exits with 0 on success whatever the display language, so the
                    // batch then appends "ERFOLG" to the output that is checked below.
                    if (forced_as_system == "0")
                    {
                        // /f replaces an existing task of the same name, so running this again
                        // re-registers the task rather than failing. Only standard output (1>)
                        // goes to the file; text SCHTASKS writes to standard error does not reach
                        // it.
                        BatchStreamWriter.WriteLine("SCHTASKS.exe /Create /XML \"" + xml_file_path + "\" /tn \"" + prod_name + " - " + task_string + "\" /f 1> \"" + temp_dir + "\\shell_output_" + task_string + ".txt\" && echo ERFOLG>> \"" + temp_dir + "\\shell_output_" + task_string + ".txt\"");
                    }
                    else
                    {
                        // /ru "SYSTEM" with an empty /rp registers the task for the system
                        // account. The verb applies to the one cmd.exe process, so once it is set
                        // every line in the batch runs elevated.
                        BatchStreamWriter.WriteLine("SCHTASKS.exe /Create /XML \"" + xml_file_path + "\" /ru \"SYSTEM\" /rp /tn \"" + prod_name + "\" /f 1> \"" + temp_dir + "\\shell_output_" + task_string + ".txt\" && echo ERFOLG>> \"" + temp_dir + "\\shell_output_" + task_string + ".txt\"");
                        psi.Verb = "runas";
                    }




                    // creating xml content (incl. variables)

                    try
                    {
                        // if xml file exists: delete it first
                        if (File.Exists(xml_file_path))
                        {
                            // The stream below appends, so an old XML file must be removed to get
                            // a fresh definition.
                            File.Delete(xml_file_path);
                        }

                        // create new clean file
                        FileStream xml_file_stream = new(xml_file_path, FileMode.Append);
                        // Encoding.Unicode writes UTF-16 with a byte order mark, which matches the
                        // encoding='UTF-16' declaration in the first line.
                        StreamWriter XmlStreamWriter = new(xml_file_stream, System.Text.Encoding.Unicode);

                        // XML erstellen
                        XmlStreamWriter.WriteLine("<?xml version='1.0' encoding='UTF-16'?>");
                        XmlStreamWriter.WriteLine("<Task version='1.2' xmlns='http://schemas.microsoft.com/windows/2004/02/mit/task'>");
                        XmlStreamWriter.WriteLine("<RegistrationInfo>");
                        // The registration date is the local time in the form yyyy-MM-ddTHH:mm:ss
                        // with a fixed seven-digit fraction of zeros.
                        XmlStreamWriter.WriteLine("<Date>" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".0000000</Date>");
                        XmlStreamWriter.WriteLine("<Author>" + System.Environment.UserDomainName + "\\" + System.Environment.UserName + "</Author>");
                        if (task_string == "$SCHEDULER$")
                        {
                            XmlStreamWriter.WriteLine("<Description>Diese Aufgabe startet im hinterlegten Intervall die integrierte Aufgabenplanung von SmartCount PRO und darf unter keinen Umständen gelöscht werden!</Description>");
                        }
                        else
                        {
                            XmlStreamWriter.WriteLine("<Description>Diese Aufgabe wird benötigt um einen bestimmten Task im Vordergrund des angemeldeten Benutzers zu starten. Die Aufgabe besitzt in Windows keinen Zeit-Trigger, sondern wird durch die integrierte Aufgabenplanung von SmartCount PRO gestartet. Diese Aufgabe darf unter keinen Umständen gelöscht werden!</Description>");
                        }
                        XmlStreamWriter.WriteLine("<URI>\\" + prod_name + "</URI>");
                        XmlStreamWriter.WriteLine("</RegistrationInfo>");
                        // For normal tasks the Triggers element stays empty, so Windows never
                        // starts them by itself; they run only when started on demand
                        // (AllowStartOnDemand is true below).
                        XmlStreamWriter.WriteLine("<Triggers>");
                        // time trigger if schedulder task
                        if (task_string == "$SCHEDULER$")
                        {
                            XmlStreamWriter.WriteLine("<CalendarTrigger>");
                            XmlStreamWriter.WriteLine("<Repetition>");
                            // A daily calendar trigger that repeats every 10 minutes for one day
                            // (P1D) starts the scheduler every 10 minutes around the clock.
                            XmlStreamWriter.WriteLine("<Interval>PT10M</Interval>");
                            XmlStreamWriter.WriteLine("<Duration>P1D</Duration>");
                            XmlStreamWriter.WriteLine("<StopAtDurationEnd>false</StopAtDurationEnd>");
                            XmlStreamWriter.WriteLine("</Repetition>");

                            Random r = new();
                            // r.Next(0, 10) gives a minute from 0 to 9, formatted with two digits.
                            // For example, 7 yields a start boundary of today at T00:07:00, which
                            // shifts the 10-minute cycle by up to 9 minutes.
                            XmlStreamWriter.WriteLine("<StartBoundary>" + System.DateTime.Now.ToString("yyyy-MM-dd") + "T00:" + r.Next(0, 10).ToString("D2") + ":00</StartBoundary>");
                            XmlStreamWriter.WriteLine("<Enabled>true</Enabled>");
                            XmlStreamWriter.WriteLine("<ScheduleByDay>");
                            XmlStreamWriter.WriteLine("<DaysInterval>1</DaysInterval>");
                            XmlStreamWriter.WriteLine("</ScheduleByDay>");
                            XmlStreamWriter.WriteLine("</CalendarTrigger>");
                        }
                        XmlStreamWriter.WriteLine("</Triggers>");
                        XmlStreamWriter.WriteLine("<Principals>");
                        XmlStreamWriter.WriteLine("<Principal id='Author'>");
                        // if not scheduler
                        if (task_string != "$SCHEDULER$")
                        {
                            // InteractiveToken runs the task only in the session of the logged-on
                            // user, in the foreground.
                            XmlStreamWriter.WriteLine("<LogonType>InteractiveToken</LogonType>");
                        }
                        else
                        {
                            // run always, when scheduler task
                            XmlStreamWriter.WriteLine("<LogonType>Password</LogonType>");
                        }
                        // Both kinds of entry request the least-privilege run level.
                        XmlStreamWriter.WriteLine("<RunLevel>LeastPrivilege</RunLevel>");
                        XmlStreamWriter.WriteLine("</Principal>");
                        XmlStreamWriter.WriteLine("</Principals>");
                        XmlStreamWriter.WriteLine("<Settings>");
                        // IgnoreNew drops a start request while an instance of the same task is
                        // still running.
                        XmlStreamWriter.WriteLine("<MultipleInstancesPolicy>IgnoreNew</MultipleInstancesPolicy>");
                        XmlStreamWriter.WriteLine("<DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>");
                        XmlStreamWriter.WriteLine("<StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>");
                        XmlStreamWriter.WriteLine("<AllowHardTerminate>true</AllowHardTerminate>");
                        XmlStreamWriter.WriteLine("<StartWhenAvailable>true</StartWhenAvailable>");
                        XmlStreamWriter.WriteLine("<RunOnlyIfNetworkAvailable>false</RunOnlyIfNetworkAvailable>");
                        XmlStreamWriter.WriteLine("<IdleSettings>");
                        XmlStreamWriter.WriteLine("<StopOnIdleEnd>false</StopOnIdleEnd>");
                        XmlStreamWriter.WriteLine("<RestartOnIdle>false</RestartOnIdle>");
                        XmlStreamWriter.WriteLine("</IdleSettings>");
                        XmlStreamWriter.WriteLine("<AllowStartOnDemand>true</AllowStartOnDemand>");
                        XmlStreamWriter.WriteLine("<Enabled>true</Enabled>");
                        XmlStreamWriter.WriteLine("<Hidden>false</Hidden>");
                        XmlStreamWriter.WriteLine("<RunOnlyIfIdle>false</RunOnlyIfIdle>");
                        XmlStreamWriter.WriteLine("<WakeToRun>false</WakeToRun>");
                        // A run longer than four hours may be ended by Windows, since
                        // AllowHardTerminate is true.
                        XmlStreamWriter.WriteLine("<ExecutionTimeLimit>PT4H</ExecutionTimeLimit>");
                        XmlStreamWriter.WriteLine("<Priority>7</Priority>");
                        XmlStreamWriter.WriteLine("</Settings>");
                        XmlStreamWriter.WriteLine("<Actions Context='Author'>");
                        XmlStreamWriter.WriteLine("<Exec>");
                        // Replacing & with &amp; keeps paths that contain an ampersand well-formed
                        // XML; apostrophes are escaped as &apos; too. The double quotes keep a
                        // path with spaces together as one command.
                        XmlStreamWriter.WriteLine("<Command>\"" + prg_path.Replace("&", "&amp;").Replace("'", "&apos;") + "\\" + exe_file.Replace("&", "&amp;").Replace("'", "&apos;") + "\"</Command>");
                        XmlStreamWriter.WriteLine("<WorkingDirectory>" + prg_path.Replace("&", "&amp;").Replace("'", "&apos;") + "</WorkingDirectory>");
                        if (task_string != "$SCHEDULER$")
                        {
                            // The program is started with "-" plus the task name, so the task
                            // "Scan" gets the argument "-Scan".
                            XmlStreamWriter.WriteLine("<Arguments>-" + task_string.Replace("&", "&amp;").Replace("'", "&apos;") + "</Arguments>");
                        }
                        else
                        {
                            // scheduler is the only one which will - of course - not have a task-argument like the others:
                            XmlStreamWriter.WriteLine("<Arguments>-scheduler</Arguments>");
                        }
                        XmlStreamWriter.WriteLine("</Exec>");
                        XmlStreamWriter.WriteLine("</Actions>");
                        XmlStreamWriter.WriteLine("</Task>");
                        // The writer must be closed so the XML is fully written before SCHTASKS
                        // reads it when the batch runs.
                        XmlStreamWriter.Close();
                        xml_file_stream.Close();
                    }
                    catch (Exception e)
                    {
                        // A failed XML write is only logged; the batch line for this task has
                        // already been written, so SCHTASKS still runs for it.
                        WriteLog("error creating xml: " + xml_file_path + " - exception: " + e.ToString(), log_file, "ERROR");
                    }
                }

                // close batch
                BatchStreamWriter.Close();
                // The batch must be flushed and closed before cmd.exe runs it.
                batch_file_stream.Close();

                // run batch 

                if (force_uac_prompt)
                {
                    // The caller can force elevation even without the scheduler entry; otherwise
                    // the verb stays as the loop left it.
                    psi.Verb = "runas";
                }

                // The count is zero only when task_list was empty, for example when reading the
                // task directory failed before any name was added.
                if (added_tasks.Count > 0)
                {
                    WriteLog("trying to run task-add batch - check output of shell for more info:", log_file, "INFO");

                    // If the user declines the UAC prompt, Process.Start throws and the outer
                    // catch reports the failure.
                    using (Process batch_process = Process.Start(psi))
                    {
                        // This blocks the calling (UI) thread until the whole batch has finished.
                        batch_process.WaitForExit(); // startet batch und wartet, bis diese fertig ist.
                    }

                    foreach (var task in added_tasks)
                    {
                        // A task with no output file adds nothing to task_resp and is neither
                        // cleaned up nor renamed.
                        if (File.Exists(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt"))  // hat geklappt - den kompletten Inhalt als $_add_task_result zurückliefern
                        {

                            string schtask_add_result = "";
                            // The scheduler has no .tsk file, so its path is set to empty;
                            // File.Exists("") is false, so no rename is attempted for it.
                            string failed_task_file_path = task_dir + "\\" + task.ToString() + ".tsk";
                            if (task.ToString() == "$SCHEDULER$")
                            {
                                failed_task_file_path = "";
                            }

                            // open file and return its contents
                            schtask_add_result = File.ReadAllText(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt", System.Text.Encoding.Default);

                            WriteLog("output from shell execute (task add): " + schtask_add_result, log_file, "INFO");

                            // loesche shell-output immer, dann bleibt kein resultat für den fall schtasks bereits als fehlgeschlagen zaehlt
                            if (File.Exists(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt"))
                            {
                                // Removing the output keeps the next run from reading a result
                                // left over from this one.
                                File.Delete(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt");
                            }

                            // check if ERFOLG in return - if yes, delete the xml file, if not, rename the task file inside the tasks directory
                            task_resp += "\r\n" + schtask_add_result;
                            // "ERFOLG" stands in the output after every SCHTASKS run that exited
                            // with 0 (see the batch lines above), on any display language.
                            if (schtask_add_result.Contains("ERFOLG"))
                            {
                                // On success the generated XML is removed; on failure it stays in
                                // temp_dir.
                                if (task.ToString() != "$SCHEDULER$")
                                {
                                    // remove if success
                                    if (File.Exists(temp_dir + "\\" + prod_name + " - " + task.ToString() + ".xml"))
                                    {
                                        File.Delete(temp_dir + "\\" + prod_name + " - " + task.ToString() + ".xml");
                                    }
                                }
                                else
                                {
                                    // remove if success
                                    if (File.Exists(temp_dir + "\\" + prod_name + ".xml"))
                                    {
                                        File.Delete(temp_dir + "\\" + prod_name + ".xml");
                                    }

                                    // Records the activation time as dd.MM.yyyy HH:mm before
                                    // update_config is called.
                                    scheduler_activated = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                                    this.update_config();
                                }
                            }
                            else if (File.Exists(failed_task_file_path))
                            {
                                // A failed task's file is renamed, for example "Scan.tsk" to
                                // "Scan_(fehlerhaft).tsk". If a file with that name already
                                // exists, File.Move throws and the outer catch reports the
                                // failure.
                                File.Move(failed_task_file_path, task_dir + "\\" + task.ToString() + "_(fehlerhaft).tsk");
                            }
                        }
                    }

                    // Called once after all results are handled, so renamed task files show up in
                    // the list.
                    update_task_list();
                }
                else
                {
                    WriteLog("running task-add-batch not necessary, no valid entries.", log_file, "INFO");
                }



                // Each handled task adds "\r\n" (2 characters) plus its output. A single success
                // with "ERFOLG" already brings task_resp past the 5-character limit.
                if (task_resp.Length > 5)
                {
                    System.Windows.MessageBox.Show("Erstellen der Aufgaben in der Windows-Aufgabenplanung abgeschlossen. Rückmeldung:\r\n" + task_resp, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // cleanup, delete batch-file
                    if (File.Exists(cmd_file_path))
                    {
                        // The batch file is deleted only on this path; in every other case it
                        // remains in temp_dir.
                        File.Delete(cmd_file_path);
                    }

                    passed = true;
                }
                else
                {
                    System.Windows.MessageBox.Show("Konnte die Aufgaben nicht in der Windows-Aufgabenplanung erstellen.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }


                return passed;
            }

            catch (Exception e)
            {
                // Catches failures in writing the batch, in starting it (including a declined UAC
                // prompt) and in moving task files; task_resp shows what had been gathered by
                // then.
                WriteLog("error task creation - exception: " + e.ToString(), log_file, "ERROR");
                System.Windows.MessageBox.Show("Erstellen der Aufgabe nicht erfolgreich. Rückmeldung:\r\n" + task_resp, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the combined SCHTASKS delete output is longer than 5 characters.
        /// When no entries are found it takes the other branch and returns false, even after
        /// running the cleanup of old-version tasks. Unlike creation, delete lines write no success
        /// marker, so individual results are not checked.
        /// </summary>
        public bool delete_schtask(string task_name, bool force_delete)
        {
            bool passed = false;
            string task_resp = "";
            ArrayList task_list = new();

            try
            {
                // which task is to be deleted
                if (task_name != "all_tasks") // a particular task 
                {
                    task_list.Add(task_name);
                }
                else // all of 'em
                {
                    if (Directory.Exists(task_dir))
                    {
                        if (Directory.EnumerateFileSystemEntries(task_dir).Any())
                        {
                            DirectoryInfo task_files = new(task_dir);
                            foreach (FileInfo file in task_files.GetFiles())
                            {
                                string task_file_contents = File.ReadAllText(task_dir + "\\" + file.Name);

                                // A config_version without a dot, or exactly "2.0.0", selects the
                                // old file format, which is recognised by its cycle flags; any
                                // other version uses background_mode.
                                if (!config_version.Contains('.') || config_version == "2.0.0")
                                {
                                    // old task mode  
                                    if (  task_file_contents.Contains("task_cycle_month=1") 
                                        || task_file_contents.Contains("task_cycle_week=1") 
                                        || task_file_contents.Contains("task_cycle_once=1"))
                                    {
                                        task_list.Add(file.Name.Substring(0, file.Name.Length - 4));
                                        // Every old-format task forces elevation, overriding the
                                        // caller's force_delete.
                                        force_delete = true;
                                    }
                                }
                                else
                                {
                                    // new task mode  
                                    if (task_file_contents.Contains("background_mode=0"))
                                    {
                                        task_list.Add(file.Name.Substring(0, file.Name.Length - 4));

                                        // In the new format, a task whose file contains
                                        // "task_locked=1" forces the batch to run elevated.
                                        if (File.ReadAllText(task_dir + "\\" + file.Name).Contains("task_locked=1"))
                                        {
                                            force_delete = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // should scheduler task be deleted as well?
                    if (scheduler_active == "1")
                    {
                        // The scheduler entry is deleted only when scheduler_active is "1".
                        task_list.Add("$SCHEDULER$");
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog("error reading tasks from task directory. exception: " + e.ToString(), log_file, "ERROR");
            }

            // create the temp directory for internal use 
            if (!Directory.Exists(temp_dir))
            {
                Directory.CreateDirectory(temp_dir);
            }

            // --------  SCHTASKS.exe Command -> Exit Codes: Äquivalent Fehlercodes: https://learn.microsoft.com/de-de/windows/win32/taskschd/schtasks

            string cmd_file_path = temp_dir + "\\" + "delete_tasks.bat";

            // With no entries the method skips the batch and goes to the old-version cleanup in
            // the else branch.
            if (task_list.Count > 0)
            {

                ArrayList actual_deleted_tasks = new();

                try
                {
                    ProcessStartInfo psi = new();

                    psi.UseShellExecute = true;
                    psi.FileName = "cmd.exe";
                    psi.CreateNoWindow = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.Arguments = "/c \"\"" + cmd_file_path + "\"\"";

                    if (force_delete)
                    {
                        // force run as admin - only required if no lock and task is listed under tree - such tasks have different folder owner - means systemavailable will not be able to delete it if it is deployedas this user (due to its priviligies)
                        psi.Verb = "runas";

                    }

                    if (File.Exists(cmd_file_path))
                    {
                        File.Delete(cmd_file_path);
                    }

                    FileStream batch_file_stream = new(cmd_file_path, FileMode.Append);
                    StreamWriter BatchStreamWriter = new(batch_file_stream, System.Text.Encoding.Default);


                    // batch-header for code page
                    BatchStreamWriter.WriteLine("chcp 1252"); // output in ansi

                    // loop all tasks to be deleted
                    foreach (var task in task_list)
                    {
                        string task_string = task.ToString();

                        actual_deleted_tasks.Add(task_string);

                        if (task_string == "$SCHEDULER$")
                        {
                            // scheduler tasks are ALWAYS listes under root of task library - thats why run as admin - treat it as a deployed task
                            psi.Verb = "runas";
                            // The scheduler entry lives under the bare prod_name, the same name
                            // write_schtask registered it with.
                            BatchStreamWriter.WriteLine("SCHTASKS.exe /Delete /tn \"" + prod_name + "\" /f 1> \"" + temp_dir + "\\shell_output_" + task_string + ".txt\"");
                        }
                        else
                        {
                            // Normal entries are deleted by their name "<prod_name> - <task>".
                            BatchStreamWriter.WriteLine("SCHTASKS.exe /Delete /tn \"" + prod_name + " - " + task_string + "\" /f 1> \"" + temp_dir + "\\shell_output_" + task_string + ".txt\"");
                        }


                        // vorher alte resultate löschen, falls vorhanden
                        if (File.Exists(temp_dir + "\\" + "shell_output_" + task_string + ".txt"))
                        {
                            // Removing a leftover output file means the text read after the run
                            // comes only from this run.
                            File.Delete(temp_dir + "\\" + "shell_output_" + task_string + ".txt");
                        }

                    }

                    // close batch
                    BatchStreamWriter.Close();
                    batch_file_stream.Close();


                    // run batch

                    if (actual_deleted_tasks.Count > 0)
                    {
                        WriteLog("trying to run delete batch - check output of shell for more info:", log_file, "INFO");

                        // A declined UAC prompt makes Process.Start throw, which lands in the
                        // catch below.
                        using (Process batch_process = Process.Start(psi)) // even captured in its own process
                        {
                            batch_process.WaitForExit(); // startet batch und wartet, bis diese fertig ist.
                        }

                        foreach (var task in actual_deleted_tasks)
                        {

                            // A task whose output file is missing contributes nothing to
                            // task_resp.
                            if (File.Exists(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt"))  // hat geklappt - den kompletten Inhalt als $deletion_result zurückliefern
                            {

                                string schtask_delete_result = "";

                              
                                // open file and return its contents
                                schtask_delete_result = File.ReadAllText(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt", System.Text.Encoding.Default);

                                WriteLog("output from shell execute (task delete): " + schtask_delete_result, log_file, "INFO");

                                // delete shell-output (resulting textfiles) every time 
                                if (File.Exists(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt"))
                                {
                                    File.Delete(temp_dir + "\\" + "shell_output_" + task.ToString() + ".txt");
                                }


                                // get overall result-message for user
                                task_resp += "\r\n" + schtask_delete_result;

                            }

                        }


                        // Same threshold as in write_schtask: at least one result must bring more
                        // than "\r\n" worth of text.
                        if (task_resp.Length > 5)
                        {
                            passed = true;
                            System.Windows.MessageBox.Show("Löschen der Aufgaben in der Windows-Aufgabenplanung abgeschlossen. Rückmeldung:\r\n" + task_resp, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            // cleanup, delete batch-file
                            if (File.Exists(cmd_file_path))
                            {
                                // The batch file is deleted only when the deletion counts as
                                // passed.
                                File.Delete(cmd_file_path);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Konnte die Aufgaben nicht in der Windows-Aufgabenplanung löschen.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }

                    }


                    return passed;
                }

                catch (Exception e)
                {
                    WriteLog("error tasks - exception: " + e.ToString(), log_file, "ERROR");
                    System.Windows.MessageBox.Show("Löschen der Aufgabe nicht erfolgreich. Rückmeldung:\r\n" + task_resp, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }


            } // if (task_list.Count > 0)
            else
            {

                // This path returns passed, which is still false here.
                WriteLog("running delete-batch not necessary, no valid entries.", log_file, "INFO");

                // cleanup, delete batch-files
                if (File.Exists(cmd_file_path))
                {
                    File.Delete(cmd_file_path);
                }

                // attempt: always delete old tasks (from version v1.0.x.x always!) (no be client-version >= 2.x.x.x only as should have been deleted during its installation (uninstall-candicate!))
                if (task_name == "all_tasks" && !string.IsNullOrEmpty(cust_no))
                {

                    // Runs only for "all_tasks" with a customer number set; it removes three fixed
                    // task names left by older versions.
                    try
                    {
                        ProcessStartInfo psi = new();

                        psi.UseShellExecute = true;
                        psi.FileName = "cmd.exe";
                        psi.CreateNoWindow = true;
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.Arguments = "/c \"\"" + cmd_file_path + "\"\"";
                        // This batch always runs elevated.
                        psi.Verb = "runas";

                        // The batch file was deleted just above, so Append starts from an empty
                        // file.
                        FileStream batch_file_stream = new(cmd_file_path, FileMode.Append);
                        StreamWriter BatchStreamWriter = new(batch_file_stream, System.Text.Encoding.Default);


                        // batch-header for code page
                        BatchStreamWriter.WriteLine("chcp 1252"); // output in ansi

                        // old tasks from version previous to 1.1.x.x
                        BatchStreamWriter.WriteLine("SCHTASKS.exe /Delete /tn \"NorreLin SmartCount Pro - Scan\" /f 1>> \"" + temp_dir + "\\shell_output_old.txt\"");
                        // All three deletes append (1>>) to one shared output file, so a single
                        // read collects the standard output of each.
                        BatchStreamWriter.WriteLine("SCHTASKS.exe /Delete /tn \"NorreLin SmartCount Pro - Report\" /f 1>> \"" + temp_dir + "\\shell_output_old.txt\"");
                        BatchStreamWriter.WriteLine("SCHTASKS.exe /Delete /tn \"NorreLin SmartCount Pro - Manuell\" /f 1>> \"" + temp_dir + "\\shell_output_old.txt\"");

                        // close batch
                        BatchStreamWriter.Close();
                        batch_file_stream.Close();


                        using (Process batch_process = Process.Start(psi)) // even captured in its own process
                        {
                            batch_process.WaitForExit(); // startet batch und wartet, bis diese fertig ist.
                        }


                        // check if something went wrong, so user gets a hint - if all went well - dont tell
                        if (File.Exists(temp_dir + "\\" + "shell_output_old.txt"))
                        {
                            string old_tasks_res = "";

                            // open file and return its contents
                            old_tasks_res = File.ReadAllText(temp_dir + "\\" + "shell_output_old.txt", System.Text.Encoding.Default);

                            // reset file
                            File.Delete(temp_dir + "\\" + "shell_output_old.txt");

                            // Empty output, for example when none of the three tasks exist and
                            // nothing reached standard output, is only logged and not shown.
                            if (!string.IsNullOrEmpty(old_tasks_res))
                            {
                                // Any text is shown to the user and logged.
                                System.Windows.MessageBox.Show("Löschen von Tasks von Vorgängerversionen (v1.0.x.x) abgeschlossen. Rückmeldung:\r\n\r\n" + old_tasks_res, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                WriteLog("old-version tasks completed: " + old_tasks_res, log_file, "INFO");
                            }
                            else
                            {
                                WriteLog("old-version tasks have not been deleted. maybe there arent any.", log_file, "INFO");
                            }
                        }

                        // cleanup, delete batch-file
                        File.Delete(cmd_file_path);

                    }
                    catch (Exception e)
                    {
                        // Errors here are only logged; the method still returns false.
                        WriteLog("error deleting old-version tasks - exception: " + e.ToString(), log_file, "ERROR");
                    }

                }



                return passed;
            }
        }


        /// <summary>
        /// Moves every file in db_folder whose last line starts with a scan time older than
        /// db_maint days into db_folder\archive. With force_maint, every readable file is moved.
        /// Returns true if at least one file was moved, and false when the folder is missing or
        /// nothing was moved.
        /// </summary>
        public bool run_db_maintenance(string db_folder, bool force_maint)
        {

            //
            // DATABASE MAINTENANCE
            //
            try
            {
                bool maint_done = false;

                if (Directory.Exists(db_folder))
                {
                    DirectoryInfo db_files = new(db_folder);

                    try
                    {
                        // GetFiles() without options lists only the top level, so files already in
                        // the archive subfolder are not scanned again.
                        foreach (FileInfo file in db_files.GetFiles())
                        {
                            try
                            {
                                // db_maint is parsed again for every file. A non-numeric value throws
                                // into the catch of each file.
                                double db_file_maint = System.Convert.ToDouble(db_maint);
                                // The archive folder is a subfolder of the database folder itself.
                                string archive_dir = db_folder + "\\archive";

                                // ReadLines reads lazily; Last() below walks through the whole
                                // file to reach its final line.
                                IEnumerable<string> db_lines = File.ReadLines(db_folder + "\\" + file.Name);
                                // Last() throws on an empty file; that file is logged and skipped,
                                // and the remaining files in the folder are still maintained.
                                string db_lastline = db_lines.Last<string>();

                                // The last line is split on ';' and only its first field, the
                                // timestamp, is used.
                                string[] db_contents = db_lastline.Split(new Char[] { ';' });
                                // The first ';' field of the last line must be the scan time as
                                // update_db_file writes it; otherwise the file is logged and skipped.
                                DateTime db_log_ts = DateTime.ParseExact(db_contents[0], "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.CurrentCulture);

                                // For example, with db_maint "30" and a last scan 31.5 days ago,
                                // 31.5 > 30 and the file is archived. A timestamp in the future
                                // gives a negative value and is never archived unless forced.
                                double days_since_last_scan = (DateTime.Now - db_log_ts).TotalDays;

                                if (days_since_last_scan > db_file_maint || force_maint == true)
                                {
                                    if (!Directory.Exists(archive_dir))
                                    {
                                        Directory.CreateDirectory(archive_dir);
                                    }

                                    // If a file of that name is already archived, the new one is
                                    // stored as "(new-yyyy-MM-dd_HH-mm-ss)" followed by the
                                    // original name, so the older archive is kept.
                                    if (File.Exists(archive_dir + "\\" + file.Name))
                                    {
                                        File.Move(db_folder + "\\" + file.Name, archive_dir + "\\" + "(new-" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ")" + file.Name);
                                    }
                                    else
                                    {
                                        File.Move(db_folder + "\\" + file.Name, archive_dir + "\\" + file.Name);
                                    }

                                    // Set only after a move succeeded; a move that throws leaves
                                    // maint_done as it was.
                                    maint_done = true;
                                    WriteLog("db maintenance enabled. moved file to archive: " + file.Name, log_file, "INFO");
                                }
                            }
                            catch (Exception e)
                            {
                                // An error on one file is logged and the loop goes on with the
                                // next file.
                                WriteLog("error running db maintenance on " + file.Name + ". exception: " + e.ToString(), log_file, "ERROR");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Reached when listing the folder fails; files handled before the error
                        // stay moved.
                        WriteLog("error reading database folder (or running db maintenance). exception: " + e.ToString(), log_file, "ERROR");
                    }
                }

                // True when at least one file was moved during this call.
                return maint_done;
            }
            catch (Exception e)
            {
                // Outer errors are logged at INFO level and reported as no maintenance done.
                WriteLog("db-maintenance error. exception : " + e.ToString(), log_file, "INFO");
                return false;
            }
        }




        // -------------------------------------------------------------------------------------------------------------------------- PDF Support
        public void pdfHeadFoot(XGraphics gfx, PdfPage page, PdfDocument doc, string datetime, int pdf_pagecounter, decimal pdf_totalpages, string doc_type)
        {
            // Draws the header title, the footer (logo, program and mail details, page number), an
            // optional demo note and the bold column header row on one page. doc_type "standard"
            // means a landscape layout and "dept" a portrait one. Any exception is logged and
            // leaves the page partly drawn.
            try
            {
                //Kopfzeile
                string pdf_head = "";
                // Only "standard" and "dept" set a header title; any other doc_type draws an empty
                // header.
                if (doc_type == "standard")
                {
                    if (!string.IsNullOrEmpty(add_desc))
                    {
                        pdf_head = "MFP-Zählerstandsbericht vom " + datetime + " (Kundennummer " + cust_no + ", " + add_desc + ")";
                    }
                    else
                    {
                        pdf_head = "MFP-Zählerstandsbericht vom " + datetime + " (Kundennummer " + cust_no + ")";
                    }
                }

                if (doc_type == "dept")
                {
                    pdf_head = "Abteilungszähler-Bericht vom " + datetime + " (Kundennummer " + cust_no + ")";
                }

                XFont font_pdf_head = new XFont("Courier", 16, XFontStyleEx.Bold);
                // The title is drawn bottom-centred in a 20-point-high band starting 16 points
                // from the top.
                XRect rect_pdf_head = new XRect(10, 16, page.Width, 20);
                gfx.DrawString(pdf_head, font_pdf_head, XBrushes.OrangeRed, rect_pdf_head, XStringFormats.BottomCenter);



                // Fußzeile
                // vorher all conditions

                string create_to_mail = "";
                string create_cc_mail = "";
                string create_from = "";

                // With no recipient, both the label and to_mail are empty, so the footer shows no
                // mail part.
                if (string.IsNullOrEmpty(to_mail))
                {
                    create_to_mail = "";
                }
                else
                {
                    // pdf_foot joins the label and to_mail below; when to_mail is empty, both
                    // parts are blank.
                    create_to_mail = " | E-Mail an: ";
                }

                // The CC address is appended after " und " whenever it is set.
                if (!string.IsNullOrEmpty(cc_address))
                {
                    create_cc_mail = " und " + cc_address;
                }

                if (!string.IsNullOrEmpty(from_address))
                {
                    create_from = " | Absender: " + from_address;
                }


                // The logo is loaded again from the embedded resource on every page.
                XImage pdf_foot_logo = XImage.FromStream(NorreLin_SmartCount_PRO.Properties.Resources.NorreLin_Schriftzug_transparent);

                // The footer reads "SmartCount PRO | Programmversion v<prg_version>", then " |
                // E-Mail an: <to_mail>" and " und <cc_address>" and " | Absender: <from_address>",
                // each part only when its value is set.
                string pdf_foot = "SmartCount PRO | Programmversion v" + prg_version + create_to_mail + to_mail + create_cc_mail + create_from;
                XFont font_pdf_foot = new XFont("Courier", 7, XFontStyleEx.Regular);


                // Footer height in points: 569 near the bottom of a landscape standard page, 820
                // near the bottom of a portrait dept page. These match the orientations pdfTable
                // gives to pages it adds.
                double foot_pos_y = 569;
                if (doc_type == "dept")
                {
                    foot_pos_y = 820;
                }


                // The 77.7 × 15 logo sits 4 points above the footer text line, to its left.
                gfx.DrawImage(pdf_foot_logo, 17, foot_pos_y - 4, 77.7, 15);
                XRect rect_pdf_foot = new XRect(97, foot_pos_y, 600, 10);
                gfx.DrawString(pdf_foot, font_pdf_foot, XBrushes.Gray, rect_pdf_foot, XStringFormats.TopLeft);


                // For example, page 2 of 3 prints "Seite 2 von 3"; pdf_totalpages is printed
                // exactly as the decimal formats.
                string pdf_foot_page_count = "Seite " + pdf_pagecounter.ToString() + " von " + pdf_totalpages.ToString();


                // The page number sits near the right edge: x 783 on landscape pages, 525 on
                // portrait pages.
                double page_count_pos_x = 783;
                if (doc_type == "dept")
                {
                    page_count_pos_x = 525;
                }
                XRect rect_pdf_foot_page_count = new XRect(page_count_pos_x, foot_pos_y, 43, 10);
                gfx.DrawString(pdf_foot_page_count, font_pdf_foot, XBrushes.Gray, rect_pdf_foot_page_count, XStringFormats.TopLeft);


                // Demo-Hinweis
                if (activation_mode == "DEMO")
                {
                    // The demo note is centred across the page just below the header title.
                    string pdf_demo_note = "DEMO-Modus";
                    XFont font_pdf_demo_note = new XFont("Courier", 12, XFontStyleEx.BoldItalic);
                    XRect rect_pdf_demo_note = new XRect(0, 42, page.Width, 15);
                    gfx.DrawString(pdf_demo_note, font_pdf_demo_note, XBrushes.Red, rect_pdf_demo_note, XStringFormats.Center);
                }


                // Tabellen-Kopf (Kopfzeile)
                //================
                if (doc_type == "standard")
                {
                    // The nine captions fill exactly one standard row. The § splits the IP column
                    // into the caption and the smaller "(Gruppe)" line drawn by pdfTable.
                    string[] pdf_head_table = "Geräte-Modell;Seriennummer;Geräte-IP-Adresse§(Gruppe);DNS-Hostname;Abruf-Zeitpunkt;Gesamt-Druckzähler;SW-Druckzähler;Farb-Druckzähler;Scanzähler".Split(';');
                    // The header row has fewer entries than one page of rows, so this nested
                    // pdfTable call never adds a page and the mutual calls end here.
                    pdfTable(pdf_head_table, doc, page, gfx, 65, XFontStyleEx.Bold, datetime, pdf_totalpages, doc_type);
                }
                //
                if (doc_type == "dept")
                {
                    string[] pdf_head_table = "Abteilungscode;Gesamt-Druckzähler;SW-Druckzähler;Farb-Druckzähler;Scanzähler".Split(';');
                    // Five captions fill exactly one dept row.
                    pdfTable(pdf_head_table, doc, page, gfx, 65, XFontStyleEx.Bold, datetime, pdf_totalpages, doc_type);
                }

            }
            catch (Exception e)
            {
                WriteLog("error creating pdf page layout. exception : " + e.ToString(), log_file, "INFO");
            }
        }

        /// <summary>
        /// Lays Dataset out row by row in 90 × 25 point cells starting at StartYPos. It wraps after
        /// 9 columns (standard) or 5 (dept) and starts a new page after 18 or 28 rows. Each new
        /// page gets its frame from pdfHeadFoot. A trailing "$" draws a cell in grey, and a "§"
        /// splits a cell into a caption and a smaller second line.
        /// </summary>
        public void pdfTable(string[] Dataset, PdfDocument doc, PdfPage page, XGraphics gfx, int StartYPos, XFontStyleEx CellFont, string datetime, decimal pdf_totalpages, string doc_type)
        {
            try
            {

                // Cell width and hight
                XFont font_pdf_table = new XFont("Courier", 9, CellFont);
                // Each cell gets a black border 0.5 points wide.
                XPen cellPen = new XPen(XColors.Black, 0.5); //cell border


                //https://stackoverflow.com/questions/16318331/drawing-text-into-a-cell-in-pdfsharp-c-sharp
                XTextFormatter tf = new XTextFormatter(gfx);

                int column_counter = 0;
                int row_counter = 0;

                // define x/y start position 
                int posX = 16;
                // Standard tables span 16 + 9 × 90 = 826 points from the left; dept tables start
                // at 74 and span 5 × 90 = 450 points.
                if (doc_type == "dept")
                {
                    posX = 74;
                }

                int CellWidth = 90;
                int CellHeight = 25;

                // page counter for header/footer
                int pdf_pagecounter = 1;


                foreach (string DataItem in Dataset)
                {
                    if (doc_type == "standard")
                    {
                        // width-based override
                        if (column_counter == 9) // max. 9 columns
                        {
                            // The tenth item (column_counter 9) starts a new row at column 0.
                            column_counter = 0;
                            row_counter++;
                        }
                    }

                    if (doc_type == "dept")
                    {
                        // width-based override
                        if (column_counter == 5) // max. 5 columns
                        {
                            column_counter = 0;
                            row_counter++;
                        }
                    }

                    // calculate current posX
                    int posX_curr = (column_counter * CellWidth) + posX;


                    // fillfactor overall - current activated: 18 (an anders verwendete Schriftarten angepasst
                    int rows_per_page = 18;   
                    // For standard tables the page fills after 18 rows of 25 points; for dept
                    // tables after 28.
                    if (doc_type == "dept")
                    {
                        rows_per_page = 28;
                    }


                    // height-based override -> Add new page if required
                    if (row_counter == rows_per_page)
                    {
                        // When the row count reaches the limit, the following cells go to a new
                        // page with the matching orientation and restart at row 0, at StartYPos.
                        page = doc.AddPage();
                        if (doc_type == "standard")
                        {
                            page.Orientation = PdfSharp.PageOrientation.Landscape;
                        }
                        if (doc_type == "dept")
                        {
                            page.Orientation = PdfSharp.PageOrientation.Portrait;
                        }

                        // Drawing continues on the new page through a fresh graphics object and
                        // text formatter.
                        gfx = XGraphics.FromPdfPage(page);
                        tf = new XTextFormatter(gfx);
                        row_counter = 0;

                        // The page counter starts at 1 on every call, so the first page this call
                        // adds is labelled 2.
                        pdf_pagecounter++;

                        // draw head + footer
                        this.pdfHeadFoot(gfx, page, doc, datetime, pdf_pagecounter, pdf_totalpages, doc_type);

                    }

                    // calculate current posY
                    int posY_curr = (row_counter * CellHeight) + StartYPos;

                    // padding values
                    int padX = posX_curr + 2;
                    // Text is inset 2 points from the cell corner. For example, standard column 3,
                    // row 2: posX = 16 + 3 × 90 = 286, posY = 65 + 2 × 25 = 115, text at (288,
                    // 117).
                    int padY = posY_curr + 2;

                    // next cell
                    column_counter++;


                    // Draw cell
                    gfx.DrawRectangle(cellPen, posX_curr, posY_curr, CellWidth, CellHeight);

                    // add text to cell
                    XSolidBrush cell_color = XBrushes.Black;
                    // By default the text is drawn unchanged in black.
                    string cell_text = DataItem;

                    // The empty check avoids Substring(-1) on an empty string.
                    if (!string.IsNullOrEmpty(DataItem))
                    {
                        // A trailing "$" marks a greyed cell; "1234$" is drawn as "1234" in dark
                        // grey.
                        if (DataItem.Substring(DataItem.Length - 1) == "$")
                        {
                            cell_color = XBrushes.DarkGray;
                            cell_text = DataItem.Substring(0, DataItem.Length - 1);
                        }
                    }

                    // render without small line under cell-caption?
                    if (!DataItem.Contains('§'))
                    {
                        // XTextFormatter wraps the text inside the cell rectangle.
                        XRect cell_rect = new XRect(padX, padY, CellWidth, CellHeight);
                        tf.DrawString(cell_text, font_pdf_table, cell_color, cell_rect, XStringFormats.TopLeft);
                    }
                    else
                    {
                        // split both contents into two arrays
                        string[] cell_text_parts = cell_text.Split('§');

                        // insert main description 
                        XRect cell_rect_cap = new XRect(padX, padY, CellWidth, (CellHeight / 2));
                        // CellHeight / 2 is integer division, 25 / 2 = 12, so the caption gets the
                        // top 12 points and the second part starts 12 points lower in a 7-point
                        // font. Only the first two parts of the split are drawn.
                        tf.DrawString(cell_text_parts[0], font_pdf_table, cell_color, cell_rect_cap, XStringFormats.TopLeft);

                        // insert small subscription
                        XRect cell_rect_sub = new XRect(padX, padY + (CellHeight / 2), CellWidth, (CellHeight / 2));
                        tf.DrawString(cell_text_parts[1], new XFont("Courier", 7, CellFont), cell_color, cell_rect_sub, XStringFormats.TopLeft);
                    }
                }
            }
            catch (Exception e)
            {
                // Table errors are logged at INFO level, and cells drawn before the error stay on
                // the page.
                WriteLog("error creating pdf table content. exception : " + e.ToString(), log_file, "INFO");
            }
        }






    }
}
