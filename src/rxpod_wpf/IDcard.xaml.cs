/*
 * Shows the page for the patient whose card was read. The constructor loads the patient's name, a
 * count of outstanding items and a grid of their prescriptions, then arms a timeout that returns
 * to the home screen. Every query keys on base_functions.getID(backend.idcard) and opens its own
 * MySQL connection. The grid rows are the query result plus two added columns, status and color,
 * which come from binid; the pod code is rewritten as a readable label. A press anywhere outside
 * the grid also goes home.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MySql.Data.MySqlClient;

namespace rxpod_wpf
{
    /// <summary>
    /// Interaction logic for idcard.xaml
    /// </summary>
    public partial class idcard : Page
    {
        public static System.Windows.Threading.DispatcherTimer dTimeout;

        public idcard()
        {
            InitializeComponent();
            reload();
            // The callback may not run on the UI thread, so goHome is queued on the dispatcher of
            // backend.mwref. The final 5 is passed unchanged to backend.setTimeout.
            backend.setTimeout((object sender, EventArgs e) =>
            {
                backend.mwref.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Threading.DispatcherOperationCallback)delegate
                {
                    backend.goHome();
                    return null;
                }, null);

            }, 5);

        }

        public void reload()
        {
            System.Data.DataTable orders = new System.Data.DataTable();
            String detailsQuery = @"SELECT *
                                         FROM `tblpatients`
                                         WHERE `number` = @number";
            using (MySqlConnection conn = new MySqlConnection(backend.connectionstring))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(detailsQuery, conn);
                cmd.Parameters.AddWithValue("@number", base_functions.getID(backend.idcard));
                MySqlDataReader detailsMysqlDataReader = cmd.ExecuteReader();
  
                detailsMysqlDataReader.Read();
                // The middle name is printed only when non-empty; for example, title "Dr", fname
                // "A", an empty middle name and surname "B" give "Dr A B".
                if (detailsMysqlDataReader["middlename"].ToString().Length > 0)
                {
                    txtName.Text = String.Format("{0} {1} {2} {3}", detailsMysqlDataReader["title"], detailsMysqlDataReader["fname"], detailsMysqlDataReader["middlename"], detailsMysqlDataReader["surname"]);
                }
                else
                {
                    txtName.Text = String.Format("{0} {1} {2}", detailsMysqlDataReader["title"], detailsMysqlDataReader["fname"], detailsMysqlDataReader["surname"]);
                }
            }

            // Counts prescriptions per bin so the summary can report bin 5 (Processing) and bin 6
            // (Ready for Collection) separately; rows for other bins are read and ignored.
            String ordersSummaryQuery = @"SELECT COUNT(*) AS `count`,`binid`
                                  FROM `scriptList`
                                  WHERE `patient_id` = @patientId
                                  GROUP BY `binid`";

            using (MySqlConnection conn2 = new MySqlConnection(backend.connectionstring))
            {
                conn2.Open();
                MySqlCommand cmd2 = new MySqlCommand(ordersSummaryQuery, conn2);
                cmd2.Parameters.AddWithValue("@patientId", base_functions.getID(backend.idcard));
                MySqlDataReader ordersSummaryMysqlDataReader = cmd2.ExecuteReader();
                int readyCount = 0, processingCount = 0;
                while (ordersSummaryMysqlDataReader.Read())
                {
                    switch (ordersSummaryMysqlDataReader["binid"].ToString())
                    {
                        case "5":
                            processingCount = Convert.ToInt32(ordersSummaryMysqlDataReader["count"]);
                            break;
                        case "6":
                            readyCount = Convert.ToInt32(ordersSummaryMysqlDataReader["count"]);
                            break;
                    }
                }

                // Example: 2 items in bin 5 and 1 in bin 6 give "You have 3 items outstanding of
                // which 1 are ready for collection". When only bin 5 has items, the shorter
                // message is used.
                if (readyCount == 0 && processingCount == 0)
                {
                    txtSubText.Text = "You have nothing outstanding";
                }
                else if (readyCount == 0)
                {
                    txtSubText.Text = String.Format("You have {0} items outstanding", processingCount);
                }
                else
                {
                    txtSubText.Text = String.Format("You have {0} items outstanding of which {1} are ready for collection", processingCount + readyCount, readyCount);
                }
            }

            // pod is converted to CHAR as cpod so that this string column can be overwritten with
            // display labels below.
            String ordersQuery = @"SELECT *, CONVERT(`pod`,CHAR) AS `cpod`
                                  FROM `scriptList`
                                  WHERE `patient_id` = @patientId ORDER BY `script_id` DESC";
            using (MySqlConnection ordersConn = new MySqlConnection(backend.connectionstring))
            {
                // Fill opens and closes the connection itself, which is why ordersConn is never
                // opened here.
                MySqlDataAdapter mySQLAdapter = new MySqlDataAdapter(ordersQuery, ordersConn);
                mySQLAdapter.SelectCommand.Parameters.AddWithValue("@patientId", base_functions.getID(backend.idcard));
                mySQLAdapter.Fill(orders);
            }
            // These columns are added after Fill, so they start empty on every row and are filled
            // by the binid switch.
            orders.Columns.Add("status",typeof(string));
            orders.Columns.Add("color", typeof(string));

            foreach (System.Data.DataRow row in orders.Rows)
            {
                // A NULL pod arrives as DBNull, whose ToString is empty, so it shows as "N/A".
                // NOPOD and any unlisted code both show "Signature".
                switch (row["cpod"].ToString())
                {
                    case "":
                        row["cpod"] = "N/A";
                        break;
                    case "HOUSEKEEPING":
                        row["cpod"] = "Cancelled";
                        break;
                    case "IDCARD":
                        row["cpod"] = "ID Card";
                        break;
                    case "STAFF":
                        row["cpod"] = "Staff";
                        break;
                    case "NOPOD":
                        row["cpod"] = "Signature";
                        break;
                    default:
                        row["cpod"] = "Signature";
                        break;

                }


                    // This switch runs after the cpod mapping so that its default case can
                    // overwrite cpod with "N/A" for rows outside bins 5 to 8.
                    switch (row["binid"].ToString())
                    {
                        case "5":
                            row["status"] = "Processing";
                            row["color"] = "LightYellow";
                            break;
                        case "6":
                            row["status"] = "Ready for Collection";
                            row["color"] = "LightGreen";
                            break;
                        case "7":
                            row["status"] = "Collected";
                            row["color"] = "LightBlue";
                            break;
                        case "8":
                            row["status"] = "Not Collected";
                            // For uncollected items the failure date is copied into
                            // date_delivered, so one column carries the date that matters.
                            row["date_delivered"] = row["date_failed"];
                            row["color"] = "Orange";
                            break;
                        default:
                            row["status"] = "Not For Collection";
                            row["color"] = "Pink";
                            row["cpod"] = "N/A";
                            break;
                    }
                

            }
            dgOrders.ItemsSource = orders.DefaultView;

        }

        /// <summary>
        /// PreviewMouseDown tunnels, so this runs before any child handles the press. The page
        /// stays open only when the press came from inside a DataGrid.
        /// </summary>
        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(FindVisualParent<DataGrid>(e.OriginalSource as DependencyObject) == null){
                 backend.goHome();
            }
        }

        /// <summary>
        /// Starts at the parent of obj, so obj itself is never tested. It matches the exact type
        /// only, so a subclass of parentItem is not found, and it returns null on reaching the
        /// root.
        /// </summary>
        private parentItem FindVisualParent<parentItem>(DependencyObject obj) where parentItem : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(obj);

            while (parent != null && !parent.GetType().Equals(typeof(parentItem)))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as parentItem;
        }
    }

}
