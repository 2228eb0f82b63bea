/*
 * Holds the kiosk's single delivery session in static state and drives it from two sources:
 * keystrokes that gobbleKey buffers until Return, and line-based commands from a TCP client, which
 * handleMessage runs on the UI thread. Both feed processInput, which branches on the page shown in
 * the main window's frame. On the idle page a scanned prescription starts a session on the signing
 * page and an ID card opens the ID-card page. On the signing page more prescriptions are added, or
 * collection is recorded for every listed script. goHome ends a session by clearing the shared
 * fields and returning to idle, and each page change is reported to the peer as a MODE message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.Windows.Threading;

namespace rxpod_wpf
{
    class backend
    {
        /// <summary>
        /// Characters typed so far for the current scan; emptied when Return is pressed.
        /// </summary>
        public static StringBuilder sbInput = new StringBuilder();
        public static MainWindow mwref = null;
        /// <summary>
        /// Zone letter of the current session; set by the first accepted script or an ID card, and
        /// cleared by goHome.
        /// </summary>
        public static string zone = null;
        /// <summary>
        /// Patient number of the current session; every later script must belong to it, and goHome
        /// clears it.
        /// </summary>
        public static int? patientid = null;
        /// <summary>
        /// Script ids gathered for the current session, without duplicates; every delivery update
        /// loops over this list.
        /// </summary>
        public static List<int> scripts = new List<int>();
        public static string idcard = null;
        /// <summary>
        /// Connection string for the session's zone, read by outstanding, so it must be set before
        /// outstanding runs.
        /// </summary>
        public static string connectionstring = null;

        /// <summary>
        /// Set by addScript when a scan is rejected or repeats a listed script, so the idle page
        /// stays put instead of opening the signing page; cleared when consumed and by goHome.
        /// </summary>
        private static bool skipError = false;

        /// <summary>
        /// Single shared one-shot timer; each setTimeout call replaces it.
        /// </summary>
        public static DispatcherTimer dTimeout;

        public static client tcpClient;

        /// <summary>
        /// Replaces the TCP client, subscribes handleMessage to its messages and connects; LEFT
        /// only goes out if the connection is then up, since sendMessage drops messages otherwise.
        /// </summary>
        public static void setupClient(string address, int port) {
            tcpClient = new client(address, port);
            tcpClient.ConnMessage += handleMessage;
            tcpClient.connect();
            if (mwref.left)
            {
                sendMessage("LEFT");
            }
        }
        /// <summary>
        /// Messages may arrive off the UI thread, so all handling runs synchronously on the main
        /// window's dispatcher, and the frame and session state are only touched there.
        /// </summary>
        private static void handleMessage(string _cmd)
        {
            mwref.Dispatcher.Invoke((Action)(() =>
            {
                // The command is the upper-cased text before the first colon and the value is the
                // text between the first and second colons, with carriage returns removed; e.g.
                // addscript:123 followed by a carriage return gives command ADDSCRIPT and value
                // 123.
                string cmd = _cmd.ToUpper().Replace("\r","").Split(':')[0];
                string value = "";
                if (_cmd.Split(':').Length > 1)
                {
                    value = _cmd.ToUpper().Replace("\r", "").Split(':')[1];
                }

                switch (cmd)
                {
                    case "TERMINATE":
                        processInput("TERMINATE");
                        break;
                    case "CANCEL":
                        goHome();
                        break;
                    case "SCRIPTS":
                        sendScripts();
                        break;
                    // POD goes through the same path as a scan, so a remote value is handled
                    // exactly like scanned input on the current page.
                    case "POD":
                        processInput(value);
                        break;
                    // ADDSCRIPT and REMSCRIPT change the list directly, without the database
                    // checks a scan goes through; the value must parse as an integer.
                    case "ADDSCRIPT":
                        if (!scripts.Contains(Int32.Parse(value)))
                        {
                            scripts.Add(Int32.Parse(value));
                        }
                        break;
                    case "REMSCRIPT":
                        if (scripts.Contains(Int32.Parse(value)))
                        {
                            scripts.Remove(Int32.Parse(value));
                        }
                        break;
                    case "PATIENT":
                        sendPatient();
                        break;
                    // Reports the current page by its XAML source name; any page other than the
                    // signing or ID-card page counts as idle.
                    case "MODE":
                        if (mwref.frameMain.CurrentSource.ToString().EndsWith("podding.xaml"))
                        {
                            sendMessage("MODE:POD");
                        }
                        else if (mwref.frameMain.CurrentSource.ToString().EndsWith("idcard.xaml"))
                        {
                            sendMessage("MODE:IDCARD");
                        }
                        else
                        {
                            sendMessage("MODE:IDLE");
                        }
                        break;
                }
            }), DispatcherPriority.Normal, null);
        }
        /// <summary>
        /// Every outgoing message is newline-terminated; with no client or no connection the
        /// message is dropped without error.
        /// </summary>
        private static void sendMessage(string msg){
            if (!msg.EndsWith("\n"))
            {
                msg = string.Format("{0}\n", msg);
            }
            if (tcpClient != null && tcpClient.isConnected)
            {
                tcpClient.sendMessage(msg);
            }
        }
        /// <summary>
        /// Replies SCRIPTS:12,34 for scripts 12 and 34, or a bare SCRIPTS when the list is empty.
        /// </summary>
        private static void sendScripts(){
            if (scripts.Count > 0)
            {
                sendMessage(string.Format("SCRIPTS:{0}", string.Join(",",scripts.Select(x => x.ToString()).ToArray())));
            }
            else {
                sendMessage("SCRIPTS");
            }
        }
        /// <summary>
        /// Replies e.g. PATIENT:AI42 for zone A and patient 42, and sends nothing when either is
        /// unset.
        /// </summary>
        private static void sendPatient() {
            if (patientid != null && zone != null)
            {
                sendMessage(string.Format("PATIENT:{0}I{1}", zone, patientid));
            }
        }
        /// <summary>
        /// Runs job once after time seconds. Any earlier pending job is cancelled because the
        /// previous timer is stopped and replaced, so only the latest errorBox or noticeBox
        /// auto-hide is pending at a time.
        /// </summary>
        public static void setTimeout(EventHandler job, int time){
            if(dTimeout != null){
                dTimeout.Stop();
                dTimeout = null;
            }
            dTimeout = new DispatcherTimer();
            dTimeout.Interval = new TimeSpan(0, 0, 0, time);
            // This handler is added before job, so the timer is already stopped when job runs and
            // it fires only once.
            dTimeout.Tick += (sender, e) => {
                dTimeout.Stop(); //after one tick, stop (disabling the timer)
            };
            dTimeout.Tick += job; //add job to timers ticks
            dTimeout.Start(); //start timer
        }
        /// <summary>
        /// Builds up scanner input one key at a time; Return hands the buffer to processInput and
        /// empties it.
        /// </summary>
        public static void gobbleKey(System.Windows.Input.Key key)
        {
            if (key == System.Windows.Input.Key.Return)
            {
                processInput(sbInput.ToString());
                sbInput.Clear();
                return;
            }
            char input;
            System.Windows.Input.KeyConverter kc = new System.Windows.Input.KeyConverter();
            input = kc.ConvertToString(key)[0];
            // A NumPad key will need to be bettern sorted, because ToString returns e.g.
            // NumPad8, and this needs trimming down...
            if (key.ToString().Length > 0)
            {
                // For NumPad keys the digit is the last character of the key name, so NumPad8
                // gives 8. Other keys with names longer than two characters, such as Space or
                // LeftShift, are ignored, while short names like A are appended as their first
                // character.
                if (key.ToString().StartsWith("NumPad"))
                {
                    input = kc.ConvertToString(key)[kc.ConvertToString(key).Length - 1];
                }
                else if (key.ToString().Length > 2)
                {
                    // Not interested in a non NumPad key...
                    return;
                }
            }
            sbInput.Append(input);
        }
        public static void terminator()
        {
            Environment.Exit(0);
        }
        /// <summary>
        /// Entry point for every scan and remote POD command. TERMINATE and UPDATE work on any
        /// page; other input depends on whether the idle or the signing page is showing, and on any
        /// other page it does nothing further.
        /// </summary>
        public static void processInput(string input)
        {
            // Send the focus back to the Frame.
            mwref.frameMain.Focus();

            // First, check that a client connection exists...
            if (tcpClient == null || !tcpClient.isConnected) {
                // Reconnects on each input while disconnected, so a lost connection is retried the
                // next time something is scanned.
                setupClient(mwref.ip, mwref.port);
            }


            if (input == "TERMINATE")
            {
                // The countdown runs on its own thread so the UI keeps updating; errorBox marshals
                // each message to the UI thread, showing 3, 2 and 1 seconds with a one-second
                // auto-hide before the process exits.
                System.Threading.Thread thread = new System.Threading.Thread(delegate()
                {
                    int seconds = 3;
                    do
                    {
                        errorBox(string.Format("System will shutdown in {0} seconds...", seconds), 1);
                        System.Threading.Thread.Sleep(1000); //Will sleep for 1000ms (1s)
                        seconds--;
                    } while (seconds > 0);
                    terminator();
                });
                thread.Start();
                return;
            }
            if (input == "UPDATE")
            {
                mwref.autoUpdater.ForceCheckForUpdate();
                return;
            }
            if (mwref.frameMain.CurrentSource.ToString().EndsWith("idle.xaml"))
            {
                // First, try and get a script Id
                if ((addScript(checkScript(input))) != null)
                {
                    // addScript returns -1 rather than null for a rejected or repeated script, so
                    // this branch is entered; skipError then keeps the idle page showing without
                    // the generic error, and checkScript has already shown its own message where
                    // it has one.
                    if (skipError) {
                        skipError = false;
                        return;
                    }
                    // checkScript set zone for the first accepted script, so the session's
                    // connection string can now be resolved for outstanding.
                    connectionstring = DBsettings.getConnectStringForPrefix(zone);
                    mwref.frameMain.Navigate(new Uri("podding.xaml", UriKind.Relative));
                    mwref.icoID.Visibility = mwref.icoSignature.Visibility = Visibility.Visible;
                    sendMessage("MODE:POD");
                }
                else if (base_functions.getID(input) != null)
                {
                    // An ID card whose number matches a patient record opens the ID-card page,
                    // where both icons are hidden.
                    zone = base_functions.getZone(input);
                    patientid = base_functions.getID(input);
                    connectionstring = DBsettings.getConnectStringForPrefix(zone);
                    idcard = input;
                    mwref.frameMain.Navigate(new Uri("idcard.xaml", UriKind.Relative));
                    mwref.icoID.Visibility = mwref.icoSignature.Visibility = Visibility.Hidden;
                    sendMessage("MODE:IDCARD");
                }
                else {
                    // Input that is neither a known script nor a known patient card gets a
                    // four-second error.
                    errorBox("Not a valid Prescription/ID Card", 4);
                }
                return;
            }
            if (mwref.frameMain.CurrentSource.ToString().EndsWith("podding.xaml"))
            {

                // A further accepted script is just added to the session; checkScript refuses
                // scripts for another patient.
                if ((addScript(checkScript(input))) != null)
                {
                    // Script added...
                    return;
                }
                else if (input == "STAFF")
                {
                    // STAFF and FAMILY record collection for every listed script with that word in
                    // the pod column; outstanding must run before goHome, which clears the patient
                    // number and connection string it reads.
                    foreach (int script in scripts)
                    {
                        base_functions.runQuery(string.Format(@"UPDATE `scriptList` SET `binid` = '7', `date_delivered` = NOW(), `pod` = 'STAFF' WHERE `script_id` = '{0}'", script), zone);
                    }
                    outstanding();
                    goHome();
                }
                else if (input == "FAMILY")
                {
                    foreach (int script in scripts)
                    {
                        base_functions.runQuery(string.Format(@"UPDATE `scriptList` SET `binid` = '7', `date_delivered` = NOW(), `pod` = 'FAMILY' WHERE `script_id` = '{0}'", script), zone);
                    }
                    outstanding();
                    goHome();
                }
                else if (base_functions.isID(input))
                {
                    // The card must carry the session's patient number: for patient 42, AI42
                    // strips to I42 and matches, while I57 does not.
                    if (base_functions.stripZone(input) == string.Format("I{0}", patientid.Value))
                    {
                        foreach (int script in scripts)
                        {
                            base_functions.runQuery(string.Format(@"UPDATE `scriptList` SET `binid` = '7', `date_delivered` = NOW(), `pod` = 'IDCARD' WHERE `script_id` = '{0}'", script), zone);
                        }
                        outstanding();
                        goHome();
                    }
                    else
                    {
                        // Invalid ID
                        errorBox("Invalid ID Card", 3);
                        // The peer is told of the mismatch, and the session stays open on the
                        // signing page.
                        sendMessage("BADID");
                    }
                }
                else
                {
                    errorBox("Not a valid Prescription/ID Card", 5);
                }
            }
        }
        /// <summary>
        /// Ends the session: returns to idle, restores the idle icon layout and resets all session
        /// fields so the next scan starts fresh.
        /// </summary>
        public static void goHome()
        {
            mwref.frameMain.Navigate(new Uri("idle.xaml", UriKind.Relative));
            mwref.icoID.Visibility = Visibility.Visible;
            mwref.icoSignature.Visibility = Visibility.Hidden;
            patientid = null;
            zone = null;
            idcard = null;
            connectionstring = null;
            scripts.Clear();
            skipError = false;
            sendMessage("MODE:IDLE");
        }
        public static void errorBox(string msg, int hideDelay = 0)
        {
            // Also called from background threads, such as the shutdown countdown, so it re-enters
            // itself on the UI thread and waits for that to finish.
            if (!mwref.Dispatcher.CheckAccess())
            {
                mwref.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    errorBox(msg, hideDelay);
                }));
                return;
            }
            mwref.txtError.Text = msg;
            mwref.popupError.IsOpen = true;
            // With no delay the popup keeps StaysOpen false, so WPF closes it when the user clicks
            // outside it.
            mwref.popupError.StaysOpen = false;

            if (hideDelay > 0)
            {
                // With a delay it stays open regardless of clicks until the shared timer closes it
                // after hideDelay seconds; a later setTimeout call cancels this hide.
                mwref.popupError.StaysOpen = true;
                try
                {
                    backend.setTimeout((object sender, EventArgs e) =>
                        {
                            mwref.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                new Func<object, object>(delegate(object x)
                                {
                                    if (mwref.popupError.IsOpen)
                                    {
                                        mwref.popupError.IsOpen = false;
                                    }
                                    return null;
                                }), null);
                        }, hideDelay);
                }
                catch (Exception)
                { }
            }
        }
        /// <summary>
        /// Same as errorBox for the notice popup, with a default of three seconds, but without the
        /// thread check, so it must be called on the UI thread.
        /// </summary>
        public static void noticeBox(string msg, int hideDelay = 3) {
            mwref.txtNotice.Text = msg;
            mwref.popupNotice.IsOpen = true;
            mwref.popupNotice.StaysOpen = false;

            if (hideDelay > 0)
            {
                mwref.popupNotice.StaysOpen = true;
                try
                {
                    backend.setTimeout((object sender, EventArgs e) =>
                    {
                        mwref.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new Func<object, object>(delegate(object x)
                            {
                                if (mwref.popupNotice.IsOpen)
                                {
                                    mwref.popupNotice.IsOpen = false;
                                }
                                return null;
                            }), null);
                    }, hideDelay);
                }
                catch (Exception)
                { }
            }
        }
        /// <summary>
        /// Counts the session patient's rows in bins 5 and 6 of the session's database; 2 and 1
        /// show You have 3 items still outstanding!, and a total of zero shows nothing. It needs
        /// patientid and connectionstring, so callers run it before goHome.
        /// </summary>
        public static void outstanding() {
            string query = string.Format(
                       @"SELECT `labelled`.`count` AS `labelled`, `dispensed`.`count` AS `dispensed`
                                         FROM   (SELECT COUNT(`binid`) AS `count` FROM `scriptList` WHERE `patient_id` = '{0}' AND `binid` = '5') AS `labelled`,
                                                (SELECT COUNT(`binid`) AS `count` FROM `scriptList` WHERE `patient_id` = '{0}' AND `binid` = '6') AS `dispensed`",
                       patientid);
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionstring))
                {
                    conn.Open();
                    MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(query, conn);
                    MySql.Data.MySqlClient.MySqlDataReader rdr = cmd.ExecuteReader();
                    // Both subqueries are counts, so the query yields exactly one row.
                    rdr.Read();
                    int labelled = Convert.ToInt32(rdr["labelled"]);
                    int dispensed = Convert.ToInt32(rdr["dispensed"]);
                    int total = labelled + dispensed;
                    if (total > 0)
                    {
                        noticeBox(string.Format("You have {0} items still outstanding!", total), 3);
                    }
                }
        }
        /// <summary>
        /// Resolves a scan to a script id through getScript, then looks up its bin. It returns the
        /// id for bins 0, 2, 4, 5 and 6, -1 for bins 1, 3, 7 and 8 or a script for another patient,
        /// and null for input that is not a known script or a bin not listed. The -1 lets
        /// processInput tell a refused script from input that is no script at all.
        /// </summary>
        private static Int32? checkScript(string input) {
            Int32? script = base_functions.getScript(input);
            if (script != null)
            {
                string query = string.Format(
                    @"SELECT binid, patient_id
                                             FROM `scriptList`
                                             WHERE `script_id` = '{0}'",
                                                script);

                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(DBsettings.getConnectStringForPrefix(base_functions.getZone(input))))
                {
                    conn.Open();
                    MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(query, conn);
                    MySql.Data.MySqlClient.MySqlDataReader rdr = cmd.ExecuteReader();
                    rdr.Read();
                    switch (Convert.ToInt32(rdr["binid"])) {
                        case 3:
                            // Process completed
                            errorBox("Script has already been delivered");
                            return -1;
                        case 1:
                            // UnProcessed
                            return -1;
                        case 0: case 2: case 4: case 5: case 6:
                            // Ok
                            if (zone == null)
                            {
                                zone = base_functions.getZone(input);
                            }
                            // The first accepted script fixes the session's patient; later scripts
                            // must match it, so with patient 42 set, a script for patient 57 is
                            // refused.
                            if (patientid == null)
                            {
                                patientid = Convert.ToInt32(rdr["patient_id"]);
                            }
                            else if (Convert.ToInt32(rdr["patient_id"]) != patientid || patientid == null)
                            {
                                errorBox("Script is for a different patient!");
                                return -1;
                            }
                            return script;
                        case 7:
                            // Process completed
                            errorBox("Script has already been collected");
                            return -1;
                        case 8:
                            // Process completed
                            errorBox("Script items returned to shelf (Not Collected)");
                            return -1;
                        default:
                            return null;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Adds an accepted script and announces it with ADDSCRIPT. Null passes through; -1, or a
        /// script already listed, sets skipError and returns -1, so scanning script 123 twice adds
        /// it once.
        /// </summary>
        private static Int32? addScript(Int32? script) {
            if (script == null) {
                return null;
            }
            if (script == -1 || scripts.Contains((Int32)script)) {
                skipError = true;
                return -1;
            }
            scripts.Add((Int32)script);
            sendMessage(string.Format("ADDSCRIPT:{0}", script));
            return script;
        }
    }
}
