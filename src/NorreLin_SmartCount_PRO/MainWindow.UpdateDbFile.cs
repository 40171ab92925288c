/*
 * Polls one network printer over SNMP and stores the reading in a per-device file whose fields are
 * separated by semicolons and whose name comes from the serial number. update_db_file reads the
 * serial first and returns an empty string when that fails. Otherwise it gathers counters, supply
 * levels and vendor-specific values, and matches the address against the configured group list. It
 * then compares the new levels with the stored header and newest row to count replacements and
 * manage order flags, may send one supply mail, and hands header and row to write_db_file.
 * Department counters of one vendor go to separate files afterwards.
 */
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorreLin_SmartCount_PRO
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns device_name, serial_output, the write_db_file result and header_depts joined by
        /// semicolons, or an empty string when the serial query failed. A device skipped before
        /// writing still returns a line such as "Name;AB123;;0" with an empty result field. Every
        /// SNMP step below opens and closes the shared session on its own and swallows its errors.
        /// A failing query therefore costs only that value, and later steps still run with the
        /// defaults declared here.
        /// </summary>
        public string update_db_file(string printer_ip)
        {
            // definitions
            string scan_datetime = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            // "---" doubles as the no-answer marker. Only the serial query at the top can change
            // it, and if it is still "---" afterwards the method returns an empty string without
            // touching any file. The other "---" defaults are written into the file as they are
            // when their query fails.
            string serial_output = "---";
            string device_name = "---";
            string device_location = "---";
            string device_hostname = "---";
            // Stays empty unless an entry of custom_scan_list matches this printer's address. It
            // is compared with header column 5, so a changed group forces a header rewrite, and
            // the mail shows a not-configured text when it is empty.
            string group_id = "";
            // p_counter starts at 0 and is always printed in the mail. The other counters start at
            // -1, which the mail treats as not available and leaves out, while the history row
            // stores -1 as it is.
            int p_counter = 0;
            int bw_counter = -1;
            int col_counter = -1;
            int scn_counter = -1;
            // Supply levels hold a percentage once scaled; -1 means no supply entry was assigned
            // to the slot. Negative raw readings such as -3 or -8 are passed through unscaled, and
            // only the tonerbag rules and the mail give them a meaning.
            int o_black = -1;
            // The _type strings are the suffixes of the file's column names. When the device
            // reports a supply, its own description replaces the default, so the names in a
            // rewritten header and the labels of the other slots in the mail follow the device.
            string o_black_type = "black";
            int o_cyan = -1;
            string o_cyan_type = "cyan";
            int o_magenta = -1;
            string o_magenta_type = "magenta";
            int o_yellow = -1;
            string o_yellow_type = "yellow";
            int o_tonerbag = -1;
            string o_tonerbag_type = "tonerbag";
            int o_other1 = -1;
            string o_other1_type = "other1";
            int o_other2 = -1;
            string o_other2_type = "other2";
            int o_other3 = -1;
            string o_other3_type = "other3";
            int o_other4 = -1;
            string o_other4_type = "other4";
            int o_other5 = -1;
            string o_other5_type = "other5";
            int o_other6 = -1;
            string o_other6_type = "other6";
            int o_other7 = -1;
            string o_other7_type = "other7";
            int o_other8 = -1;
            string o_other8_type = "other8";
            int o_other9 = -1;
            string o_other9_type = "other9";
            // Stored as header column 8. It stays "-1" when no black level was read, and every
            // notification requires it to be "1". An existing file's non-empty value replaces
            // whatever is computed for it here.
            string supplyorder_requested = "-1";
            // Per-supply order flags, "0" or "1", written next to each level in the history row. A
            // flag becomes "1" when an open order is carried over from the newest row, or when a
            // mail for that supply was handed to send_mail without the mime error result.
            string supply_ordered_black = "0";
            string supply_ordered_cyan = "0";
            string supply_ordered_magenta = "0";
            string supply_ordered_yellow = "0";
            string supply_ordered_tb = "0";
            string supply_ordered_other1 = "0";
            string supply_ordered_other2 = "0";
            string supply_ordered_other3 = "0";
            string supply_ordered_other4 = "0";
            string supply_ordered_other5 = "0";
            string supply_ordered_other6 = "0";
            string supply_ordered_other7 = "0";
            string supply_ordered_other8 = "0";
            string supply_ordered_other9 = "0";
            // Replacement counts written to the header. An existing file's header counts are taken
            // over, and a refill detected in this scan raises that supply's count by one.
            int rc_black = 0;
            int rc_cyan = 0;
            int rc_magenta = 0;
            int rc_yellow = 0;
            int rc_tb = 0;
            int rc_other1 = 0;
            int rc_other2 = 0;
            int rc_other3 = 0;
            int rc_other4 = 0;
            int rc_other5 = 0;
            int rc_other6 = 0;
            int rc_other7 = 0;
            int rc_other8 = 0;
            int rc_other9 = 0;
            // Set by the first vendor probe that answers, after which the probes guarded by
            // !detected are skipped. The serial-prefix checks run regardless of it and can
            // overwrite counters that an earlier probe already read.
            bool detected = false;
            // Stays "generic" when no probe matched. It appears in the log lines, lets order
            // option "2" request supplies only for recognised devices, and limits department mode
            // to the label of the first vendor probe.
            string manuf_adminpage = "generic";
            // Set when the page counter cannot be read; everything after that is skipped and
            // result_file stays empty in the return value.
            bool skip_fail = false;
            string result_file = "";
            // Returned as the last field; it becomes "1" once department mode finds at least one
            // named department.
            string header_depts = "0";

            // connect to printer
            OLEPRNLib.SNMP SNMP = new OLEPRNLib.SNMP();
            try
            {
                // community, retry and timeout are window fields shared by every Open in this
                // method.
                SNMP.Open(printer_ip, community, retry, timeout);
                // The cast to string throws for a non-string answer, which the catch turns into
                // the "---" path and so into an empty return.
                serial_output = (string)SNMP.Get(".1.3.6.1.2.1.43.5.1.1.17.1");
                SNMP.Close();
            }
            catch
            {
                // Closing here keeps the session state the same for the next Open as after a
                // successful read.
                SNMP.Close();
            }

            // check if serial_output contains vendor identifier
            if (serial_output != "---")
            {
                // collect data if valid identifier
                // pcounter
                try
                {
                    SNMP.Open(printer_ip, community, retry, timeout);
                    // The cast to int doubles as a check: a missing or non-integer answer throws
                    // and skips the device.
                    p_counter = (int)SNMP.Get(".1.3.6.1.2.1.43.10.2.1.4.1.1"); //try to get pcounter per OID; works with 90% of devices
                    SNMP.Close();
                }
                catch (Exception ex)
                {
                    // abort if pcounter could not been retrieved (usually means still printing)
                    SNMP.Close();
                    skip_fail = true;
                    // The device is logged and skipped, yet the method still returns its name and
                    // serial with an empty result field.
                    WriteLog("IP " + printer_ip + " with serial \"" + serial_output + "\" responded, but pcounter could not be retrieved. device skipped. exception: " + ex.ToString(), log_file, "WARNING");
                }

                // Everything below, including the file update and department mode, runs only for
                // devices whose page counter was read.
                if (!skip_fail)
                {
                    // hostname
                    try
                    {
                        SNMP.Open(printer_ip, community, retry, timeout);
                        // This hostname is a fallback. Several vendor probes replace it with model
                        // information, and override_dnsname can rewrite it before it is stored and
                        // compared in header column 4.
                        device_hostname = (string)SNMP.Get(".1.3.6.1.2.1.43.5.1.1.16.1");
                        SNMP.Close();
                    }
                    catch
                    {
                        SNMP.Close();
                    }

                    // device_location
                    try
                    {
                        SNMP.Open(printer_ip, community, retry, timeout);
                        // The location is stored and compared in header column 6, so a changed
                        // location forces a header rewrite; semicolons in it are turned into
                        // commas before that.
                        device_location = (string)SNMP.Get(".1.3.6.1.2.1.1.6.0");
                        SNMP.Close();
                    }
                    catch
                    {
                        SNMP.Close();
                    }

                    // devicename
                    try
                    {
                        SNMP.Open(printer_ip, community, retry, timeout);
                        // device_name goes into the header, the mail and the return value. Some
                        // serial-prefix branches below cut it down to its first two words.
                        device_name = (string)SNMP.Get(".1.3.6.1.2.1.25.3.2.1.3.1");
                        SNMP.Close();
                    }
                    catch
                    {
                        SNMP.Close();
                    }

                    // retrieve SNMP data from supplies section
                    if (serial_output.Length > 3)
                    {
                        try
                        {
                            // One session covers all fourteen supply indexes. A failure inside one
                            // index is caught per index, so only an Open failure reaches the outer
                            // catch.
                            SNMP.Open(printer_ip, community, retry, timeout);
                            // Indexes 1 to 14 are probed; entries a device reports beyond index 14
                            // are ignored.
                            for (int i = 1; i < 15; i++)
                            {
                                // Per-index values are reset at the top of every pass, so nothing
                                // read for one index leaks into the next.
                                int o_descr = -1;
                                string o_colour = "-1";
                                int o_maxvalue = -1;
                                int o_value = -1;
                                int o_type = -1;
                                int o_curstate = -1;
                                int o_calc_value = -1;
                                string supply_type_found = "";
                                bool supply_group_found = false;
                                try
                                {
                                    // The description is read first; an empty or missing one means
                                    // there is no supply at this index and the rest of the reads
                                    // are skipped.
                                    supply_type_found = (string)SNMP.Get(".1.3.6.1.2.1.43.11.1.1.6.1." + i); //use supply group type to detect if group found
                                    supply_group_found = true;
                                    if (!string.IsNullOrEmpty(supply_type_found))
                                    {
                                        // The colorant index read here selects the colour entry.
                                        // If the colour lookup fails, o_colour keeps "-1", which
                                        // matches no case below, so a toner entry is then not
                                        // assigned to any colour.
                                        o_descr = (int)SNMP.Get(".1.3.6.1.2.1.43.11.1.1.3.1." + i); // Index pointer to colorant entry
                                        try
                                        {
                                            o_colour = (string)SNMP.Get(".1.3.6.1.2.1.43.12.1.1.4.1." + o_descr); // Supply Colour; fails if not found, so try/catch
                                        }
                                        catch
                                        {
                                            //continue
                                        }
                                        // These reads have no guard of their own. If one throws,
                                        // supply_group_found is already true, so the entry is
                                        // still processed with the values read so far, usually
                                        // ending as -1.
                                        o_value = (int)SNMP.Get(".1.3.6.1.2.1.43.11.1.1.9.1." + i); // Capacity Actual Value
                                        o_maxvalue = (int)SNMP.Get(".1.3.6.1.2.1.43.11.1.1.8.1." + i); // Capacity Max Value
                                        o_type = (int)SNMP.Get(".1.3.6.1.2.1.43.11.1.1.5.1." + i); // Supply Type
                                        try
                                        {
                                            // The state is optional; without it o_curstate stays
                                            // -1 and only the capacity values decide the
                                            // percentage.
                                            o_curstate = (int)SNMP.Get(".1.3.6.1.2.1.43.11.1.1.7.1." + i); // Current State; Example: 10% and empty returns CurValue=10, State=1 
                                        }
                                        catch
                                        {
                                            //continue
                                        }
                                    }
                                    else
                                    {
                                        supply_group_found = false;
                                    }
                                }
                                catch
                                {
                                    //continue
                                }
                                // Only indexes with a non-empty description reach the scaling and
                                // slot assignment below.
                                if (supply_group_found)
                                {
                                    // correct capacity if required
                                    if (o_value >= 0 && o_curstate != 1)
                                    {
                                        try
                                        {
                                            if (o_maxvalue > 0)
                                            {
                                                // Integer percentage, truncated toward zero: 3000 of
                                                // 20000 gives 15, and 199 of 1000 gives 19. The
                                                // greater-than-zero check rules out division by
                                                // zero.
                                                o_calc_value = 100 * o_value / o_maxvalue;
                                            }
                                            else
                                            {
                                                // Without a usable maximum, values up to 100 are
                                                // taken as a percentage already; larger ones leave
                                                // o_calc_value at -1, so the slot reads as empty.
                                                if (o_value <= 100)
                                                {
                                                    o_calc_value = o_value;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // continue
                                        }
                                    }
                                    else
                                    {
                                        // Negative values and readings with state 1 are stored as
                                        // reported, without scaling.
                                        o_calc_value = o_value;
                                    }
                                    // attribute supplies-data to typed variables
                                    if (o_type == 3 || o_type == 6) // supply type TONER (BLACK/CMY)
                                    {
                                        try
                                        {
                                            // The switch compares ordinally and case-sensitively,
                                            // so a colour reported as "Black" fits no case and the
                                            // entry is dropped.
                                            switch (o_colour)
                                            {
                                                case "black":
                                                    o_black = o_calc_value;
                                                    o_black_type = supply_type_found;
                                                    break;
                                                case "cyan":
                                                    o_cyan = o_calc_value;
                                                    o_cyan_type = supply_type_found;
                                                    break;
                                                case "magenta":
                                                    o_magenta = o_calc_value;
                                                    o_magenta_type = supply_type_found;
                                                    break;
                                                case "yellow":
                                                    o_yellow = o_calc_value;
                                                    o_yellow_type = supply_type_found;
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                            // continue
                                        }
                                    }
                                    else if (o_type == 4) // supply type TONERBAG
                                    {
                                        // Type 4 goes to the tonerbag slot; as with the colours, a
                                        // later entry of this type replaces an earlier one.
                                        o_tonerbag = o_calc_value;
                                        o_tonerbag_type = supply_type_found;
                                    }
                                    else // other supply found
                                    {
                                        try
                                        {
                                            // Any other type takes the first of the nine other
                                            // slots still at -1, and free_type_slot stops it from
                                            // filling more than one. With all nine taken, the
                                            // entry is dropped.
                                            bool free_type_slot = false;
                                            if (o_other1 == -1)
                                            {
                                                o_other1 = o_calc_value;
                                                o_other1_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other2 == -1 && !free_type_slot)
                                            {
                                                o_other2 = o_calc_value;
                                                o_other2_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other3 == -1 && !free_type_slot)
                                            {
                                                o_other3 = o_calc_value;
                                                o_other3_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other4 == -1 && !free_type_slot)
                                            {
                                                o_other4 = o_calc_value;
                                                o_other4_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other5 == -1 && !free_type_slot)
                                            {
                                                o_other5 = o_calc_value;
                                                o_other5_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other6 == -1 && !free_type_slot)
                                            {
                                                o_other6 = o_calc_value;
                                                o_other6_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other7 == -1 && !free_type_slot)
                                            {
                                                o_other7 = o_calc_value;
                                                o_other7_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other8 == -1 && !free_type_slot)
                                            {
                                                o_other8 = o_calc_value;
                                                o_other8_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                            if (o_other9 == -1 && !free_type_slot)
                                            {
                                                o_other9 = o_calc_value;
                                                o_other9_type = supply_type_found;
                                                free_type_slot = true;
                                            }
                                        }
                                        catch
                                        {
                                            // continue
                                        }
                                    }
                                }
                            }
                            SNMP.Close();
                        }
                        catch
                        {
                            // continue
                        }

                        // retrieve manufacture-specific data; differentiate toshiba, toshiba-oem, konica minolta, kyocera, ricoh
                        // probe for toshiba
                        try
                        {
                            // This first read decides the vendor branch. If it throws, nothing of
                            // the branch is kept and the later probes still run. Once it succeeds,
                            // detected is set, so a later failing read keeps the values read so
                            // far and blocks the probes that test !detected.
                            SNMP.Open(printer_ip, community, retry, timeout);
                            bw_counter = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.6.1.2.1.3"); //retrieve bw counter from printer (toshiba)
                            detected = true;
                            manuf_adminpage = "TOSHIBA e-BRIDGE";

                            // The hostname is replaced by the model information read here.
                            device_hostname = (string)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.6.1.4.3.1.1.10.1.1"); // retrieve model-information
                            int color_scan_total = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.6.1.8.1.4");
                            int mono_scan_total = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.6.1.9.1.4");
                            int fax_scan_total = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.6.1.10.1.4");
                            // The scan counter is the sum of three scan totals, e.g. 120 + 800 +
                            // 30 = 950.
                            scn_counter = color_scan_total + mono_scan_total + fax_scan_total;
                            int bw_counter_missing = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.6.1.2.1.2");
                            int color_counter_missing = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.6.1.2.1.1");
                            col_counter = bw_counter_missing + color_counter_missing;
                            // Only a tonerbag reading of -3 triggers a look at alert entries 1 to
                            // 10. A particular alert code turns it into -8, which the tonerbag
                            // rules and the mail then treat like a nearly full container.
                            if (o_tonerbag == -3)
                            {
                                for (int i = 1; i < 11; i++)
                                {
                                    int alert_code = (int)SNMP.Get(".1.3.6.1.2.1.43.18.1.1.7.1." + i);
                                    if (alert_code == 1107)
                                    {
                                        o_tonerbag = -8;
                                        break;
                                    }
                                }
                            }
                            SNMP.Close();
                        }
                        catch
                        {
                            SNMP.Close();
                        }
                        // The serial-prefix checks run whatever detected says. Each alternative is
                        // four characters long and is matched against the first four characters,
                        // so this amounts to equality with one of them.
                        Match modelid_tce = Regex.Match(serial_output.Substring(0, 4), "4514|4600|4602|4063|4064"); //check for toshiba oem mono model
                        if (modelid_tce.Success)
                        {
                            try
                            {
                                // Here detected and the label are set before the steps that can
                                // throw, so a device with this prefix counts as detected even when
                                // the splitting or the read below fails.
                                detected = true; //skip generic mode
                                manuf_adminpage = "TOSHIBA OEM Mono Printer";
                                //repair device-name
                                string[] item_array = device_name.Split(' ');
                                // Keeps the first two space-separated words, e.g. "AB 12 CD"
                                // becomes "AB 12". A name with a single word throws, and the catch
                                // then skips the page counter read.
                                device_name = item_array[0] + " " + item_array[1];
                                // repair serial-output
                                string[] item_array2 = serial_output.Split('-');
                                // Cuts the serial at its first '-', e.g. "X12-99" becomes "X12".
                                // This changes the file name and the returned serial, and the
                                // later prefix checks test the shortened value.
                                serial_output = item_array2[0];
                                SNMP.Open(printer_ip, community, retry, timeout);
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.3"); //retrieve pcounter (toshiba internal)
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }
                        // A single prefix. Unlike the branch above, detected and the label are set
                        // only after the page, mono and colour reads succeed.
                        Match modelid_tcea = Regex.Match(serial_output.Substring(0, 4), "7527"); //check for toshiba oem color prinetr
                        if (modelid_tcea.Success)
                        {
                            try
                            {
                                // repair device-name and get pcounter
                                string[] item_array = device_name.Split(' ');
                                // Same two-word trimming of the name and serial cut as above, done
                                // before any SNMP read.
                                device_name = item_array[0] + " " + item_array[1];
                                string[] item_array2 = serial_output.Split('-');
                                serial_output = item_array2[0];
                                SNMP.Open(printer_ip, community, retry, timeout);
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.3");
                                bw_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.2.1.6.1.1");
                                col_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.2.1.7.1.1");
                                detected = true; //skip generic mode
                                manuf_adminpage = "TOSHIBA OEM Color MFP (305CS)";
                                int ret_temp = 0;
                                string snmp_oid = "";
                                // Entries 1..49 are summed onto scn_counter. Its -1 "not
                                // available" marker is not added in: the sum starts at the first
                                // entry read. A missing entry aborts the loop through the catch
                                // and keeps a partial sum.
                                for (int i = 1; i < 50; i++)
                                {
                                    snmp_oid = ".1.3.6.1.4.1.641.6.4.3.1.1.4.1." + i;
                                    ret_temp = (int)SNMP.Get(snmp_oid);
                                    scn_counter = Math.Max(scn_counter, 0) + ret_temp;
                                }
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }
                        // Three more prefixes with the same trimming. detected is set after the
                        // page, mono and colour reads, and the scan counter is a single value read
                        // after that.
                        Match modelid_tcea2 = Regex.Match(serial_output.Substring(0, 4), "7529|7528|7531"); //check for toshiba oem color prinetr
                        if (modelid_tcea2.Success)
                        {
                            try
                            {
                                // repair device-name and get pcounter
                                string[] item_array = device_name.Split(' ');
                                device_name = item_array[0] + " " + item_array[1];
                                string[] item_array2 = serial_output.Split('-');
                                serial_output = item_array2[0];
                                SNMP.Open(printer_ip, community, retry, timeout);
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.3");
                                bw_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.5");
                                col_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.6");
                                detected = true; //skip generic mode
                                scn_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.35");
                                manuf_adminpage = "TOSHIBA OEM Color MFP (338/339/389CS)";
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }
                        // Same trimming as above; detected is set right after the page counter
                        // read and before the scan loop, so a partial scan sum still counts as
                        // detected.
                        Match modelid_td = Regex.Match(serial_output.Substring(0, 4), "7015"); //check for toshiba oem mono model
                        if (modelid_td.Success)
                        {
                            try
                            {
                                // repair device-name and get pcounter
                                string[] item_array = device_name.Split(' ');
                                device_name = item_array[0] + " " + item_array[1];
                                string[] item_array2 = serial_output.Split('-');
                                serial_output = item_array2[0];
                                SNMP.Open(printer_ip, community, retry, timeout);
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.3"); //retrieve pcounter (toshiba internal)
                                detected = true; //skip generic mode
                                manuf_adminpage = "TOSHIBA OEM Mono MFP (385)";

                                // counter acquisition:
                                int ret_temp = 0;
                                string snmp_oid = "";
                                for (int i = 1; i < 50; i++)
                                {
                                    snmp_oid = ".1.3.6.1.4.1.641.6.4.3.1.1.4.1." + i;
                                    ret_temp = (int)SNMP.Get(snmp_oid);
                                    // Same summing as in the colour branch: entries 10 and 5
                                    // followed by a missing third give 15, and the catch keeps
                                    // that partial sum.
                                    scn_counter = Math.Max(scn_counter, 0) + ret_temp;
                                }
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }
                        // Two prefixes whose scan counter is a single value rather than a summed
                        // table.
                        Match modelid_td2 = Regex.Match(serial_output.Substring(0, 4), "7017|7019"); //check for toshiba oem mono model
                        if (modelid_td2.Success)
                        {
                            try
                            {
                                // repair device-name and get pcounter
                                string[] item_array = device_name.Split(' ');
                                device_name = item_array[0] + " " + item_array[1];
                                string[] item_array2 = serial_output.Split('-');
                                serial_output = item_array2[0];
                                SNMP.Open(printer_ip, community, retry, timeout);
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.3"); //retrieve pcounter (toshiba internal)
                                detected = true; //skip generic mode
                                manuf_adminpage = "TOSHIBA OEM Mono MFP (408/409)";
                                scn_counter = (int)SNMP.Get(".1.3.6.1.4.1.641.6.4.2.1.1.4.1.32");
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }

                        // probe for konica minolta
                        if (!detected)
                        {
                            try
                            {
                                // This probe counts only if both mono counters answer. detected
                                // follows those two reads, so a failure in either leaves the
                                // device to the next probe.
                                SNMP.Open(printer_ip, community, retry, timeout);
                                int konicaminolta_pmono1 = (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.1");
                                int konicaminolta_pmono2 = (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.2");
                                detected = true; //skip generic mode
                                manuf_adminpage = "KONICA MINOLTA MFP";

                                // Model information replaces the hostname here too.
                                device_hostname = (string)SNMP.Get(".1.3.6.1.4.1.18334.1.1.2.1.5.7.1.1.1.12.1"); // retrieve model-information
                                int konicaminolta_pmono3 = (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.7.1");
                                // A -1 from the first entry falls back to the second index.
                                if (konicaminolta_pmono3 == -1)
                                {
                                    konicaminolta_pmono3 = (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.7.2");
                                }
                                scn_counter = (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.5.1");
                                try
                                {
                                    // The second scan counter is optional; without it scn_counter
                                    // keeps the first value.
                                    scn_counter += (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.5.2");
                                }
                                catch
                                {
                                    // continue
                                }
                                // The mono total is the sum of three reads, e.g. 1000 + 200 + 50 =
                                // 1250.
                                bw_counter = konicaminolta_pmono1 + konicaminolta_pmono2 + konicaminolta_pmono3;
                                int konicaminolta_pcolor1 = (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.2.1");
                                int konicaminolta_pcolor2 = (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.2.2");
                                // The colour total starts from two reads and adds three more. Each
                                // addition needs its own read, so a failure partway keeps the
                                // partial sum, and detected is already set.
                                col_counter = konicaminolta_pcolor1 + konicaminolta_pcolor2;
                                col_counter += (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.3.1");
                                col_counter += (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.4.1");
                                col_counter += (int)SNMP.Get(".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.4.2");

                                // A tonerbag reading of 1 is rewritten to -8 for this vendor, so
                                // the tonerbag rules treat it like the alert case above.
                                if (o_tonerbag == 1)
                                {
                                    o_tonerbag = -8;
                                }
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }

                        // probe for kyocera/utax/triumph adler
                        if (!detected)
                        {
                            try
                            {
                                SNMP.Open(printer_ip, community, retry, timeout);
                                // This colour counter read decides the probe; a device without it
                                // falls through to the mono probe below.
                                col_counter = (int)SNMP.Get(".1.3.6.1.4.1.1347.42.2.2.1.1.3.1.2");
                                detected = true; //skip generic mode
                                manuf_adminpage = "KYOCERA/UTAX Color Printer";
                                bw_counter = (int)SNMP.Get(".1.3.6.1.4.1.1347.42.2.2.1.1.3.1.1");
                                // The page counter read at the start is replaced by this vendor's
                                // own value.
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.1347.43.10.1.1.12.1.1");
                                device_hostname = (string)SNMP.Get(".1.3.6.1.4.1.1347.40.10.1.1.5.1");
                                scn_counter = (int)SNMP.Get(".1.3.6.1.4.1.1347.46.10.1.1.5.3");
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }
                        if (!detected)
                        {
                            try
                            {
                                SNMP.Open(printer_ip, community, retry, timeout);
                                // The mono probe uses the same page counter entry; its success
                                // alone marks the device.
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.1347.43.10.1.1.12.1.1"); //retrieve from adler/utax/triumph adler
                                detected = true; //skip generic mode
                                manuf_adminpage = "KYOCERA/UTAX Mono Printer";
                                device_hostname = (string)SNMP.Get(".1.3.6.1.4.1.1347.40.10.1.1.5.1");
                                scn_counter = (int)SNMP.Get(".1.3.6.1.4.1.1347.46.10.1.1.5.3");
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }
                        // probe for ricoh
                        if (!detected)
                        {
                            try
                            {
                                SNMP.Open(printer_ip, community, retry, timeout);
                                // The last probe. A device that no probe matches keeps the
                                // standard values and the "generic" label.
                                p_counter = (int)SNMP.Get(".1.3.6.1.4.1.367.3.2.1.2.19.5.1.9.1"); //retrieve pcounter per ricoh oid
                                detected = true; //skip generic mode
                                manuf_adminpage = "RICOH MFP";
                                device_hostname = (string)SNMP.Get(".1.3.6.1.4.1.367.3.2.1.7.2.4.5.0");
                                try
                                {
                                    // Counter names are read by index, at most 500; the first
                                    // failing read ends the loop through the catch and keeps
                                    // whatever matched before.
                                    for (int i = 1; i <= 500; i++) // sometimes up to 500 counter fields
                                    {
                                        string oid_string = (string)SNMP.Get(".1.3.6.1.4.1.367.3.2.1.2.19.5.1.5." + i);
                                        // Names must match exactly, case included; any other name
                                        // is ignored.
                                        switch (oid_string) // read counter name from oid
                                        {
                                            case "Total Prints: Color":
                                                col_counter = (int)SNMP.Get(".1.3.6.1.4.1.367.3.2.1.2.19.5.1.9." + i);
                                                break;
                                            case "Total Prints: Black & White":
                                                bw_counter = (int)SNMP.Get(".1.3.6.1.4.1.367.3.2.1.2.19.5.1.9." + i);
                                                break;
                                            case "Counter:Transmission:Total":
                                                // The Total entry sets scn_counter to its value, and
                                                // a B&W entry met afterwards adds to it.
                                                scn_counter = 0;
                                                scn_counter += (int)SNMP.Get(".1.3.6.1.4.1.367.3.2.1.2.19.5.1.9." + i);
                                                break;
                                            case "Counter:Transmission:B&W":
                                                scn_counter += (int)SNMP.Get(".1.3.6.1.4.1.367.3.2.1.2.19.5.1.9." + i);
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                    //continue
                                }
                                SNMP.Close();
                            }
                            catch
                            {
                                SNMP.Close();
                            }
                        }
                    }

                    // look up mfp-group if present
                    try
                    {
                        // Group lookup runs only when scan_mode is "2" and a list is configured.
                        // Any parse or index failure in it lands in the catch below, logs an error
                        // and leaves group_id as it was.
                        if (!string.IsNullOrEmpty(custom_scan_list) && scan_mode == "2")
                        {
                            string[] ip_oct_array = printer_ip.Split('.');
                            string ip_oct1 = int.Parse(ip_oct_array[0]).ToString("D3");
                            string ip_oct2 = int.Parse(ip_oct_array[1]).ToString("D3");
                            string ip_oct3 = int.Parse(ip_oct_array[2]).ToString("D3");
                            string ip_oct4 = int.Parse(ip_oct_array[3]).ToString("D3");
                            long nm_scan = Convert.ToInt64(ip_oct1 + ip_oct2 + ip_oct3 + ip_oct4);

                            // Entries are separated by ';' and each holds an address pattern and a
                            // group name split by '#'. The first entry that matches sets group_id
                            // and ends the search.
                            string[] custom_scan_entries = custom_scan_list.Split(';');
                            foreach (var custom_scan_entry in custom_scan_entries)
                            {
                                // An entry without '#' throws on the index below, which aborts the
                                // whole lookup, not just this entry.
                                string nm_scan_add = custom_scan_entry.Split('#')[0];
                                string nm_scan_value = custom_scan_entry.Split('#')[1];
                                // Entries with an empty group name are ignored whatever their
                                // address.
                                if (!string.IsNullOrEmpty(nm_scan_value))
                                {
                                    string[] nm_scan_add_octets = nm_scan_add.Split('.');
                                    string nm_oct1 = int.Parse(nm_scan_add_octets[0]).ToString("D3");
                                    string nm_oct2 = int.Parse(nm_scan_add_octets[1]).ToString("D3");
                                    string nm_oct3 = int.Parse(nm_scan_add_octets[2]).ToString("D3");
                                    // nm_prefix is the zero-padded first three octets, e.g.
                                    // 10.2.30.x gives "010002030", which is joined with a padded
                                    // last octet in the forms below.
                                    string nm_prefix = nm_oct1 + nm_oct2 + nm_oct3;
                                    string nm_last_octet = nm_scan_add.Split('.')[3];
                                    if (nm_last_octet.Contains('/'))
                                    {
                                        // Form a.b.c.d/n: get_netaddress applies the prefix length
                                        // to this printer's address, and its result must equal the
                                        // text before '/' exactly as written in the entry.
                                        string nm_net_add = (get_netaddress(IPAddress.Parse(printer_ip), int.Parse(nm_last_octet.Split('/')[1])));
                                        if (nm_net_add == nm_scan_add.Split('/')[0])
                                        {
                                            group_id = nm_scan_value;
                                            break;
                                        }
                                    }
                                    if (nm_last_octet.Contains('-'))
                                    {
                                        string[] ip_range = nm_last_octet.Split('-');
                                        long min_ip = Convert.ToInt64(nm_prefix + (int.Parse(ip_range[0])).ToString("D3"));
                                        long max_ip = Convert.ToInt64(nm_prefix + (int.Parse(ip_range[1])).ToString("D3"));
                                        if (nm_scan >= min_ip && nm_scan <= max_ip)
                                        {
                                            group_id = nm_scan_value;
                                            break;
                                        }
                                    }
                                    if (nm_last_octet.Contains(','))
                                    {
                                        string[] ip_list = nm_last_octet.Split(',');
                                        bool ip_check = false;
                                        foreach (string ip in ip_list)
                                        {
                                            if (nm_scan.ToString("D12") == nm_prefix + (int.Parse(ip)).ToString("D3"))
                                            {
                                                ip_check = true;
                                                break;
                                            }
                                        }
                                        if (ip_check)
                                        {
                                            group_id = nm_scan_value;
                                            break;
                                        }
                                    }
                                    if (!nm_last_octet.Contains('-') && !nm_last_octet.Contains(',') && !nm_last_octet.Contains('/'))
                                    {
                                        // A plain address matches only itself. A last octet that
                                        // mixes forms, such as "5-7,9", fails int.Parse and ends
                                        // the lookup in the catch.
                                        if (nm_scan.ToString("D12") == nm_prefix + (int.Parse(nm_last_octet)).ToString("D3"))
                                        {
                                            group_id = nm_scan_value;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("error aquiring mfp-groupname. exception: " + ex.ToString(), log_file, "ERROR");
                    }

                    // write data
                    // syntax: order pipe,capacitypct-K;order-K,capacitypct-C;order-C,capacitypct-M;order-M,capacitypct-Y;order-Y,capacitypct-tonerbag;order tonerbag,capacitypct-other1;order-other1,capacitypct-other2;order-other2,vapacitypct-other3;order-other3,
                    // capacity-other4;order-other4,capacity-other5;order-other5,capacity-other6;order-other6,capacity-other7;order-other7,capacity-other8;order-other8,capacity-other9;order-other9
                    // capacity indicates how much capacity of the supply is left
                    // change-sensor-data if pipe changes from 1 to 2 - query pcounter record only if change of replace-supply is detected
                    // (toshiba gives extremely unstable counter data so preventing flooding change-recordings is mandatory
                    // security-lock at default: min 20% pdt change before changes are recorded
                    try
                    {
                        // The whole file update sits in one try, so any failure in it ends in the
                        // general error log below.
                        if (!skip_fail)
                        {
                            // Throws InvalidDataException for a serial with characters not allowed
                            // in file names; the catch below then logs it and no file is written.
                            ensure_plain_file_name(serial_output + ".rdb");
                            string db_file = db_dir + "\\" + serial_output + ".rdb";
                            string config_generate = generate_config_ver;
                            Boolean config_renew = false;
                            // A new or converted file gets this scan's time as its first scan; an
                            // existing one keeps header column 7.
                            string firstscan_datetime = scan_datetime;

                            // Semicolons are the field separator of the file, so they become
                            // commas, e.g. "Floor 2; Room 5" turns into "Floor 2, Room 5".
                            device_location = device_location.Replace(';', ',');
                            device_name = device_name.Replace(';', ',');
                            device_hostname = device_hostname.Replace(';', ',');

                            // replace hostname with custom dns entry if configured
                            if (!string.IsNullOrEmpty(override_dnsname))
                            {
                                // $DNS$ in the configured template is replaced by the hostname
                                // read, so a template like "$DNS$-lab" gives the hostname followed
                                // by "-lab".
                                device_hostname = override_dnsname.Replace("$DNS$", device_hostname);
                            }

                            // Order request for devices without a stored value: a black reading
                            // sets "0", option "1" requests for every such device, and option "2"
                            // only when a vendor probe matched. Without a black reading it stays
                            // "-1".
                            if (o_black >= 0)
                            {
                                supplyorder_requested = "0";
                                if (activate_order_new_mfp == "1")
                                {
                                    supplyorder_requested = "1";
                                }
                                if (activate_order_new_mfp == "2")
                                {
                                    if (manuf_adminpage != "generic")
                                    {
                                        supplyorder_requested = "1";
                                    }
                                }
                            }
                            // Only an existing file is compared with the new reading, so
                            // replacement counting and mails need at least one earlier scan.
                            if (File.Exists(db_file))
                            {
                                //read current db
                                string[] header_line = File.ReadLines(db_file).ElementAtOrDefault(2).Split(';');
                                // The file's final line is taken as the newest history row.
                                string[] first_history_line = File.ReadLines(db_file).Last().Split(';');

                                // A first line marked "[converted" forces a header rewrite and
                                // keeps this scan as the first scan instead of reading column 7.
                                if (File.ReadLines(db_file).First().Contains("[converted"))
                                {
                                    config_renew = true;
                                }
                                else
                                {
                                    firstscan_datetime = header_line[7];
                                }
                                // The header is rewritten when the stored version, address,
                                // hostname, group or location differs from the current values, or
                                // when the order column is empty.
                                if (header_line[0] != generate_config_ver)
                                {
                                    config_renew = true;
                                }
                                if (header_line[3] != printer_ip)
                                {
                                    config_renew = true;
                                }
                                if (header_line[4] != device_hostname)
                                {
                                    config_renew = true;
                                }
                                if (header_line[5] != group_id)
                                {
                                    config_renew = true;
                                }
                                if (header_line[6] != device_location)
                                {
                                    config_renew = true;
                                }
                                if (header_line[8] == "")
                                {
                                    config_renew = true;
                                }
                                if (header_line[8] != "")
                                {
                                    // A stored order value wins over the one derived above, so a
                                    // value set in the file carries over to later scans.
                                    supplyorder_requested = header_line[8]; // do not change if preset by file
                                }

                                // levels and ordered flags of the last reading
                                int old_level_black = int.Parse(first_history_line[5]);
                                int old_level_cyan = int.Parse(first_history_line[7]);
                                int old_level_magenta = int.Parse(first_history_line[9]);
                                int old_level_yellow = int.Parse(first_history_line[11]);
                                int old_level_tb = int.Parse(first_history_line[13]);
                                int old_level_other1 = int.Parse(first_history_line[15]);
                                int old_level_other2 = int.Parse(first_history_line[17]);
                                int old_level_other3 = int.Parse(first_history_line[19]);
                                int old_level_other4 = int.Parse(first_history_line[21]);
                                int old_level_other5 = int.Parse(first_history_line[23]);
                                int old_level_other6 = int.Parse(first_history_line[25]);
                                int old_level_other7 = int.Parse(first_history_line[27]);
                                int old_level_other8 = int.Parse(first_history_line[29]);
                                int old_level_other9 = int.Parse(first_history_line[31]);
                                string old_ordered_black = first_history_line[6];
                                string old_ordered_cyan = first_history_line[8];
                                string old_ordered_magenta = first_history_line[10];
                                string old_ordered_yellow = first_history_line[12];
                                string old_ordered_tb = first_history_line[14];
                                string old_ordered_other1 = first_history_line[16];
                                string old_ordered_other2 = first_history_line[18];
                                string old_ordered_other3 = first_history_line[20];
                                string old_ordered_other4 = first_history_line[22];
                                string old_ordered_other5 = first_history_line[24];
                                string old_ordered_other6 = first_history_line[26];
                                string old_ordered_other7 = first_history_line[28];
                                string old_ordered_other8 = first_history_line[30];
                                string old_ordered_other9 = first_history_line[32];


                                // notication values
                                bool notify_c_black = false;
                                bool notify_c_cyan = false;
                                bool notify_c_magenta = false;
                                bool notify_c_yellow = false;
                                bool notify_c_tb = false;
                                bool notify_c_other1 = false;
                                bool notify_c_other2 = false;
                                bool notify_c_other3 = false;
                                bool notify_c_other4 = false;
                                bool notify_c_other5 = false;
                                bool notify_c_other6 = false;
                                bool notify_c_other7 = false;
                                bool notify_c_other8 = false;
                                bool notify_c_other9 = false;

                                // used-supplies counts stored in the header
                                int used_supplies_black = int.Parse(header_line[9]);
                                int used_supplies_cyan = int.Parse(header_line[10]);
                                int used_supplies_magenta = int.Parse(header_line[11]);
                                int used_supplies_yellow = int.Parse(header_line[12]);
                                int used_supplies_tb = int.Parse(header_line[13]);
                                int used_supplies_other1 = int.Parse(header_line[14]);
                                int used_supplies_other2 = int.Parse(header_line[15]);
                                int used_supplies_other3 = int.Parse(header_line[16]);
                                int used_supplies_other4 = int.Parse(header_line[17]);
                                int used_supplies_other5 = int.Parse(header_line[18]);
                                int used_supplies_other6 = int.Parse(header_line[19]);
                                int used_supplies_other7 = int.Parse(header_line[20]);
                                int used_supplies_other8 = int.Parse(header_line[21]);
                                int used_supplies_other9 = int.Parse(header_line[22]);

                                // A header rewrite keeps the stored replacement counts.
                                rc_black = used_supplies_black;
                                rc_cyan = used_supplies_cyan;
                                rc_magenta = used_supplies_magenta;
                                rc_yellow = used_supplies_yellow;
                                rc_tb = used_supplies_tb;
                                rc_other1 = used_supplies_other1;
                                rc_other2 = used_supplies_other2;
                                rc_other3 = used_supplies_other3;
                                rc_other4 = used_supplies_other4;
                                rc_other5 = used_supplies_other5;
                                rc_other6 = used_supplies_other6;
                                rc_other7 = used_supplies_other7;
                                rc_other8 = used_supplies_other8;
                                rc_other9 = used_supplies_other9;

                                // replace conditions
                                if (o_black > old_level_black + 20 && o_black >= 70 && old_level_black >= 0)
                                {
                                    // A replacement is counted when the level rises by more than
                                    // 20 points to at least 70 from a known earlier level. 12 to
                                    // 95 counts; 60 to 75 does not, since 75 is not above 80; -1
                                    // to 100 does not. Counting also forces a header rewrite to
                                    // store the new count.
                                    rc_black = used_supplies_black + 1;
                                    config_renew = true;
                                }
                                // An open order stays open until the level reaches 70: ordered at
                                // 8, a reading of 5 keeps "1", and a fresh cartridge at 100 resets
                                // it to "0".
                                if (old_ordered_black == "1")
                                {
                                    if (o_black >= 70)
                                    {
                                        supply_ordered_black = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_black = "1";
                                    }
                                }
                                else
                                {
                                    // With no open order, a known level at or below notify_level_k
                                    // raises a notification if notifications are on and supplies
                                    // are requested. notify_level_k must parse as an integer,
                                    // otherwise the whole update ends in the general catch.
                                    if (o_black <= int.Parse(notify_level_k) && o_black >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_black = true;
                                    }
                                }
                                // Cyan, magenta and yellow follow the black rules, with
                                // notify_level_cmy as threshold.
                                if (o_cyan > old_level_cyan + 20 && o_cyan >= 70 && old_level_cyan >= 0)
                                {
                                    rc_cyan = used_supplies_cyan + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_cyan == "1")
                                {
                                    if (o_cyan >= 70)
                                    {
                                        supply_ordered_cyan = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_cyan = "1";
                                    }
                                }
                                else
                                {
                                    if (o_cyan <= int.Parse(notify_level_cmy) && o_cyan >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_cyan = true;
                                    }
                                }
                                if (o_magenta > old_level_magenta + 20 && o_magenta >= 70 && old_level_magenta >= 0)
                                {
                                    rc_magenta = used_supplies_magenta + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_magenta == "1")
                                {
                                    if (o_magenta >= 70)
                                    {
                                        supply_ordered_magenta = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_magenta = "1";
                                    }
                                }
                                else
                                {
                                    if (o_magenta <= int.Parse(notify_level_cmy) && o_magenta >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_magenta = true;
                                    }
                                }
                                if (o_yellow > old_level_yellow + 20 && o_yellow >= 70 && old_level_yellow >= 0)
                                {
                                    rc_yellow = used_supplies_yellow + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_yellow == "1")
                                {
                                    if (o_yellow >= 70)
                                    {
                                        supply_ordered_yellow = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_yellow = "1";
                                    }
                                }
                                else
                                {
                                    if (o_yellow <= int.Parse(notify_level_cmy) && o_yellow >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_yellow = true;
                                    }
                                }
                                // There are two tonerbag modes. "1" orders when the container
                                // reads low. Any other value orders a reserve after the container
                                // was swapped. In both modes -8 is handled like a low reading and
                                // -3 like a fresh container.
                                if (order_tb_at_near_empty == "1")
                                {
                                    // order tb supplies at near-empty
                                    // negative values (-8, -3) indicate invalid data
                                    if (old_ordered_tb == "1")
                                    {
                                        // In near-empty mode an open order closes on -3 or on a
                                        // reading of 70 or more.
                                        if (o_tonerbag == -3 || o_tonerbag >= 70)   // negative reading = data invalid/counter at 0% = new toner-bag
                                        {
                                            supply_ordered_tb = "0";
                                        }
                                        else
                                        {
                                            supply_ordered_tb = "1";
                                        }
                                    }
                                    else
                                    {
                                        // && binds tighter than ||, so this reads -8, or a level
                                        // from 0 up to notify_level_other. With a threshold of 10,
                                        // readings of 7 and -8 notify, while -3 does not.
                                        if ((o_tonerbag == -8 || o_tonerbag <= int.Parse(notify_level_other) && o_tonerbag >= 0) && (notifications == "1" && supplyorder_requested == "1"))
                                        {
                                            notify_c_tb = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // order tb supplies at near-full (waste toner full)
                                    // negative values (-8, -3) indicate invalid data
                                    if (old_ordered_tb == "1")
                                    {
                                        // In the other mode an open order closes once the
                                        // container reads -8 or low again.
                                        if (o_tonerbag == -8 || o_tonerbag <= int.Parse(notify_level_other) && o_tonerbag >= 0)   // negative reading = data invalid
                                        {
                                            supply_ordered_tb = "0";
                                        }
                                        else
                                        {
                                            supply_ordered_tb = "1";
                                        }
                                    }
                                    else
                                    {
                                        // The reserve is ordered on the swap itself: the previous
                                        // reading was -8 or low and the current one is -3 or at
                                        // least 70, e.g. 5 then 100 with a threshold of 10.
                                        if ((old_level_tb == -8 || old_level_tb <= int.Parse(notify_level_other) && old_level_tb >= 0) && (o_tonerbag == -3 || o_tonerbag >= 70) && (notifications == "1" && supplyorder_requested == "1"))
                                        {
                                            notify_c_tb = true;
                                        }
                                        // negative values (-8, -3) indicate invalid data
                                    }
                                }
                                // The same swap also counts a replacement, in both modes.
                                if ((old_level_tb == -8 || old_level_tb <= int.Parse(notify_level_other) && old_level_tb >= 0) && (o_tonerbag == -3 || o_tonerbag >= 70))
                                {
                                    rc_tb = used_supplies_tb + 1;
                                    config_renew = true;
                                }
                                // The nine other slots follow the black rules, with
                                // notify_level_other as threshold.
                                if (o_other1 > old_level_other1 + 20 && o_other1 >= 70 && old_level_other1 >= 0)
                                {
                                    rc_other1 = used_supplies_other1 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other1 == "1")
                                {
                                    if (o_other1 >= 70)
                                    {
                                        supply_ordered_other1 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other1 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other1 <= int.Parse(notify_level_other) && o_other1 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other1 = true;
                                    }
                                }
                                if (o_other2 > old_level_other2 + 20 && o_other2 >= 70 && old_level_other2 >= 0)
                                {
                                    rc_other2 = used_supplies_other2 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other2 == "1")
                                {
                                    if (o_other2 >= 70)
                                    {
                                        supply_ordered_other2 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other2 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other2 <= int.Parse(notify_level_other) && o_other2 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other2 = true;
                                    }
                                }
                                if (o_other3 > old_level_other3 + 20 && o_other3 >= 70 && old_level_other3 >= 0)
                                {
                                    rc_other3 = used_supplies_other3 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other3 == "1")
                                {
                                    if (o_other3 >= 70)
                                    {
                                        supply_ordered_other3 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other3 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other3 <= int.Parse(notify_level_other) && o_other3 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other3 = true;
                                    }
                                }
                                if (o_other4 > old_level_other4 + 20 && o_other4 >= 70 && old_level_other4 >= 0)
                                {
                                    rc_other4 = used_supplies_other4 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other4 == "1")
                                {
                                    if (o_other4 >= 70)
                                    {
                                        supply_ordered_other4 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other4 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other4 <= int.Parse(notify_level_other) && o_other4 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other4 = true;
                                    }
                                }
                                if (o_other5 > old_level_other5 + 20 && o_other5 >= 70 && old_level_other5 >= 0)
                                {
                                    rc_other5 = used_supplies_other5 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other5 == "1")
                                {
                                    if (o_other5 >= 70)
                                    {
                                        supply_ordered_other5 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other5 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other5 <= int.Parse(notify_level_other) && o_other5 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other5 = true;
                                    }
                                }
                                if (o_other6 > old_level_other6 + 20 && o_other6 >= 70 && old_level_other6 >= 0)
                                {
                                    rc_other6 = used_supplies_other6 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other6 == "1")
                                {
                                    if (o_other6 >= 70)
                                    {
                                        supply_ordered_other6 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other6 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other6 <= int.Parse(notify_level_other) && o_other6 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other6 = true;
                                    }
                                }
                                if (o_other7 > old_level_other7 + 20 && o_other7 >= 70 && old_level_other7 >= 0)
                                {
                                    rc_other7 = used_supplies_other7 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other7 == "1")
                                {
                                    if (o_other7 >= 70)
                                    {
                                        supply_ordered_other7 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other7 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other7 <= int.Parse(notify_level_other) && o_other7 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other7 = true;
                                    }
                                }

                                if (o_other8 > old_level_other8 + 20 && o_other8 >= 70 && old_level_other8 >= 0)
                                {
                                    rc_other8 = used_supplies_other8 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other8 == "1")
                                {
                                    if (o_other8 >= 70)
                                    {
                                        supply_ordered_other8 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other8 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other8 <= int.Parse(notify_level_other) && o_other8 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other8 = true;
                                    }
                                }
                                if (o_other9 > old_level_other9 + 20 && o_other9 >= 70 && old_level_other9 >= 0)
                                {
                                    rc_other9 = used_supplies_other9 + 1;
                                    config_renew = true;
                                }
                                if (old_ordered_other9 == "1")
                                {
                                    if (o_other9 >= 70)
                                    {
                                        supply_ordered_other9 = "0";
                                    }
                                    else
                                    {
                                        supply_ordered_other9 = "1";
                                    }
                                }
                                else
                                {
                                    if (o_other9 <= int.Parse(notify_level_other) && o_other9 >= 0 && (notifications == "1" && supplyorder_requested == "1"))
                                    {
                                        notify_c_other9 = true;
                                    }
                                }

                                // notice-mechanism
                                // creating mail if limitvalue is reached and if somebody should inform
                                if (notify_c_black || notify_c_cyan || notify_c_magenta || notify_c_yellow || notify_c_tb || notify_c_other1 || notify_c_other2 || notify_c_other3 || notify_c_other4 || notify_c_other5 || notify_c_other6 || notify_c_other7 || notify_c_other8 || notify_c_other9)
                                {
                                    // The mail is built only here, inside the existing-file
                                    // branch. On success it sets the order flags; on any failure
                                    // the flags stay unset, so the next scan can try again.
                                    try
                                    {
                                        // The _pre flags mark supplies added only because they are
                                        // close to their threshold; they get the soon-reached note
                                        // in the mail.
                                        bool notify_pre_black = false;
                                        bool notify_pre_cyan = false;
                                        bool notify_pre_magenta = false;
                                        bool notify_pre_yellow = false;
                                        bool notify_pre_tb = false;
                                        bool notify_pre_other1 = false;
                                        bool notify_pre_other2 = false;
                                        bool notify_pre_other3 = false;
                                        bool notify_pre_other4 = false;
                                        bool notify_pre_other5 = false;
                                        bool notify_pre_other6 = false;
                                        bool notify_pre_other7 = false;
                                        bool notify_pre_other8 = false;
                                        bool notify_pre_other9 = false;
                                        // Once a mail goes out, supplies within the tolerance
                                        // above their threshold are added too. With a threshold of
                                        // 10 and a tolerance of 5, a level of 14 is added and 16
                                        // is not. Supplies with an open order are left out.
                                        if (o_black <= int.Parse(notify_level_k) + int.Parse(notify_tolerance_k_tb) && o_black >= 0 && !notify_c_black && old_ordered_black != "1")
                                        {
                                            notify_c_black = true;
                                            notify_pre_black = true;
                                        }
                                        if (o_cyan <= int.Parse(notify_level_cmy) + int.Parse(notify_tolerance_cmy_drum) && o_cyan >= 0 && !notify_c_cyan && old_ordered_cyan != "1")
                                        {
                                            notify_c_cyan = true;
                                            notify_pre_cyan = true;
                                        }
                                        if (o_magenta <= int.Parse(notify_level_cmy) + int.Parse(notify_tolerance_cmy_drum) && o_magenta >= 0 && !notify_c_magenta && old_ordered_magenta != "1")
                                        {
                                            notify_c_magenta = true;
                                            notify_pre_magenta = true;
                                        }
                                        if (o_yellow <= int.Parse(notify_level_cmy) + int.Parse(notify_tolerance_cmy_drum) && o_yellow >= 0 && !notify_c_yellow && old_ordered_yellow != "1")
                                        {
                                            notify_c_yellow = true;
                                            notify_pre_yellow = true;
                                        }
                                        // The tonerbag is added this way only in near-empty mode,
                                        // using the black/tonerbag tolerance.
                                        if (order_tb_at_near_empty == "1")
                                        {
                                            // tb order at near-empty
                                            if (o_tonerbag <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_k_tb) && o_tonerbag >= 0 && !notify_c_tb && old_ordered_tb != "1")
                                            {
                                                notify_c_tb = true;
                                                notify_pre_tb = true;
                                            }
                                        }
                                        // The other slots use the colour tolerance.
                                        if (o_other1 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other1 >= 0 && !notify_c_other1 && old_ordered_other1 != "1")
                                        {
                                            notify_c_other1 = true;
                                            notify_pre_other1 = true;
                                        }
                                        if (o_other2 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other2 >= 0 && !notify_c_other2 && old_ordered_other2 != "1")
                                        {
                                            notify_c_other2 = true;
                                            notify_pre_other2 = true;
                                        }
                                        if (o_other3 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other3 >= 0 && !notify_c_other3 && old_ordered_other3 != "1")
                                        {
                                            notify_c_other3 = true;
                                            notify_pre_other3 = true;
                                        }
                                        if (o_other4 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other4 >= 0 && !notify_c_other4 && old_ordered_other4 != "1")
                                        {
                                            notify_c_other4 = true;
                                            notify_pre_other4 = true;
                                        }
                                        if (o_other5 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other5 >= 0 && !notify_c_other5 && old_ordered_other5 != "1")
                                        {
                                            notify_c_other5 = true;
                                            notify_pre_other5 = true;
                                        }
                                        if (o_other6 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other6 >= 0 && !notify_c_other6 && old_ordered_other6 != "1")
                                        {
                                            notify_c_other6 = true;
                                            notify_pre_other6 = true;
                                        }
                                        if (o_other7 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other7 >= 0 && !notify_c_other7 && old_ordered_other7 != "1")
                                        {
                                            notify_c_other7 = true;
                                            notify_pre_other7 = true;
                                        }
                                        if (o_other8 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other8 >= 0 && !notify_c_other8 && old_ordered_other8 != "1")
                                        {
                                            notify_c_other8 = true;
                                            notify_pre_other8 = true;
                                        }
                                        if (o_other9 <= int.Parse(notify_level_other) + int.Parse(notify_tolerance_cmy_drum) && o_other9 >= 0 && !notify_c_other9 && old_ordered_other9 != "1")
                                        {
                                            notify_c_other9 = true;
                                            notify_pre_other9 = true;
                                        }

                                        string mail_subject = "";
                                        string mail_body = "";
                                        // add_desc, when set, is appended to the subject and named
                                        // in the opening sentence. The body is HTML, so these
                                        // values are inserted as markup.
                                        if (!string.IsNullOrEmpty(add_desc))
                                        {
                                            mail_subject = "Verbrauchsmaterial-Bestellung Kd. " + cust_no + " - " + add_desc;
                                            mail_body = "Das <b>" + device_name + "</b> (#" + serial_output + ") des Kunden mit der Kundennummer <b>" + cust_no + "</b> - <b>" + add_desc + "</b> benötigt folgendes Verbrauchsmaterial:<br>";
                                        }
                                        else
                                        {
                                            mail_subject = "Verbrauchsmaterial-Bestellung Kd. " + cust_no;
                                            mail_body = "Das <b>" + device_name + "</b> (#" + serial_output + ") des Kunden mit der Kundennummer <b>" + cust_no + "</b> benötigt folgendes Verbrauchsmaterial:<br>";
                                        }
                                        if (notify_c_black)
                                        {
                                            // Each flagged supply adds one bold line with a colour
                                            // swatch, followed by the soon-reached note when it
                                            // was only added because of its tolerance.
                                            mail_body += "<br><b>&#9608 Toner Schwarz (K)</b>";
                                            if (notify_pre_black)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_cyan)
                                        {
                                            mail_body += "<br><b><font color='#00FFFF'>&#9608</font> Toner Cyan (C)</b>";
                                            if (notify_pre_cyan)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_magenta)
                                        {
                                            mail_body += "<br><b><font color='#FF00FF'>&#9608</font> Toner Magenta (M)</b>";
                                            if (notify_pre_magenta)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_yellow)
                                        {
                                            mail_body += "<br><b><font color='#FFFF00'>&#9608</font> Toner Gelb (Y)</b>";
                                            if (notify_pre_yellow)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_tb)
                                        {
                                            mail_body += "<br><b><font color='#009000'>&#9608</font> Resttonerbehälter (TB)</b>";
                                            if (notify_pre_tb)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                            // additional information for near-full version
                                            if (order_tb_at_near_empty == "0")
                                            {
                                                // Only the exact value "0" adds the
                                                // swapped-container note.
                                                mail_body += " (als neue Reserve, Kunde hat Resttonerbehälter getauscht)";
                                            }
                                        }
                                        if (notify_c_other1)
                                        {
                                            // The other slots are labelled with the description
                                            // the device reported for them.
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other1_type + "</b>";
                                            if (notify_pre_other1)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other2)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other2_type + "</b>";
                                            if (notify_pre_other2)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other3)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other3_type + "</b>";
                                            if (notify_pre_other3)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other4)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other4_type + "</b>";
                                            if (notify_pre_other4)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other5)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other5_type + "</b>";
                                            if (notify_pre_other5)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other6)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other6_type + "</b>";
                                            if (notify_pre_other6)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other7)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other7_type + "</b>";
                                            if (notify_pre_other7)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other8)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other8_type + "</b>";
                                            if (notify_pre_other8)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (notify_c_other9)
                                        {
                                            mail_body += "<br><b><font color='#555555'>&#9608</font> " + o_other9_type + "</b>";
                                            if (notify_pre_other9)
                                            {
                                                mail_body += " (Schwellwert bald erreicht)";
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(notify_remark))
                                        {
                                            // The configured remark is inserted as it is, HTML
                                            // included.
                                            mail_body += "<br><br><b><font color='FF0000'><u>Wichtiger Hinweis:</u></font></b><br><b>" + notify_remark + "</b>";
                                        }
                                        mail_body += "<br><br><u>Maschinen-Gruppe:</u><br>";
                                        // Group and location fall back to a fixed not-configured
                                        // text when they are empty.
                                        if (!string.IsNullOrEmpty(group_id))
                                        {
                                            mail_body += group_id;
                                        }
                                        else
                                        {
                                            mail_body += "nicht konfiguriert";
                                        }
                                        mail_body += "<br><br><u>Maschinen-Standort:</u><br>";
                                        if (!string.IsNullOrEmpty(device_location))
                                        {
                                            mail_body += device_location;
                                        }
                                        else
                                        {
                                            mail_body += "nicht konfiguriert";
                                        }
                                        mail_body += "<br><br><u>Aktuelle Füllstände:</u>";

                                        // display supply-replacements (if any)
                                        if (o_black != -1)
                                        {
                                            mail_body += "<br>Schwarz (K): " + o_black.ToString() + "%";
                                        }
                                        if (old_ordered_black == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_cyan != -1)
                                        {
                                            mail_body += "<br>Cyan (C): " + o_cyan.ToString() + "%";
                                        }
                                        if (old_ordered_cyan == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_magenta != -1)
                                        {
                                            mail_body += "<br>Magenta (M): " + o_magenta.ToString() + "%";
                                        }
                                        if (old_ordered_magenta == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_yellow != -1)
                                        {
                                            mail_body += "<br>Gelb (Y): " + o_yellow.ToString() + "%";
                                        }
                                        if (old_ordered_yellow == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        // Tonerbag wording: -3 shows OK, 0 full, -8 nearly full,
                                        // -1 nothing, and any other value the remaining percent.
                                        switch (o_tonerbag)
                                        {
                                            case -3:
                                                mail_body += "<br>Resttonerbehälter (TB): OK";
                                                if (order_tb_at_near_empty == "0" && notify_c_tb)
                                                {
                                                    mail_body += " (neuer Behälter eingesetzt)";
                                                }
                                                break;
                                            case 0:
                                                mail_body += "<br>Resttonerbehälter (TB): voll";
                                                break;
                                            case -1:
                                                break;
                                            case -8:
                                                mail_body += "<br>Resttonerbehälter (TB): fast voll";
                                                break;
                                            default:
                                                mail_body += "<br>Resttonerbehälter (TB) Kapazität verbleibend: " + o_tonerbag.ToString() + "%";
                                                break;
                                        }
                                        if (old_ordered_tb == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other1 != -1)
                                        {
                                            mail_body += "<br>" + o_other1_type + ": " + o_other1.ToString() + "%";
                                        }
                                        if (old_ordered_other1 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other2 != -1)
                                        {
                                            mail_body += "<br>" + o_other2_type + ": " + o_other2.ToString() + "%";
                                        }
                                        if (old_ordered_other2 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other3 != -1)
                                        {
                                            mail_body += "<br>" + o_other3_type + ": " + o_other3.ToString() + "%";
                                        }
                                        if (old_ordered_other3 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other4 != -1)
                                        {
                                            mail_body += "<br>" + o_other4_type + ": " + o_other4.ToString() + "%";
                                        }
                                        if (old_ordered_other4 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other5 != -1)
                                        {
                                            mail_body += "<br>" + o_other5_type + ": " + o_other5.ToString() + "%";
                                        }
                                        if (old_ordered_other5 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other6 != -1)
                                        {
                                            mail_body += "<br>" + o_other6_type + ": " + o_other6.ToString() + "%";
                                        }
                                        if (old_ordered_other6 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other7 != -1)
                                        {
                                            mail_body += "<br>" + o_other7_type + ": " + o_other7.ToString() + "%";
                                        }
                                        if (old_ordered_other7 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other8 != -1)
                                        {
                                            mail_body += "<br>" + o_other8_type + ": " + o_other8.ToString() + "%";
                                        }
                                        if (old_ordered_other8 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        if (o_other9 != -1)
                                        {
                                            mail_body += "<br>" + o_other9_type + ": " + o_other9.ToString() + "%";
                                        }
                                        if (old_ordered_other9 == "1")
                                        {
                                            mail_body += " (schon bestellt)";
                                        }
                                        // calculate and display consumtion from counter
                                        mail_body += "<br><br><u>Materialverbrauch (seit " + header_line[7] + "):</u>";
                                        if (o_black != -1)
                                        {
                                            mail_body += "<br>Schwarz (K): " + rc_black.ToString() + "-mal getauscht";
                                        }
                                        if (o_cyan != -1)
                                        {
                                            mail_body += "<br>Cyan (C): " + rc_cyan.ToString() + "-mal getauscht";
                                        }
                                        if (o_magenta != -1)
                                        {
                                            mail_body += "<br>Magenta (M): " + rc_magenta.ToString() + "-mal getauscht";
                                        }
                                        if (o_yellow != -1)
                                        {
                                            mail_body += "<br>Gelb (Y): " + rc_yellow.ToString() + "-mal getauscht";
                                        }
                                        if (o_tonerbag != -1)
                                        {
                                            mail_body += "<br>Resttonerbehälter (TB): " + rc_tb.ToString() + "-mal getauscht";
                                        }
                                        if (o_other1 != -1)
                                        {
                                            mail_body += "<br>" + o_other1_type + ": " + rc_other1.ToString() + "-mal getauscht";
                                        }
                                        if (o_other2 != -1)
                                        {
                                            mail_body += "<br>" + o_other2_type + ": " + rc_other2.ToString() + "-mal getauscht";
                                        }
                                        if (o_other3 != -1)
                                        {
                                            mail_body += "<br>" + o_other3_type + ": " + rc_other3.ToString() + "-mal getauscht";
                                        }
                                        if (o_other4 != -1)
                                        {
                                            mail_body += "<br>" + o_other4_type + ": " + rc_other4.ToString() + "-mal getauscht";
                                        }
                                        if (o_other5 != -1)
                                        {
                                            mail_body += "<br>" + o_other5_type + ": " + rc_other5.ToString() + "-mal getauscht";
                                        }
                                        if (o_other6 != -1)
                                        {
                                            mail_body += "<br>" + o_other6_type + ": " + rc_other6.ToString() + "-mal getauscht";
                                        }
                                        if (o_other7 != -1)
                                        {
                                            mail_body += "<br>" + o_other7_type + ": " + rc_other7.ToString() + "-mal getauscht";
                                        }
                                        if (o_other8 != -1)
                                        {
                                            mail_body += "<br>" + o_other8_type + ": " + rc_other8.ToString() + "-mal getauscht";
                                        }
                                        if (o_other9 != -1)
                                        {
                                            mail_body += "<br>" + o_other9_type + ": " + rc_other9.ToString() + "-mal getauscht";
                                        }
                                        // The configured thresholds and tolerances are printed as
                                        // the stored strings.
                                        mail_body += "<br><br><u>Konfigurierte Melde-Intervalle:</u>" +
                                                       "<br>K: " + notify_level_k + "% " +
                                                       "Color: " + notify_level_cmy + "% " +
                                                       "Sonstige: " + notify_level_other + "%" +
                                                       "<br>Toleranz K/TB: " + notify_tolerance_k_tb + "% " +
                                                       "Toleranz Color/Sonstige: " + notify_tolerance_cmy_drum + "%";


                                        mail_body += "<br><br><u>Aktueller Zählerstand:</u>";
                                        // The page counter is always shown; the other counters
                                        // only when they were read.
                                        mail_body += "<br>Gesamt-Druckzähler: " + p_counter.ToString();
                                        if (bw_counter != -1)
                                        {
                                            mail_body += "<br>SW-Druckzähler: " + bw_counter.ToString();
                                        }
                                        if (col_counter != -1)
                                        {
                                            mail_body += "<br>Farb-Druckzähler: " + col_counter.ToString();
                                        }
                                        if (scn_counter != -1)
                                        {
                                            mail_body += "<br>Scanzähler: " + scn_counter.ToString();
                                        }

                                        mail_body += "<br><br><u>Zeitpunkt der Abfrage:</u>";
                                        // The mail shows the time of sending, which can differ
                                        // from scan_datetime when the SNMP reads took long.
                                        mail_body += "<br>" + DateTime.Now.ToString("dd.MM.yyyy HH.mm") + " Uhr";

                                        mail_body += "<br><br><u>Programmversion:</u>";
                                        mail_body += "<br>v" + prg_version;

                                        // Any send_mail result other than "internal mime error"
                                        // counts as sent. Only then do the flagged supplies get
                                        // order flag "1", which suppresses repeat mails for them
                                        // until their level reaches 70 again.
                                        if (send_mail(notify_address, notify_cc, mail_subject, mail_body, "", false) != "internal mime error")
                                        {
                                            string ordertype = "";
                                            if (notify_c_black)
                                            {
                                                supply_ordered_black = "1";
                                                ordertype += " black";
                                            }
                                            if (notify_c_cyan)
                                            {
                                                supply_ordered_cyan = "1";
                                                ordertype += " cyan";
                                            }
                                            if (notify_c_magenta)
                                            {
                                                supply_ordered_magenta = "1";
                                                ordertype += " magenta";
                                            }
                                            if (notify_c_yellow)
                                            {
                                                supply_ordered_yellow = "1";
                                                ordertype += " yellow";
                                            }
                                            if (notify_c_tb)
                                            {
                                                supply_ordered_tb = "1";
                                                ordertype += " tonerbag";
                                            }
                                            if (notify_c_other1)
                                            {
                                                supply_ordered_other1 = "1";
                                                ordertype += " " + o_other1_type;
                                            }
                                            if (notify_c_other2)
                                            {
                                                supply_ordered_other2 = "1";
                                                ordertype += " " + o_other2_type;
                                            }
                                            if (notify_c_other3)
                                            {
                                                supply_ordered_other3 = "1";
                                                ordertype += " " + o_other3_type;
                                            }
                                            if (notify_c_other4)
                                            {
                                                supply_ordered_other4 = "1";
                                                ordertype += " " + o_other4_type;
                                            }
                                            if (notify_c_other5)
                                            {
                                                supply_ordered_other5 = "1";
                                                ordertype += " " + o_other5_type;
                                            }
                                            if (notify_c_other6)
                                            {
                                                supply_ordered_other6 = "1";
                                                ordertype += " " + o_other6_type;
                                            }
                                            if (notify_c_other7)
                                            {
                                                supply_ordered_other7 = "1";
                                                ordertype += " " + o_other7_type;
                                            }
                                            if (notify_c_other8)
                                            {
                                                supply_ordered_other8 = "1";
                                                ordertype += " " + o_other8_type;
                                            }
                                            if (notify_c_other9)
                                            {
                                                supply_ordered_other9 = "1";
                                                ordertype += " " + o_other9_type;
                                            }
                                            // ordertype lists the flagged supplies for the log
                                            // line.
                                            WriteLog("supply-request for " + printer_ip + " / " + serial_output + " is set. ordered supplies:" + ordertype, log_file, "INFO");
                                        }
                                        else
                                        {
                                            WriteLog("critical error sending notification mail for " + printer_ip + " / " + serial_output + ". request has not been set.", log_file, "ERROR");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception while building or sending the mail leaves
                                        // the order flags untouched.
                                        WriteLog("critical error sending notification mail for " + printer_ip + " / " + serial_output + ". request has not been set. exception: " + ex.ToString(), log_file, "ERROR");
                                    }
                                }
                            }
                            else
                            {
                                // A new file always gets a header.
                                config_renew = true;
                            }

                            string header_lines = "";
                            // A rewrite builds both section markers, both column-name lines and
                            // the header values, with column names taken from the current _type
                            // suffixes. Without a rewrite header_lines stays empty and only the
                            // row goes to write_db_file.
                            if (config_renew)
                            {
                                //write initial dataset
                                header_lines = "$$device-info$$\r\ndb_version;mfp_devtype;mfp_serialnumber;mfp_ip;mfp_hostname;mfp_group;mfp_location;first_scan;order_supplies;used_supplies_" + o_black_type + ";used_supplies_" + o_cyan_type + ";used_supplies_" + o_magenta_type + ";used_supplies_" + o_yellow_type + ";used_supplies_" + o_tonerbag_type + ";used_supplies_" + o_other1_type + ";used_supplies_" + o_other2_type + ";used_supplies_" + o_other3_type + ";used_supplies_" + o_other4_type + ";used_supplies_" + o_other5_type + ";used_supplies_" + o_other6_type + ";used_supplies_" + o_other7_type + ";used_supplies_" + o_other8_type + ";used_supplies_" + o_other9_type +
                                              "\r\n" + generate_config_ver + ";" + device_name + ";" + serial_output + ";" + printer_ip + ";" + device_hostname + ";" + group_id + ";" + device_location + ";" + firstscan_datetime + ";" + supplyorder_requested + ";" + rc_black + ";" + rc_cyan + ";" + rc_magenta + ";" + rc_yellow + ";" + rc_tb + ";" + rc_other1 + ";" + rc_other2 + ";" + rc_other3 + ";" + rc_other4 + ";" + rc_other5 + ";" + rc_other6 + ";" + rc_other7 + ";" + rc_other8 + ";" + rc_other9 +
                                              "\r\n\r\n$$device-history$$\r\nscan_datetime;mfp_pcounter;mfp_bwcounter;mfp_colcounter;mfp_scncounter;supply_level_" + o_black_type + ";supply_ordered_" + o_black_type + ";supply_level_" + o_cyan_type + ";supply_ordered_" + o_cyan_type + ";supply_level_" + o_magenta_type + ";supply_ordered_" + o_magenta_type + ";supply_level_" + o_yellow_type + ";supply_ordered_" + o_yellow_type + ";supply_level_" + o_tonerbag_type + ";supply_ordered_" + o_tonerbag_type + ";supply_level_" + o_other1_type + ";supply_ordered_" + o_other1_type + ";supply_level_" + o_other2_type + ";supply_ordered_" + o_other2_type + ";supply_level_" + o_other3_type + ";supply_ordered_" + o_other3_type + ";supply_level_" + o_other4_type + ";supply_ordered_" + o_other4_type + ";supply_level_" + o_other5_type + ";supply_ordered_" + o_other5_type + ";supply_level_" + o_other6_type + ";supply_ordered_" + o_other6_type + ";supply_level_" + o_other7_type + ";supply_ordered_" + o_other7_type + ";supply_level_" + o_other8_type + ";supply_ordered_" + o_other8_type + ";supply_level_" + o_other9_type + ";supply_ordered_" + o_other9_type;
                            }

                            //write scandata
                            string history_row = "";
                            // 33 fields: the time, four counters, then level and flag for each of
                            // the fourteen supplies, in the order they are read back above.
                            history_row = scan_datetime + ";" + p_counter.ToString() + ";" + bw_counter.ToString() + ";" + col_counter.ToString() + ";" + scn_counter.ToString() + ";" + o_black.ToString() + ";" + supply_ordered_black + ";" + o_cyan.ToString() + ";" + supply_ordered_cyan + ";" + o_magenta.ToString() + ";" + supply_ordered_magenta + ";" + o_yellow.ToString() + ";" + supply_ordered_yellow + ";" + o_tonerbag.ToString() + ";" + supply_ordered_tb + ";" + o_other1.ToString() + ";" + supply_ordered_other1 + ";" + o_other2.ToString() + ";" + supply_ordered_other2 + ";" + o_other3.ToString() + ";" + supply_ordered_other3 + ";" + o_other4.ToString() + ";" + supply_ordered_other4 + ";" + o_other5.ToString() + ";" + supply_ordered_other5 + ";" + o_other6.ToString() + ";" + supply_ordered_other6 + ";" + o_other7.ToString() + ";" + supply_ordered_other7 + ";" + o_other8.ToString() + ";" + supply_ordered_other8 + ";" + o_other9.ToString() + ";" + supply_ordered_other9;
                            result_file = write_db_file(db_file, header_lines, history_row);
                            // write_db_file reports failure as "error"; the same string is also
                            // returned to the caller in the result field.
                            if (result_file != "error")
                            {
                                WriteLog("SNMP data from " + printer_ip + " (" + manuf_adminpage + ") successfully written to database.", log_file, "INFO");
                            }
                            else
                            {
                                WriteLog("error writing db file for " + printer_ip + " (" + manuf_adminpage + ").", log_file, "ERROR");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse failures, a too-short file, an invalid file name and similar
                        // errors end here. An error before the write means no row is stored for
                        // this scan.
                        WriteLog("general error with db file. exception: " + ex.ToString(), log_file, "ERROR");
                    }

                    // department-mode
                    // version 1: toshiba e-STUDIO-e-Bridge - based device statistics
                    if (dept_mode == "1")
                    {
                        // Department mode reads per-department counters only for the label set by
                        // the first vendor probe.
                        if (manuf_adminpage == "TOSHIBA e-BRIDGE")
                        {
                            string o_dept_name;
                            int p_counter_copy;
                            int p_counter_print;
                            int p_counter_fax;
                            int p_counter_scan;
                            int p_counter_other1;
                            int p_counter_other2;
                            int p_counter_other3;
                            int p_counter_other4;
                            int scn_counter_scan;
                            int scn_counter_fax;
                            int scn_counter_other1;
                            int scn_counter_other2;
                            int scn_counter_other3;
                            int dept_pcounter;
                            int dept_scounter;
                            int dept_total_counter;
                            string dept_data_file;

                            // creating department database directory
                            try
                            {
                                // The department directory is created on demand; a failure is
                                // logged and the loop below still runs.
                                if (!Directory.Exists(db_dept_dir))
                                {
                                    Directory.CreateDirectory(db_dept_dir);
                                    WriteLog("department database directory created.", log_file, "INFO");
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog("error creating dept-database-folder. exception: " + ex.ToString(), log_file, "ERROR");
                            }
                            // execute loop if necessary (max 1000 cost centers) / name 00000 results in end of loop
                            o_dept_name = "";
                            // Department entries 1 to 1000 are read one by one. The name "00000"
                            // ends the loop, and an empty or unreadable name skips the entry, so a
                            // device without the table still costs up to 1000 queries.
                            for (int o_line = 1; o_line < 1001; o_line++)
                            {
                                //read and write department-id to dept_data_file

                                // The counters start at 0 for every department, so a failed read
                                // never writes the previous department's counts.
                                p_counter_print = 0;
                                p_counter_copy = 0;
                                p_counter_fax = 0;
                                p_counter_scan = 0;
                                p_counter_other1 = 0;
                                p_counter_other2 = 0;
                                p_counter_other3 = 0;
                                p_counter_other4 = 0;
                                scn_counter_scan = 0;
                                scn_counter_fax = 0;
                                scn_counter_other1 = 0;
                                scn_counter_other2 = 0;
                                scn_counter_other3 = 0;

                                // read department-name
                                o_dept_name = "";
                                try
                                {
                                    SNMP.Open(printer_ip, community, retry, timeout);
                                    // A failing read leaves the name empty, and the entry is
                                    // skipped.
                                    o_dept_name = (string)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.3.1." + o_line);
                                    SNMP.Close();
                                }
                                catch
                                {
                                    SNMP.Close();
                                }

                                // check if payload found - break and end loop if o_dept_name is 00000 (system identifier)
                                if (o_dept_name == "00000")
                                {
                                    // Entries after "00000" are never read.
                                    break;
                                }
                                if (!string.IsNullOrEmpty(o_dept_name))
                                {
                                    // retrieve counters
                                    // department counters present
                                    header_depts = "1";
                                    try
                                    {
                                        // A failing read stops the remaining reads; the counters
                                        // not yet read stay at 0.
                                        SNMP.Open(printer_ip, community, retry, timeout);
                                        p_counter_copy = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.5.1." + o_line);
                                        p_counter_print = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.6.1." + o_line);
                                        p_counter_fax = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.7.1." + o_line);
                                        p_counter_scan = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.8.1." + o_line);
                                        p_counter_other1 = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.13.1." + o_line);
                                        p_counter_other2 = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.14.1." + o_line);
                                        p_counter_other3 = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.55.1." + o_line);
                                        p_counter_other4 = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.56.1." + o_line);
                                        scn_counter_scan = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.17.1." + o_line);
                                        scn_counter_fax = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.18.1." + o_line);
                                        scn_counter_other1 = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.19.1." + o_line);
                                        scn_counter_other2 = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.20.1." + o_line);
                                        scn_counter_other3 = (int)SNMP.Get(".1.3.6.1.4.1.1129.2.3.50.1.3.21.5.1.24.1." + o_line);
                                        SNMP.Close();
                                    }
                                    catch
                                    {
                                        SNMP.Close();
                                    }
                                    // Example: copy 100, print 250 and the other page counters 0
                                    // give 350 pages; scan 40 and fax 10 give 50; the total is
                                    // 400.
                                    dept_pcounter = p_counter_copy + p_counter_print + p_counter_fax + p_counter_scan + p_counter_other1 + p_counter_other2 + p_counter_other3 + p_counter_other4;
                                    dept_scounter = scn_counter_scan + scn_counter_fax + scn_counter_other1 + scn_counter_other2 + scn_counter_other3;
                                    dept_total_counter = dept_pcounter + dept_scounter;
                                    // One file per department and device, named
                                    // department_serial.rdc.
                                    dept_data_file = db_dept_dir + "\\" + o_dept_name + "_" + serial_output + ".rdc";
                                    // creating department data file header if file not already exists
                                    // rewrite existent file
                                    try
                                    {
                                        // A department name with characters not allowed in file
                                        // names throws; the catch logs it and the loop moves on to
                                        // the next entry.
                                        ensure_plain_file_name(o_dept_name + "_" + serial_output + ".rdc");
                                        string file_header = "";
                                        // The header is passed only when the file does not exist
                                        // yet.
                                        if (!File.Exists(dept_data_file))
                                        {
                                            file_header = "$$department-history$$\r\nscan_datetime;dept_pcounter;dept_bwcounter;dept_colcounter;dept_scncounter";
                                        }
                                        // After the time come dept_total_counter, dept_scounter,
                                        // dept_pcounter and a fixed 0, in that order.
                                        string history_row = scan_datetime + ";" + dept_total_counter.ToString() + ";" + dept_scounter.ToString() + ";" + dept_pcounter.ToString() + ";0";
                                        string result_file_dept = write_db_file(dept_data_file, file_header, history_row);
                                        WriteLog("updated department db file: " + dept_data_file, log_file, "INFO");
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLog("general error with dept db file. exception: " + ex.ToString(), log_file, "ERROR");
                                    }
                                }
                            }
                        }
                    }
                }
                // Returned for every device whose serial was read, including those skipped for a
                // missing page counter.
                return device_name + ";" + serial_output + ";" + result_file + ";" + header_depts;
            }
            else
            {
                // No file is touched for a device without a serial.
                SNMP = null;
                return "";
            }
        }

        /// <summary>
        /// Throws InvalidDataException for an empty name or one containing any character listed by
        /// Path.GetInvalidFileNameChars, e.g. "AB/12.rdb". Dots pass, so ".rdb" itself is accepted.
        /// </summary>
        private static void ensure_plain_file_name(string file_name)
        {
            if (string.IsNullOrEmpty(file_name) || file_name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new InvalidDataException("invalid characters in file name: " + file_name);
            }
        }
    }
}
