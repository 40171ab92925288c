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
using NorreLin_SmartCount_PRO.Smtp_mail;
using NorreLin_SmartCount_PRO.AesCrypt;


namespace NorreLin_SmartCount_PRO
{ 
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Readonly keeps one worker instance for the window's lifetime, so event handlers attached
		/// to it stay attached; a new worker per run would need its handlers attached again.
		/// </summary>
		private readonly BackgroundWorker main_worker = new BackgroundWorker();
		/// <summary>
		/// Starts at "ok", so a run that never sets another code reads as successful. Anything that
		/// sets a different code must reset it before the next run, or the old status carries over.
		/// </summary>
		private String main_worker_exitcode = "ok";

		/// <summary>
		/// These run-time paths and identity values are public, so other classes can read and
		/// overwrite them. Nothing here checks them when they are assigned.
		/// </summary>
		public bool beta_status;
		public string prg_version;
		public string exe_file;
		public string prod_name;
		public string config_file;
		public string log_file;
		public string prg_path;
		public string db_dir;
		public string db_dept_dir;
		public string rep_dir;
		public string eml_dir;
		public string log_dir;
		public string doc_file;
		public string task_dir;
		public string temp_dir;
		public string smtp_retry_dir;
		public string scheduler_beacon;
		public string lic_numbers;
		/// <summary>
		/// Kept as a number, unlike the settings below, which are all strings.
		/// </summary>
		public Int32 demo_span;
		public string licensee;
		public string auto_netaddress;
		public Int32 auto_netmask;
		public string activation_mode;
		/// <summary>
		/// Starts false, so the window is flushed by default until something sets the flag.
		/// </summary>
		private bool flag_worker_disable_flush_window = false;
		private bool flag_update_db_files;
		private bool flag_active_schedule_tasks;
		private string flag_update_scheduler;
		private bool flag_ui_start;
		private bool flag_scan_aborted_run_report;
		/// <summary>
		/// An untyped ArrayList: its items are object, and a reader must cast them to the type that
		/// was stored. Initialised here, so it is empty but never null at startup.
		/// </summary>
		private ArrayList start_by_scheduler = new ArrayList();
		/// <summary>
		/// Starts false, so no scheduler warning is raised until something sets it.
		/// </summary>
		private bool throw_scheduler_warning = false;


		/// <summary>
		/// Every configuration value is held as a string, including ports, thresholds, tolerances
		/// and on/off switches. Code that uses one as a number or flag has to parse it, and a value
		/// that does not parse is not rejected at this point.
		/// </summary>
		public string generate_config_ver;
		public string config_version;
		public string lock_settings;
		public string scheduler_active;
		public string scheduler_activated;
		public string limit_logfiles;
		public string limit_db_filesize;
		public string cust_no;
		public string ks_target;
		public string add_desc;
		public string dept_mode;
		public string highlight_old_mfps;
		public string db_maint;
		public string scan_mode;
		public string custom_scan_list;
		public string override_dnsname;
		public string  sort_report;
		public string sort_report_dir;
		public string community;
		public string retry;
		public string timeout;
		public string notifications;
		public string  notify_address;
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
		public string smtp_ssltls;
		public string smtp_user;
		/// <summary>
		/// The mail password is held here as a plain string field.
		/// </summary>
		public string smtp_pwd;
		public string app_key;
		public string test_address;
		/// <summary>
		/// Task settings are private and, like the configuration, kept as strings.
		/// </summary>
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
		/// Null means no column header has been clicked yet, so the first click has no earlier
		/// header to compare with.
		/// </summary>
		private GridViewColumnHeader _lastHeaderClicked = null;
		/// <summary>
		/// Starts Ascending. A first sort therefore starts from this direction.
		/// </summary>
		private ListSortDirection _lastDirection = ListSortDirection.Ascending;

