/*
 * Keeps the application's settings, log files, outgoing mail and per-device data files on disk,
 * and rebuilds the task lists shown in the window. Settings are public string fields: read_config
 * fills them from a key=value file, and update_config writes all of them back, so they must be
 * loaded (by read_config, or by create_demo_key on a first start) before any save. WriteLog is the
 * shared error sink, and most methods catch their own exceptions, log them and return a marker
 * string or nothing instead of throwing. send_mail builds a MIME message and either writes it as
 * an .eml file or passes it to smtp_connect, which decrypts the stored password and reports
 * failure as a message string. Encrypt and Decrypt use machine-scoped Windows data protection, and
 * their dash-separated hex output is the form stored for smtp_pwd and app_key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Xsl;
using MimeKit;
using MimeKit.Text;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Win32;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;

namespace NorreLin_SmartCount_PRO
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Used as the sender's display name on every mail built by send_mail.
        /// </summary>
        public string prod_name = "NorreLin SmartCount PRO";
        public string config_file;
        public string log_file;
        public string db_dir;
        public string eml_dir;
        public string log_dir;
        public string task_dir;
        public string smtp_retry_dir;
        /// <summary>
        /// Compared with "LICENSED" in update_task_list; create_demo_key sets it to "DEMO".
        /// </summary>
        public string activation_mode;
        /// <summary>
        /// When true, update_config also rewrites the order-supply field in every device's .rdb
        /// file.
        /// </summary>
        private bool flag_update_db_files = false;
        /// <summary>
        /// Set by update_task_list whenever any task file has a month, week or once cycle switched
        /// on.
        /// </summary>
        private bool flag_active_schedule_tasks = false;

        /// <summary>
        /// update_config always stamps this into config_version, whatever version was read.
        /// </summary>
        public string generate_config_ver = "2";
        public string config_version;
        public string lock_settings;
        public string scheduler_active;
        public string scheduler_activated;
        /// <summary>
        /// Maximum log age in days, as text; "0" turns log maintenance off. Must parse as a number,
        /// or LogMaintenance logs an error.
        /// </summary>
        public string limit_logfiles;
        /// <summary>
        /// Size limit for each .rdb file in kilobytes, as text; "0" turns the limit off.
        /// </summary>
        public string limit_db_filesize;
        public string cust_no;
        public string ks_target;
        public string add_desc;
        public string dept_mode;
        public string highlight_old_mfps;
        public string db_maint;
        public string scan_mode;
        /// <summary>
        /// Stored in the config file under the key custom_ip_list, not under its own field name.
        /// </summary>
        public string custom_scan_list;
        public string override_dnsname;
        public string sort_report;
        public string sort_report_dir;
        public string community;
        public string retry;
        public string timeout;
        public string notifications;
        public string notify_address;
        public string notify_cc;
        public string notify_level_k;
        public string notify_level_cmy;
        public string notify_level_other;
        public string notify_tolerance_k_tb;
        public string notify_tolerance_cmy_drum;
        public string order_tb_at_near_empty;
        public string activate_order_new_mfp;
        public string notify_remark;
        public string from_address;
        public string smtp_server;
        public string smtp_port;
        /// <summary>
        /// Read as 0 to 3 and mapped to a MailKit socket option in smtp_connect.
        /// </summary>
        public string smtp_ssltls;
        public string smtp_user;
        /// <summary>
        /// Holds Encrypt output in BitConverter.ToString form (hex pairs joined by dashes), not the
        /// clear password.
        /// </summary>
        public string smtp_pwd;
        /// <summary>
        /// Same dash-separated hex form as smtp_pwd; create_demo_key writes a new one.
        /// </summary>
        public string app_key;

        //log methods and encryption methods
        public void WriteLog(string str_log, string log_file, string log_level)
        {
            // One retry only: if the second write also throws, the exception reaches the caller.
            try
            {
                WriteDataToLog(str_log, log_file, log_level);
            }
            catch
            {
                // Blocks the calling thread for five seconds before the single retry, so a slow
                // log write also stalls any UI code that called it.
                Thread.Sleep(5000);
                WriteDataToLog(str_log, log_file, log_level);
            }
        }

        public void WriteDataToLog(string str_log, string log_file, string log_level)
        {
            // The folder is created first, so a log path in a folder that does not exist yet still
            // works.
            FileInfo logFileInfo = new FileInfo(log_file);
            DirectoryInfo logDirInfo = new DirectoryInfo(logFileInfo.DirectoryName);
            if (!logDirInfo.Exists) logDirInfo.Create();
            // Append mode creates the file if needed, and FileShare.ReadWrite lets other open
            // handles keep reading or writing the log at the same time.
            using (var fileStream = new FileStream(log_file, System.IO.FileMode.Append, System.IO.FileAccess.Write, FileShare.ReadWrite))
            using (var log = new StreamWriter(fileStream))
            {
                // Each entry is one line, "yyyy-MM-dd HH.mm.ss: LEVEL - message", with dots
                // instead of colons in the time.
                log.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ": " + log_level + " - " + str_log);
            }
        }

        public void LogMaintenance()
        {
            try
            {
                // Skipped when the folder is missing or the limit is "0".
                if (Directory.Exists(log_dir) && limit_logfiles != "0")
                {
                    // OrderByDescending followed by Last picks the file with the oldest
                    // LastWriteTime across all subfolders. Age is measured from today's midnight,
                    // so with a limit of "30" the loop goes on while the oldest file is more than
                    // 30 days old, deleting one file per pass.
                    while ((System.DateTime.Today - new DirectoryInfo(log_dir).GetFiles("*.log", System.IO.SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime).Last().LastWriteTime).TotalDays > Convert.ToDouble(limit_logfiles))
                    {
                        // The folder is listed again on each pass, so every pass sees the state
                        // left by the previous delete.
                        string fileToDelete = new DirectoryInfo(log_dir).GetFiles("*.log", System.IO.SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime).Last().FullName;
                        System.IO.File.Delete(fileToDelete);
                        WriteLog("log maintenance applied. oldest file(" + limit_logfiles + " days or older) deleted: " + fileToDelete, log_file, "INFO");
                    }
                }
            }
            catch (Exception e)
            {
                // Also reached when no .log file is left (Last throws on an empty sequence) or
                // when the limit is not numeric.
                WriteLog("log maintenance error. exception: " + e.ToString(), log_file, "ERROR");
            }
        }

        /// <summary>
        /// Turns a string into bytes that only this machine can turn back; the result is stored as
        /// hex text by the callers.
        /// </summary>
        public static byte[] Encrypt(string input)
        {
            // The entropy bytes must be the same in Decrypt, or Unprotect fails.
            var entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");
            // The clear text is taken as UTF-16, so Decrypt must decode with Encoding.Unicode too.
            var clearBytes = Encoding.Unicode.GetBytes(input);
            // LocalMachine scope lets any account on this machine unprotect the data, but not
            // another machine, so a config file copied elsewhere cannot be decrypted there.
            var encrypted = System.Security.Cryptography.ProtectedData.Protect(clearBytes, entropy, DataProtectionScope.LocalMachine);
            return encrypted;
        }

        public static string Decrypt(byte[] input)
        {
            var entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");
            // Throws a CryptographicException if the bytes were altered or were protected on
            // another machine; smtp_connect catches this in its outer handler.
            var clearBytes = System.Security.Cryptography.ProtectedData.Unprotect(input, entropy, DataProtectionScope.LocalMachine);
            return Encoding.Unicode.GetString(clearBytes);
        }

        /// <summary>
        /// Returns "" once SMTP sending succeeds, the SMTP error text on failure, the .eml path
        /// when eml_only is set, or "internal mime error" if the message cannot be built. The
        /// address and attachment arguments may hold several entries separated by ';'.
        /// </summary>
        public string send_mail(string smtp_to, string smtp_cc, string smtp_subject, string smtp_body, string smtp_attachments, bool eml_only)
        {
            try
            {
                MimeMessage mail = new MimeMessage();

                // Set envelope-from (if left empty uses the customer number as default.)
                if (string.IsNullOrEmpty(from_address))
                {
                    mail.From.Add(new MailboxAddress(prod_name, "kundennummer_" + cust_no + "@counter.example"));
                }
                else
                {
                    mail.From.Add(new MailboxAddress(prod_name, from_address));
                }

                // Set envelope-to
                if (smtp_to.Contains(';'))
                {
                    // Each ';'-separated part becomes its own recipient, taken as is without
                    // trimming.
                    foreach (var mt_smtp_to in smtp_to.Split(';'))
                    {
                        mail.To.Add(new MailboxAddress(string.Empty, mt_smtp_to));
                    }
                }
                else
                {
                    // A lone address without ';' is added directly.
                    mail.To.Add(new MailboxAddress(string.Empty, smtp_to));
                }

                //Set envelope-cc
                if (!string.IsNullOrEmpty(smtp_cc))
                {
                    if (smtp_cc.Contains(';'))
                    {
                        foreach (var mt_smtp_cc in smtp_cc.Split(';'))
                        {
                            mail.Cc.Add(new MailboxAddress(string.Empty, mt_smtp_cc));
                        }
                    }
                    else
                    {
                        mail.Cc.Add(new MailboxAddress(string.Empty, smtp_cc));
                    }
                }

                // Set subject
                mail.Subject = smtp_subject;

                // Set mail-body
                var builder = new BodyBuilder();
                // The body is always sent as HTML, so callers pass HTML markup, not plain text.
                builder.HtmlBody = smtp_body;

                // Set mail-attachments
                if (!string.IsNullOrEmpty(smtp_attachments))
                {
                    if (smtp_attachments.Contains(';'))
                    {
                        foreach (var mt_smtp_attachments in smtp_attachments.Split(';'))
                        {
                            // Each part is a file path; BodyBuilder reads the file here, so a
                            // missing file throws and the method returns "internal mime error".
                            builder.Attachments.Add(mt_smtp_attachments);
                        }

                    }
                    else
                    {
                        builder.Attachments.Add(smtp_attachments);
                    }
                }

                // Builds the final MIME tree, combining the HTML body and any attachments.
                mail.Body = builder.ToMessageBody();

                if (!eml_only)
                {
                    // An empty return from smtp_connect means the message was sent.
                    var smtp_ret = smtp_connect(mail);

                    if (!string.IsNullOrEmpty(smtp_ret))
                    {
                        if (!Directory.Exists(smtp_retry_dir))
                        {
                            Directory.CreateDirectory(smtp_retry_dir);
                        }

                        // The name carries milliseconds, so two failed sends within the same
                        // second still get separate files.
                        string smtp_retry_file = smtp_retry_dir + "\\" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".eml";
                        // The unsent message is saved whole, with recipients, body and
                        // attachments, in .eml format.
                        mail.WriteTo(smtp_retry_file);
                        WriteLog("sending mail completed without success. created error-file: " + smtp_retry_file + " (" + smtp_subject + ") - another attempt will be made at next automated application start.", this.log_file, "ERROR");
                    }

                    // The error text goes back to the caller even though the message was saved.
                    return smtp_ret;
                }
                else
                {
                    if (!Directory.Exists(eml_dir))
                    {
                        Directory.CreateDirectory(eml_dir);
                        WriteLog("eml directory created.", this.log_file, "INFO");
                    }
                    // Named after the customer number and the local time to the second, so two
                    // exports in the same second write to the same file name.
                    string eml_file = eml_dir + "\\Zählerstände_" + cust_no + "_" + System.DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ".eml";
                    mail.WriteTo(eml_file);
                    // In eml_only mode the file path is the result, not an empty string.
                    return eml_file;
                }
            }
            catch
            {
                return "internal mime error";
            }
        }

        /// <summary>
        /// Connects, optionally logs in, sends and disconnects, and returns "" on success, the
        /// exception message on a send failure, or "internal security error" when setup fails
        /// before sending.
        /// </summary>
        public string smtp_connect(MimeMessage mail)
        {
            string smtp_connect_error;

            try
            {
                // Stays empty when no password is stored, but it is only used when smtp_user is
                // set.
                string smtp_password = "";
                if (!string.IsNullOrEmpty(smtp_pwd))
                {
                    // Reverses BitConverter.ToString: "0A-FF" is split at the dashes and each pair
                    // is parsed as base 16, giving { 0x0A, 0xFF }.
                    byte[] ba_smtp_pwd = smtp_pwd.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
                    smtp_password = Decrypt(ba_smtp_pwd);
                }

                using (var smtpClient = new SmtpClient())
                {
                    // Stays Auto when smtp_ssltls is a number outside 0 to 3.
                    var options = SecureSocketOptions.Auto;

                    // A value that is not a whole number throws here and ends in the outer catch
                    // as "internal security error".
                    switch (int.Parse(smtp_ssltls))
                    {
                        case 0:
                            options = SecureSocketOptions.None;
                            break;
                        case 1:
                            options = SecureSocketOptions.Auto;
                            break;
                        case 2:
                            options = SecureSocketOptions.StartTls;
                            break;
                        case 3:
                            options = SecureSocketOptions.SslOnConnect;
                            break;
                    }

                    string smtp_err_catch = "";

                    try
                    {
                        // smtp_port must parse as an integer; a bad value throws inside this try
                        // and comes back as the exception message.
                        smtpClient.Connect(smtp_server, int.Parse(smtp_port), options);
                        // Authentication happens only when a user name is set, which lets the code
                        // use relays that need no login.
                        if (!string.IsNullOrEmpty(smtp_user))
                        {
                            smtpClient.Authenticate(smtp_user, smtp_password);
                        }
                        smtpClient.Send(mail);
                        smtpClient.Disconnect(true);
                        // Overwritten below by smtp_err_catch, which is still "" on this path, so
                        // the result is the same.
                        smtp_connect_error = "";
                    }
                    catch (Exception err)
                    {
                        // The send error is kept and logged first. Disconnect is also called after
                        // a failed connect or a dropped connection, where it can throw itself;
                        // that error must not replace the send error.
                        smtp_err_catch = err.Message;
                        WriteLog("error sending mail. exception: " + smtp_err_catch, this.log_file, "WARNING");
                        try
                        {
                            smtpClient.Disconnect(true);
                        }
                        catch
                        {
                        }
                    }

                    smtp_connect_error = smtp_err_catch;
                }
            }
            catch (Exception e)
            {
                WriteLog("security error sending mail. exception: " + e.ToString(), this.log_file, "ERROR");
                // Reached for decryption failures and unparsable smtp_ssltls values; the full
                // exception is only in the log.
                smtp_connect_error = "internal security error";
            }

            return smtp_connect_error;
        }

        /// <summary>
        /// Returns the network address of an IPv4 address for a prefix length, as dotted text, or
        /// "error".
        /// </summary>
        public string get_netaddress(IPAddress in_ip, int in_netmask)
        {
            try
            {
                // Builds the mask from the prefix length: for 24, UInt32.MaxValue >> 24 is
                // 0x000000FF and its complement is 0xFFFFFF00. Lengths of 32 or more are handled
                // separately because C# shifts a uint by the count modulo 32, so a shift by 32
                // would not shift at all.
                uint netMaskBinary = in_netmask >= 32 ? UInt32.MaxValue : ~(UInt32.MaxValue >> in_netmask);
                byte[] ip = in_ip.GetAddressBytes();
                // BitConverter gives the low byte first on little-endian hardware, so reversing
                // puts the mask in network order: 0xFFFFFF00 becomes FF FF FF 00.
                byte[] netMask = BitConverter.GetBytes(netMaskBinary).Reverse().ToArray();
                byte[] broadcast = new byte[ip.Length];
                byte[] network = new byte[ip.Length];
                // The mask has four bytes, so only a 4-byte address gets through; a 16-byte IPv6
                // address indexes past the mask, throws, and leads to "error".
                for (int i = 0; i < ip.Length; i++)
                {
                    network[i] = (byte)(ip[i] & (netMask[i]));
                    broadcast[i] = (byte)(ip[i] | ~(netMask[i]));
                }
                return new IPAddress(network).ToString();
            }
            catch (Exception e)
            {
                WriteLog("error calculating net address. exception: " + e.ToString(), this.log_file, "ERROR");
                return "error";
            }
        }

        //config methods
        public void create_demo_key()
        {
            // Creates a demo licence key, switches the window to demo mode and saves the config.
            // Any failure in here closes the application with exit code 99.
            try
            {
                // The expiry is set 31 days ahead, and only its date in dd-MM-yyyy form is stored
                // in the key.
                DateTime expiration_date = System.DateTime.Now.AddDays(31);
                string exp_date_string = expiration_date.ToString("dd-MM-yyyy");
                // The key has three '#'-separated parts: the mode, the expiry date and a fixed
                // token.
                string key_string = "DEMO" + "#" + exp_date_string + "#" + "DEMO_TOKEN_PLACEHOLDER";
                byte[] key_string_encrypted = Encrypt(key_string);
                // Stored as dash-separated hex so it fits on one line of the config file.
                app_key = BitConverter.ToString(key_string_encrypted);

                lb_lic_status.Text = "Demo-Modus (Verbleibende Tage: 30)";
                lb_demo_status.Content = "Demo-Modus";
                combo_main_tasklist.ToolTip = "Die Standard-Zählerstandserfassung in der Demo-Version durchsucht das Netzwerk, erstellt anschließend einen Bericht als PDF Datei und öffnet diese im Anschluss. Der Bericht wird dabei nicht versendet.";

                activation_mode = "DEMO";

                // A customer number that is already set is kept; it is only filled in when empty.
                if (string.IsNullOrEmpty(cust_no))
                {
                    cust_no = "DEMO";
                }

                this.WriteLog("created new app_key. 30 days demo mode. may be the first start of the application.", log_file, "WARNING");

                // Writes every field to disk. update_config handles its own write errors, so these
                // are logged there and do not reach the exit handler below.
                update_config();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Konnte Konfigurationsdatei nicht erstellen. Die Anwendung wird beendet.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                this.WriteLog("error writing config file. exiting application. exception: " + e.ToString(), log_file, "ERROR");
                System.Environment.Exit(99);
            }
        }

        public void read_config()
        {
            try
            {
                int i = 0;
                // A missing or unreadable file is logged by the catch, and every field keeps its
                // previous value.
                using (var fileStream = new FileStream(config_file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
                {
                    while (!streamReader.EndOfStream)
                    {
                        i = i + 1;
                        string s_temp = streamReader.ReadLine();

                        // Keys are found with Contains anywhere in the line, and only the text
                        // between the first and second '=' is kept, so a value holding '=' is cut
                        // short at that sign. If a key appears on several lines, the last one
                        // wins.
                        if (s_temp.Contains("config_version="))
                        {
                            config_version = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("lock_settings="))
                        {
                            lock_settings = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("scheduler_active="))
                        {
                            scheduler_active = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("scheduler_activated="))
                        {
                            scheduler_activated = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("limit_logfiles="))
                        {
                            limit_logfiles = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("limit_db_filesize="))
                        {
                            limit_db_filesize = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("cust_no="))
                        {
                            cust_no = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("ks_target="))
                        {
                            ks_target = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("add_desc="))
                        {
                            add_desc = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("dept_mode="))
                        {
                            dept_mode = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("highlight_old_mfps="))
                        {
                            highlight_old_mfps = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("db_maint="))
                        {
                            db_maint = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("scan_mode="))
                        {
                            scan_mode = s_temp.Split('=')[1];
                        }
                        // The file key is custom_ip_list, but the value goes to custom_scan_list;
                        // update_config writes it under the same file key.
                        if (s_temp.Contains("custom_ip_list="))
                        {
                            custom_scan_list = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("sort_report="))
                        {
                            sort_report = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("sort_report_dir="))
                        {
                            sort_report_dir = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("override_dnsname="))
                        {
                            override_dnsname = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("community="))
                        {
                            community = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("retry="))
                        {
                            retry = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("timeout="))
                        {
                            timeout = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notifications="))
                        {
                            notifications = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_address="))
                        {
                            notify_address = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_cc="))
                        {
                            notify_cc = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_level_k="))
                        {
                            notify_level_k = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_level_cmy="))
                        {
                            notify_level_cmy = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_level_other="))
                        {
                            notify_level_other = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_tolerance_k_tb="))
                        {
                            notify_tolerance_k_tb = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_tolerance_cmy_drum="))
                        {
                            notify_tolerance_cmy_drum = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("order_tb_at_near_empty="))
                        {
                            order_tb_at_near_empty = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("activate_order_new_mfp="))
                        {
                            activate_order_new_mfp = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("notify_remark="))
                        {
                            notify_remark = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("from_address="))
                        {
                            from_address = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("smtp_server="))
                        {
                            smtp_server = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("smtp_port="))
                        {
                            smtp_port = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("smtp_ssltls="))
                        {
                            smtp_ssltls = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("smtp_user="))
                        {
                            smtp_user = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("smtp_pwd="))
                        {
                            // Kept in encrypted hex form; it is only decrypted at send time in
                            // smtp_connect.
                            smtp_pwd = s_temp.Split('=')[1];
                        }
                        if (s_temp.Contains("app_key="))
                        {
                            app_key = s_temp.Split('=')[1];
                        }
                    }
                    streamReader.Close();
                }
            }
            catch (Exception e)
            {
                WriteLog("error reading config file. exception: " + e.ToString(), log_file, "ERROR");
            }
        }

        public void update_config()
        {
            try
            {
                // The whole file is rewritten from the fields, so every setting must be loaded
                // before this is called, or it is saved empty. The version is always stamped to
                // generate_config_ver. The file is overwritten in place: users may change
                // config.ini but may not create files in the program folder.
                config_version = generate_config_ver;

                File.WriteAllText(config_file,
                "[telretia_counter_config]\r\n" +
                "config_version=" + config_version + "\r\n" +
                "lock_settings=" + lock_settings + "\r\n" +
                "scheduler_active=" + scheduler_active + "\r\n" +
                "scheduler_activated=" + scheduler_activated + "\r\n" +
                "limit_logfiles=" + limit_logfiles + "\r\n" +
                "limit_db_filesize=" + limit_db_filesize + "\r\n" +
                "cust_no=" + cust_no + "\r\n" +
                "ks_target=" + ks_target + "\r\n" +
                "add_desc=" + add_desc + "\r\n" +
                "dept_mode=" + dept_mode + "\r\n" +
                "highlight_old_mfps=" + highlight_old_mfps + "\r\n" +
                "db_maint=" + db_maint + "\r\n" +
                "scan_mode=" + scan_mode + "\r\n" +
                "custom_ip_list=" + custom_scan_list + "\r\n" +
                "sort_report=" + sort_report + "\r\n" +
                "sort_report_dir=" + sort_report_dir + "\r\n" +
                "override_dnsname=" + override_dnsname + "\r\n" +
                "community=" + community + "\r\n" +
                "retry=" + retry + "\r\n" +
                "timeout=" + timeout + "\r\n" +
                "notifications=" + notifications + "\r\n" +
                "notify_address=" + notify_address + "\r\n" +
                "notify_cc=" + notify_cc + "\r\n" +
                "notify_level_k=" + notify_level_k + "\r\n" +
                "notify_level_cmy=" + notify_level_cmy + "\r\n" +
                "notify_level_other=" + notify_level_other + "\r\n" +
                "notify_tolerance_k_tb=" + notify_tolerance_k_tb + "\r\n" +
                "notify_tolerance_cmy_drum=" + notify_tolerance_cmy_drum + "\r\n" +
                "order_tb_at_near_empty=" + order_tb_at_near_empty + "\r\n" +
                "activate_order_new_mfp=" + activate_order_new_mfp + "\r\n" +
                "notify_remark=" + notify_remark + "\r\n" +
                "from_address=" + from_address + "\r\n" +
                "smtp_server=" + smtp_server + "\r\n" +
                "smtp_port=" + smtp_port + "\r\n" +
                "smtp_ssltls=" + smtp_ssltls + "\r\n" +
                "smtp_user=" + smtp_user + "\r\n" +
                "smtp_pwd=" + smtp_pwd + "\r\n" +
                "app_key=" + app_key);

                WriteLog("updated config file.", this.log_file, "INFO");
            }
            catch (Exception e)
            {
                WriteLog("error updating configuration file. exception: " + e.ToString(), this.log_file, "ERROR");
            }

            //update important fields in all db files.
            if (flag_update_db_files)
            {
                // Runs even if the config write above failed; the first error stops the loop, so
                // devices after it keep their old values.
                try
                {
                    foreach (devicelist_item item in lv_devicelist.Items)
                    {
                        // Each device has its own file in db_dir, named after its serial number.
                        var db_file = db_dir + "\\" + item.col_serial + ".rdb";
                        var lines_db_file = File.ReadAllLines(db_file);
                        // The third line of the file holds the device's settings, separated by
                        // ';'; field 8 is the order-supply state.
                        var lines_db_file_3 = lines_db_file[2].Split(';');

                        //order_supply_enabled
                        if (item.col_order_supply_enabled == false)
                        {
                            // -1 means ordering is not available for the device, 0 means it is
                            // available but off, and 1 means it is on.
                            lines_db_file_3[8] = "-1";
                        }
                        else
                        {
                            if (item.col_order_supply_checked == false)
                            {
                                lines_db_file_3[8] = "0";
                            }
                            else
                            {
                                lines_db_file_3[8] = "1";
                            }
                        }

                        lines_db_file[2] = string.Join(";", lines_db_file_3);

                        // Rewrites the whole file with only the third line changed.
                        File.WriteAllLines(db_file, lines_db_file);
                    }
                }
                catch (Exception e)
                {
                    WriteLog("error updating database files. exception: " + e.ToString(), this.log_file, "ERROR");
                }
            }
        }

        /// <summary>
        /// Stamps the current time into a task file's last_run line and saves the file. The
        /// caller's array is changed in place.
        /// </summary>
        public void update_task_file_run(string task_file, string[] task_file_lines)
        {
            try
            {
                // A null array or an empty path leaves the file untouched without an error.
                if (task_file_lines != null && !string.IsNullOrEmpty(task_file))
                {
                    string task_file_merged = String.Join("\r\n", task_file_lines);

                    // Checked on the joined text first, so one test decides between replacing the
                    // lines and appending new ones.
                    if (task_file_merged.Contains("last_run="))
                    {
                        for (var i = 0; i < task_file_lines.Length; i++)
                        {
                            if (task_file_lines[i].Contains("last_run="))
                            {
                                // Every line containing last_run= is replaced, in dd.MM.yyyy HH:mm
                                // form.
                                task_file_lines[i] = "last_run=" + System.DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                            }
                        }
                    }
                    else
                    {
                        // Appends to the last element with an embedded CRLF; WriteAllLines then
                        // writes it out as separate lines. An empty array throws here and is
                        // logged.
                        task_file_lines[(task_file_lines.Length - 1)] = task_file_lines[(task_file_lines.Length - 1)] + "\r\n" +
                        "last_run=" + System.DateTime.Now.ToString("dd.MM.yyyy HH:mm");

                        if (!task_file_merged.Contains("task_created="))
                        {
                            // Added only for files that have neither last_run nor task_created,
                            // and set to today at 00:00.
                            task_file_lines[(task_file_lines.Length - 1)] = task_file_lines[(task_file_lines.Length - 1)] + "\r\n" +
                            "task_created=" + System.DateTime.Now.ToString("dd.MM.yyyy") + " 00:00";
                        }
                    }

                    File.WriteAllLines(task_file, task_file_lines);
                }
            }
            catch (Exception e)
            {
                WriteLog("error updating task file: " + task_file + " exception: " + e.ToString(), this.log_file, "ERROR");
            }
        }

        /// <summary>
        /// Returns "new" when the file was created, "update" when it already existed, or "error".
        /// An empty header or new line skips that part of an update.
        /// </summary>
        public string write_db_file(string db_file, string db_header, string db_newline)
        {
            string db_var;

            try
            {
                if (File.Exists(db_file))
                {
                    db_var = "update";

                    //update header info of current db file, only if db_header is not empty
                    if (!string.IsNullOrEmpty(db_header))
                    {
                        // The header is split on Environment.NewLine and matched to the file line
                        // by line, so it needs at least three lines, and at least six when the
                        // file is marked converted.
                        string[] db_fileupdate_content = File.ReadAllLines(db_file);
                        string[] db_header_split = db_header.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                        // The third line (device settings) is always replaced from the new header.
                        db_fileupdate_content[2] = db_header_split[2];
                        if (db_fileupdate_content[0].Contains("[converted]"))
                        {
                            db_fileupdate_content[0] = db_header_split[0];
                            db_fileupdate_content[1] = db_header_split[1];
                            db_fileupdate_content[5] = db_header_split[5];
                        }
                        File.WriteAllLines(db_file, db_fileupdate_content);
                    }

                    //add new meterreading, only if db_newline is not empty
                    try
                    {
                        // Entries are added one per line after the header.
                        if (!string.IsNullOrEmpty(db_newline))
                        {
                            using (StreamWriter writer = System.IO.File.AppendText(db_file))
                            {
                                writer.WriteLine(db_newline);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // When the file cannot be appended to, it is moved to an archive folder
                        // and a fresh file is started with the header and the new entry, so the
                        // new reading is kept.
                        WriteLog("error appending new line to db file. try to move old db file to archive and create new one. exception: " + e.ToString(), this.log_file, "ERROR");

                        try
                        {
                            string db_file_name = Path.GetFileNameWithoutExtension(db_file);
                            string db_file_dir = Path.GetDirectoryName(db_file);
                            if (!Directory.Exists(db_file_dir + "\\archive"))
                            {
                                Directory.CreateDirectory(db_file_dir + "\\archive");
                            }

                            // The archived name is "(file_access_error_yyyy-MM-dd_HH-mm-ss)"
                            // followed by the original name, so repeated failures in different
                            // seconds do not collide.
                            File.Move(db_file, db_file_dir + "\\archive\\" + "(file_access_error_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ")" + db_file_name + ".rdb");

                            using (StreamWriter writer = System.IO.File.AppendText(db_file))
                            {
                                writer.WriteLine(db_header);
                                writer.WriteLine(db_newline);
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLog("error moving old db file and creating new one. exception: " + ex.ToString(), this.log_file, "ERROR");
                        }
                    }

                    //limit number of database entries
                    if (limit_db_filesize != "0")
                    {
                        try
                        {
                            // The limit is in kilobytes: "512" gives 524288 bytes. A non-numeric
                            // value throws and is logged.
                            int max_db_size_byte = int.Parse(limit_db_filesize) * 1024;
                            FileInfo info = new FileInfo(db_file);

                            // Checked once per call, so only one entry is removed each time, even
                            // if the file is far over the limit.
                            if (info.Length >= max_db_size_byte)
                            {
                                List<string> db_filecontent = File.ReadAllLines(db_file).ToList();
                                db_filecontent.RemoveAt(6);
                                File.WriteAllLines(db_file, db_filecontent);
                                WriteLog("db file exceeded the defined filesize limit of " + limit_db_filesize + " KB. deleted oldest entry in db file.", this.log_file, "INFO");
                            }
                        }
                        catch (Exception e)
                        {
                            WriteLog("error limiting db file. exception: " + e.ToString(), this.log_file, "ERROR");
                        }
                    }
                }
                else
                {
                    //generate new db file
                    db_var = "new";
                    // AppendText creates the file; the header comes first and then the first
                    // reading.
                    using (StreamWriter writer = System.IO.File.AppendText(db_file))
                    {
                        writer.WriteLine(db_header);
                        writer.WriteLine(db_newline);
                    }
                }

                return db_var;
            }
            catch (Exception e)
            {
                this.WriteLog("error writing database file. exception: " + e.ToString(), this.log_file, "ERROR");
                return "error";
            }
        }

        /// <summary>
        /// Rebuilds the task list view and the task combo box from the .tsk files in task_dir, and
        /// shows or hides the scheduler warning.
        /// </summary>
        public void update_task_list()
        {
            try
            {
                combo_main_tasklist.Items.Clear();
                lv_tasklist.Items.Clear();

                var flag_active_schedules_deactivated = false;
                // Reset before the scan so that the field only reflects the tasks found this time.
                flag_active_schedule_tasks = false;

                // Only licensed installs list task files; other modes and a missing folder get the
                // single default entry.
                if (Directory.Exists(task_dir) && activation_mode == "LICENSED")
                {
                    if (Directory.EnumerateFileSystemEntries(task_dir).Any())
                    {
                        var taskDir = new DirectoryInfo(task_dir);

                        foreach (var eachFile in taskDir.GetFiles())
                        {
                            bool flag_hidden_task = false;
                            bool flag_sched_warning = false;

                            try
                            {
                                string task_file_content = System.IO.File.ReadAllText(eachFile.FullName);
                                // A hidden task still shows in the task list view but not in the
                                // combo box.
                                if (task_file_content.Contains("task_hidden=1"))
                                {
                                    flag_hidden_task = true;
                                }

                                // Any one of the month, week or once cycles switched on marks the
                                // task as scheduled.
                                if (task_file_content.Contains("task_cycle_month=1") || task_file_content.Contains("task_cycle_week=1") || task_file_content.Contains("task_cycle_once=1"))
                                {
                                    flag_active_schedule_tasks = true;
                                    // A scheduled task while the scheduler button is off flags
                                    // that row and turns on the warning below.
                                    if (bt_scheduler.IsChecked == false)
                                    {
                                        flag_active_schedules_deactivated = true;
                                        flag_sched_warning = true;
                                    }
                                }

                                // The last four characters (the ".tsk" extension) are cut off
                                // and underscores shown as spaces. Combo entries use the same form
                                // so names can be mapped back to files.
                                lv_tasklist.Items.Add(new tasklist_item() { col_task = eachFile.Name.Substring(0, eachFile.Name.Length - 4).Replace('_', ' '), sched_warning = flag_sched_warning});
                            }
                            catch (Exception ex)
                            {
                                WriteLog("error reading config file. exception: " + ex.ToString(), this.log_file, "ERROR");
                            }

                            // Outside the try, so a file that could not be read still gets a combo
                            // entry, since its hidden flag stays false.
                            if (flag_hidden_task == false)
                            {
                                combo_main_tasklist.Items.Add(eachFile.Name.Substring(0, eachFile.Name.Length - 4).Replace('_', ' '));
                            }
                        }
                    }
                    else
                    {
                        // An empty task folder gets the same single default entry, selected.
                        combo_main_tasklist.Items.Add("Standard-Zählererfassung");
                        combo_main_tasklist.SelectedIndex = 0;
                    }
                }
                else
                {
                    combo_main_tasklist.Items.Add("Standard-Zählererfassung");
                    combo_main_tasklist.SelectedIndex = 0;
                }

                // The warning label and red highlights are cleared when no scheduled task has the
                // scheduler off.
                if (!flag_active_schedules_deactivated)
                {
                    lb_warning_task.Visibility = Visibility.Collapsed;
                    tab_settings.ClearValue(Control.ForegroundProperty);
                    bt_scheduler.ClearValue(Control.BorderBrushProperty);
                    bt_scheduler.ClearValue(Control.BorderThicknessProperty);
                }
                else
                {
                    lb_warning_task.Visibility = Visibility.Visible;
                    tab_settings.Foreground = System.Windows.Media.Brushes.Red;
                    bt_scheduler.BorderBrush = System.Windows.Media.Brushes.Red;
                    bt_scheduler.BorderThickness = new Thickness(1);
                }

                // Setting a fixed width and then NaN makes each auto-width column measure itself
                // again against the new rows; without this the columns keep their old width.
                foreach (GridViewColumn g in gv_tasklist.Columns)
                {
                    if (Double.IsNaN(g.Width))
                        g.Width = g.ActualWidth;

                    g.Width = Double.NaN;
                }
            }
            catch (Exception e)
            {
                WriteLog("error updating task list. exception: " + e.ToString(), this.log_file, "ERROR");
            }
        }
    }
}
