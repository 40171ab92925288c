/*
 * A setup custom action that adjusts the program's shortcuts after the base install, then gives
 * the built-in Users group modify rights on config.ini and a fixed set of data folders under the
 * install folder. The "desktop" and "startmenu" setup parameters decide which shortcuts stay.
 * Failures in the shortcut step and in the rights step are logged and shown in a message box
 * instead of being thrown. On uninstall the desktop shortcut is removed.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// RunInstaller(true) lets the installer tooling find and run this class as a custom action.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerActions : Installer
    {
        private System.ComponentModel.IContainer components = null;
        public InstallerActions()
        {
            InitializeComponent();
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Runs only once base.Install has returned; if it throws, no shortcuts or rights are
            // changed.
            SetDirectorySecurity();
        }

        /// <summary>
        /// Removes the desktop shortcut that the install may have copied. Any error is swallowed so
        /// this step cannot make the uninstall fail.
        /// </summary>
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            string lnkpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory) + @"\NorreLin SmartCount PRO.lnk";
            try
            {
                if (File.Exists(lnkpath))
                    File.Delete(lnkpath);
            }
            catch
            {
            }

        }

        private void SetDirectorySecurity()
        {
            string targetdir;

            try
            {
                string param_startmenu = Context.Parameters["startmenu"];
                string lnkpathstartmenu = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu) + @"\Programs\NorreLin SmartCount PRO.lnk";
                string param_desktop = Context.Parameters["desktop"];
                string lnkpathdesktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory) + @"\NorreLin SmartCount PRO.lnk";
                // The desktop shortcut is a copy of the start menu shortcut, so the copy must come
                // before the possible deletion below. If the copy throws, the catch also skips the
                // start menu step.
                if (param_desktop == "1")
                {
                    File.Copy(lnkpathstartmenu, lnkpathdesktop, true);
                    Log("Desktop Link created");
                }

                // Any value other than "1", including a missing parameter, deletes the start menu
                // shortcut.
                if (param_startmenu != "1")
                {
                    File.Delete(lnkpathstartmenu);
                    Log("Startmenu Link deleted");
                }
            }
            catch (Exception ex)
            {
                Log("Error setting Desktop and Startmenu Links.");
                MessageBox.Show("Problem beim Erstellen/Löschen der Startmenü- und Desktop-Verknüpfung:\r\n\r\n" + ex.Message);
            }


            // Drops the last path component. A value with a trailing separator such as
            // "C:\Prog\App\" gives "C:\Prog\App". This call sits outside the try, so an exception
            // here is not caught.
            targetdir = Path.GetDirectoryName(Context.Parameters["targetdir"]);
            try
            {
                const string NullSid = "S-1-0-0";              
                // The group is picked by its well-known SID, not by its name, so it does not
                // depend on the language of Windows.
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, new SecurityIdentifier(NullSid));

                // Users may change the program's data only: config.ini and the data folders. The
                // program folder itself keeps its read-only rights, since the scheduler runs its
                // binaries as SYSTEM. config.ini is created empty so that it can carry the rights;
                // the program takes an empty config.ini for a first start.
                string config_file = Path.Combine(targetdir, "config.ini");
                Log("Adding modify rights for " + config_file);
                // An existing config.ini is kept, so a reinstall does not clear its settings.
                if (!File.Exists(config_file))
                {
                    File.WriteAllText(config_file, "");
                }
                FileSecurity config_sec = File.GetAccessControl(config_file);
                // The Allow rule is added alongside the file's existing rules. Modify covers
                // reading, writing and deleting.
                config_sec.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.Modify, AccessControlType.Allow));
                File.SetAccessControl(config_file, config_sec);

                foreach (string data_dir in new string[] { "log", "tasks", "database", "reports", "eml", "smtp_retry", "temp" })
                {
                    string data_path = Path.Combine(targetdir, data_dir);
                    Log("Adding modify rights for " + data_path);
                    // Does nothing if the folder already exists, so running setup again is
                    // harmless.
                    Directory.CreateDirectory(data_path);

                    // Only the access rules are read, so writing them back leaves the owner and
                    // audit settings alone.
                    DirectorySecurity sec = Directory.GetAccessControl(data_path, AccessControlSections.Access);

                    // This rule reaches files in the folder. Neither rule is InheritOnly, so the
                    // folder itself also gets Modify.
                    FileSystemAccessRule accessObject = new FileSystemAccessRule(users, FileSystemRights.Modify, InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow);
                    sec.AddAccessRule(accessObject);


                    // This second rule carries the same right down to subfolders.
                    FileSystemAccessRule accessContainer = new FileSystemAccessRule(users, FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
                    sec.AddAccessRule(accessContainer);


                    // The rules take effect only once they are written back here.
                    Directory.SetAccessControl(data_path, sec);
                }

                Log("Rights added.");

            }
            catch (Exception ex)
            {
                Log("Error setting Rights.");
                MessageBox.Show("Problem beim Setzen der Berechtigungen im Installationsordner:\r\n" + ex.Message + "\r\n\r\nEventuell wurde das Setup nicht mit administrativen Rechten gestartet. Bitte prüfen Sie die Berechtigungen des Programmverzeichnisses:\r\n" + targetdir);
            }

        }

        /// <summary>
        /// Messages go to the installer context's log.
        /// </summary>
        private void Log(string message)
        {
            Context.LogMessage(message);
        }

        /// <summary>
        /// Benutzte Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit Dispose call, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