		/// <summary>
		/// Fields from here on refer to named elements in the window's markup. They stay null until
		/// the markup is loaded, so touching them earlier in construction fails.
		/// </summary>
		internal MainWindow Einstellungen;
		internal TabControl window_tabcontrol;
		internal TabItem tab_mainprogram;
		internal Label lb_demo_status;
		internal ScrollViewer main_display_scroll;
		internal TextBlock main_display;
		internal ProgressBar main_progressbar;
		internal Label main_progress_label;
		internal StackPanel main_control_panel_worker;
		internal ComboBox combo_main_tasklist;
		internal Button bt_start_worker;
		internal Button bt_stop_worker;
		internal Button bt_open_reports;
		internal TabItem tab_devicemgmt;
		internal Grid grid_devicemgmt;
		internal ListView lv_devicelist;
		internal GridView gv_devicelist;
		internal GridViewColumn col_name;
		internal GridViewColumn col_model;
		internal GridViewColumn col_serial;
		internal GridViewColumn col_ipaddress;
		internal GridViewColumn col_group;
		internal GridViewColumn col_notify;
		internal Button bt_add_device;
		internal Button bt_delete_device;
		internal Button bt_open_webui;
		internal Button bt_update_devices;
		internal Button bt_search_devices;
		/// <summary>
		/// The remaining fields are grouped by tab: device management, settings, extras and the
		/// bottom control bar.
		/// </summary>
		internal Separator measuring_spacer;
		internal ScrollViewer sp_device_info;
		internal Grid MeasureGrid;
		internal StackPanel sp_data_date;
		internal TextBox tb_db_date;
		internal StackPanel sp_location;
		internal TextBox tb_location;
		internal StackPanel sp_counter_total;
		internal TextBox tb_counter_total;
		internal StackPanel sp_counter_bw;
		internal TextBox tb_counter_bw;
		internal StackPanel sp_counter_color;
		internal TextBox tb_counter_color;
		internal StackPanel sp_counter_scan;
		internal TextBox tb_counter_scan;
		/// <summary>
		/// There are fixed slots: k, c, m, y, tb and other1 to other9, fourteen in all. A device
		/// reporting more supplies than that has no slot for the extra ones.
		/// </summary>
		internal StackPanel sp_supply_k;
		internal Label lb_header_k;
		internal ProgressBar pbar_supply_k;
		internal Label lb_supply_k;
		internal StackPanel sp_supply_c;
		internal Label lb_header_c;
		internal ProgressBar pbar_supply_c;
		internal Label lb_supply_c;
		internal StackPanel sp_supply_m;
		internal Label lb_header_m;
		internal ProgressBar pbar_supply_m;
		internal Label lb_supply_m;
		internal StackPanel sp_supply_y;
		internal Label lb_header_y;
		internal ProgressBar pbar_supply_y;
		internal Label lb_supply_y;
		internal StackPanel sp_supply_tb;
		internal Label lb_header_tb;
		internal ProgressBar pbar_supply_tb;
		internal Label lb_supply_tb;
		internal StackPanel sp_supply_other1;
		internal Label lb_header_other1;
		internal ProgressBar pbar_supply_other1;
		internal Label lb_supply_other1;
		internal StackPanel sp_supply_other2;
		internal Label lb_header_other2;
		internal ProgressBar pbar_supply_other2;
		internal Label lb_supply_other2;
		internal StackPanel sp_supply_other3;
		internal Label lb_header_other3;
		internal ProgressBar pbar_supply_other3;
		internal Label lb_supply_other3;
		internal StackPanel sp_supply_other4;
		internal Label lb_header_other4;
		internal ProgressBar pbar_supply_other4;
		internal Label lb_supply_other4;
		internal StackPanel sp_supply_other5;
		internal Label lb_header_other5;
		internal ProgressBar pbar_supply_other5;
		internal Label lb_supply_other5;
		internal StackPanel sp_supply_other6;
		internal Label lb_header_other6;
		internal ProgressBar pbar_supply_other6;
		internal Label lb_supply_other6;
		internal StackPanel sp_supply_other7;
		internal Label lb_header_other7;
		internal ProgressBar pbar_supply_other7;
		internal Label lb_supply_other7;
		internal StackPanel sp_supply_other8;
		internal Label lb_header_other8;
		internal ProgressBar pbar_supply_other8;
		internal Label lb_supply_other8;
		internal StackPanel sp_supply_other9;
		internal Label lb_header_other9;
		internal ProgressBar pbar_supply_other9;
		internal Label lb_supply_other9;
		internal StackPanel sp_deviceinfo_placeholder;
		internal TabItem tab_settings;
		internal Grid grid_settings;
		internal Label cust_no_label;
		internal TextBox tb_cust_no;
		internal Label add_id_label;
		internal TextBox tb_add_desc;
		internal CheckBox cb_dept_output;
		internal CheckBox cb_notifications;
		internal StackPanel sp_notify_address;
		internal TextBox tb_notify_address;
		internal StackPanel sp_notify_cc;
		internal TextBox tb_notify_cc;
		internal TextBox tb_from_mail;
		internal TextBox tb_smtp_server;
		internal TextBox tb_smtp_port;
		internal ComboBox combo_smtp_ssltls;
		internal TextBox tb_smtp_user;
		internal PasswordBox tb_smtp_pass;
		internal Button bt_smtp_test;
		internal Label lb_warning_task;
		internal StackPanel sp_iplist;
		internal ToggleButton bt_scanmode;
		internal Button bt_iplist_add;
		internal Button bt_iplist_edit;
		internal Button bt_iplist_remove;
		internal ListView lv_iplist;
		internal GridView gv_iplist;
		internal ListView lv_tasklist;
		internal GridView gv_tasklist;
		internal ToggleButton bt_scheduler;
		internal Button bt_create_task;
		internal Button bt_edit_task;
		internal Button bt_delete_task;
		internal TabItem tab_extras;
		internal Grid grid_info;
		internal Label lb_lic_version;
		internal TextBlock lb_lic_status;
		internal Button bt_enter_lic_key;
		internal ScrollViewer sv_advanced_settings;
		internal TextBox tb_community;
		internal TextBox tb_retry;
		internal TextBox tb_timeout;
		internal DockPanel dp_highlight_old;
		internal TextBox tb_highlight_old;
		internal DockPanel dp_dbmaint;
		internal TextBox tb_db_maint;
		internal DockPanel dp_db_append;
		internal TextBox tb_limit_db_filesize;
		internal DockPanel dp_limit_logfiles;
		internal TextBox tb_limit_logfiles;
		internal DockPanel dp_sort_report;
		internal ComboBox combo_sort_report;
		internal DockPanel dp_sort_report_dir;
		internal ComboBox combo_sort_report_dir;
		internal DockPanel dp_override_dnsname;
		internal TextBox tb_override_dnsname;
		internal DockPanel dp_notify_level_k;
		internal TextBox tb_notify_level_k;
		internal DockPanel dp_notify_level_cmy;
		internal TextBox tb_notify_level_cmy;
		internal DockPanel dp_notify_level_other;
		internal TextBox tb_notify_level_other;
		internal DockPanel dp_notify_tolerance_k_tb;
		internal TextBox tb_notify_tolerance_k_tb;
		internal DockPanel dp_notify_tolerance_cmy_drum;
		internal TextBox tb_notify_tolerance_cmy_drum;
		internal DockPanel dp_order_tb_at_near_empty;
		internal CheckBox cb_order_tb_at_near_empty;
		internal DockPanel dp_activate_order_new_mfp;
		internal ComboBox combo_activate_order_new_mfp;
		internal DockPanel dp_notify_remark;
		internal TextBox tb_notify_remark;
		internal Button bt_open_tasks;
		internal Button bt_snmpdiag;
		internal Button bt_setup_assistent;
		internal Button bt_clear_settings;
		internal Label lb_version;
		internal Label lb_lock_settings;
		internal StackPanel sp_maincontrol_bt;
		internal Button bt_cancel;
		internal Button bt_save;
	}
}
