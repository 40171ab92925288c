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
            SetDirectorySecurity();
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            string lnkpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory).ToString() + @"\NorreLin SmartCount PRO.lnk";
            try
            {
                if (File.Exists(lnkpath))
                    File.Delete(lnkpath);
            }
            catch
            {
                ;
            }

        }

        private void SetDirectorySecurity()
        {
            string targetdir;

            try
            {
                string CP_startmenu = Context.Parameters["startmenu"];
                string lnkpathstartmenu = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu).ToString() + @"\Programs\NorreLin SmartCount PRO.lnk";
                string CP_Desktop = Context.Parameters["desktop"];
                string lnkpathdesktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDesktopDirectory).ToString() + @"\NorreLin SmartCount PRO.lnk";
                if (CP_Desktop == "1")
                {
                    File.Copy(lnkpathstartmenu, lnkpathdesktop, true);
                    Log("Desktop Link created");
                }

                if (CP_startmenu != "1")
                {
                    File.Delete(lnkpathstartmenu);
                    Log("Startmenu Link deleted");
                }
            }
            catch (Exception ex)
            {
                Log("Error setting Desktop and Startmenu Links.");
                MessageBox.Show("Problem beim Erstellen/Löschen der Startmenü- und Desktop-Verknüpfung:\r\n\r\n" + ex.Message.ToString());
            }


            targetdir = Path.GetDirectoryName(Context.Parameters["targetdir"]);
            try
            {

                Log("Adding modify rights for " + targetdir);

                DirectorySecurity sec = Directory.GetAccessControl(targetdir, AccessControlSections.Access);

                const string NullSid = "S-1-0-0";              
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, new SecurityIdentifier(NullSid));
                

                FileSystemAccessRule accessObject = new FileSystemAccessRule(users, FileSystemRights.Modify, InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow);
                sec.AddAccessRule(accessObject);


                FileSystemAccessRule accessContainer = new FileSystemAccessRule(users, FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
                sec.AddAccessRule(accessContainer);


                Directory.SetAccessControl(targetdir, sec);

                Log("Rights added.");

            }
            catch (Exception ex)
            {
                Log("Error setting Rights.");
                MessageBox.Show("Problem beim Setzen der Berechtigungen im Installationsordner:\r\n" + ex.Message.ToString() + "\r\n\r\nEventuell wurde das Setup nicht mit administrativen Rechten gestartet. Bitte prüfen Sie die Berechtigungen des Programmverzeichnisses:\r\n" + targetdir);
            }

        }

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
