/*
 * Holds the state that the parts of the partial MainWindow class share: the background worker, the
 * folder and file paths and licence values set by the constructor, flags that steer a run, and
 * settings kept as strings. The constructor wires the worker before anything starts it.
 * run_scheduler fills the list of queued background tasks. The header fields carry the device
 * list's sort state from one click to the next.
 */
using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Net.Mail;
using System.ComponentModel;
using MimeKit;


namespace NorreLin_SmartCount_PRO
{ 
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Created with the window. The constructor allows cancellation and attaches both handlers.
		/// Its argument is a task name, which comes either from the command line or from
		/// run_scheduler.
		/// </summary>
		private readonly BackgroundWorker main_worker = new BackgroundWorker();
		private String main_worker_exitcode = "ok";

		public bool beta_status;
		public string prg_version;
		public string exe_file;
		public string prg_path;
		public string db_dept_dir;
		public string rep_dir;
		public string doc_file;
		public string temp_dir;
		public string scheduler_beacon;
		public string lic_numbers;
		public Int32 demo_span;
		public string licensee;
		public string auto_netaddress;
		public Int32 auto_netmask;
		private bool flag_worker_disable_flush_window = false;
		private string flag_update_scheduler;
		private bool flag_ui_start;
		private bool flag_scan_aborted_run_report;
		/// <summary>
		/// Names of due background tasks that run_scheduler collects. The last entry is taken first
		/// and removed before the worker starts.
		/// </summary>
		private ArrayList start_by_scheduler = new ArrayList();
		private bool throw_scheduler_warning = false;


		public string test_address;
		private string task_config_version;
		private string run_scan;
		private string run_report;
		private string background_mode;
		private string rep_pdf;
		private string rep_csv;
		private string rep_dept_pdf;
		private string rep_dept_csv;
		private string mail_mode;
		private string to_mail;
		private string cc_address;
		private string task_chain;
		/// <summary>
		/// The previous sorted header and its direction. Clicking the same header again while it is
		/// ascending flips it to descending. Any other click sorts ascending.
		/// </summary>
		private GridViewColumnHeader _lastHeaderClicked = null;
		private ListSortDirection _lastDirection = ListSortDirection.Ascending;
	}
}
