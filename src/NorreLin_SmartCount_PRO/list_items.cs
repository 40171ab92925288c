/*
 * Plain row types for three list views: devices with an order-supply check box whose ticked and
 * enabled states are set separately, address ranges with a group, and tasks with a schedule
 * warning flag. They hold only settable properties and no logic.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace NorreLin_SmartCount_PRO
{
    public class devicelist_item
    {
        public string col_name { get; set; }
        public string col_model { get; set; }
        public string col_serial { get; set; }
        public string col_ipaddress { get; set; }
        public string col_group { get; set; }
        public bool col_order_supply_checked { get; set; }
        public bool col_order_supply_enabled { get; set; }
        public string col_old_data { get; set; }
    }

    public class iplist_item
    {
        public string col_iprange { get; set; }
        public string col_group { get; set; }
    }

    public class tasklist_item
    {
        public string col_task { get; set; }
        public bool sched_warning { get; set; }
    }

}
