/*
 * Lets a user book a room for the company and date taken from the owning MainWindow. Window_Loaded
 * copies those two values into fields, fills the room list with the company's visible rooms and
 * fills the color list with the properties of Colors. The calendar handler writes the chosen date
 * into txtDate. btnInsert_Click joins that date with the start and duration text into timestamp
 * strings. It validates the inputs, counts existing bookings of the same room that overlap the new
 * slot, and inserts the reservation only when that count is zero, keeping the window disabled
 * while it works.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using Oracle.DataAccess.Client;

namespace RoomReservationSystemForOracle
{
    public partial class wNew : Window
    {
        /// <summary>
        /// Room rows (R_ID, ROOMNAME) that back cbRoomName; filled once on load.
        /// </summary>
        DataTable _dt = new DataTable();
        /// <summary>
        /// Company whose rooms and reservations are read and written; -1 until Window_Loaded copies
        /// it from the owner.
        /// </summary>
        int _CompanyID = -1;
        DateTime _date = DateTime.Today;
        
        public wNew()
        {
            InitializeComponent();
        }               

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OracleDataAdapter sda = new OracleDataAdapter();
            // The window must be shown with a MainWindow as Owner; another owner type makes this
            // cast throw, and with no owner the next line throws, both outside the try block.
            MainWindow mw = (MainWindow)this.Owner;

            _CompanyID = mw.CompanyID;
            _date = mw.Date;

            this.calReservationDate.SelectedDate = _date;

            string connstr = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;
            try
            {
                using (OracleConnection conn = new OracleConnection(connstr))
                {
                    using(OracleCommand comm = new OracleCommand())
                    {
                        comm.Connection = conn;
                        // Rooms whose Visible is not 1 are left out, so they cannot be booked
                        // here; the list comes back in R_ID order.
                        comm.CommandText = "SELECT R_ID, ROOMNAME FROM "
                            + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM
                        + " WHERE CompanyID = :p1 AND Visible = 1 ORDER BY R_ID";
                        OracleParameter oraParam1 = new OracleParameter("p1", _CompanyID);
                        comm.Parameters.Add(oraParam1);

                        sda.SelectCommand = comm;
                        // Fill opens and closes the connection itself, so no explicit Open is
                        // needed here.
                        sda.Fill(_dt);
                    }
                }
            }
            catch (Exception exp)
            {
                ConstLibrary.ShowErrorMessage(exp.Message, "");
                // On failure the combo boxes stay unbound, so btnInsert_Click will stop at the
                // room check.
                return;
            }

            cbRoomName.ItemsSource = _dt.DefaultView;
            cbRoomName.DisplayMemberPath = "ROOMNAME";
            // SelectedValue therefore yields R_ID, which btnInsert_Click parses as the room id.
            cbRoomName.SelectedValuePath = "R_ID";

            // Each item is a PropertyInfo, whose ToString text is the property type and name
            // separated by a space; the color name is later taken from the second part.
            cbColor.ItemsSource = typeof(Colors).GetProperties();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            // Disabled to block repeat clicks while checking and inserting; each early return
            // below re-enables it, and the finally block covers the database path.
            this.IsEnabled = false;
            if (cbRoomName.SelectedIndex == -1)
            {
                ConstLibrary.ShowErrorMessage("部屋が選択されていません。", "");
                this.IsEnabled = true;
                return;
            }

            if (txtLeader.Text.Trim().Length == 0)
            {
                ConstLibrary.ShowErrorMessage("代表者名が入力されていません。", "");
                this.IsEnabled = true;
                return;
            }

            if (cbColor.SelectedIndex == -1)
            {
                ConstLibrary.ShowErrorMessage("色が選択されていません。", "");
                this.IsEnabled = true;
                return;
            }

            
            // Hour and Minute are reused: first for the start time, then overwritten by the
            // duration checks.
            int Hour = -1;
            int Minute = -1;

            if (txtTime.Text.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            string strTime = txtTime.Text;
	        // Only the first two ':'-separated parts are parsed; "9:30" gives Hour 9 and Minute
	        // 30, while "930" has one part and is rejected at the minute check.
	        string[] s = strTime.Split(':');

	        if (!int.TryParse(s[0], out Hour))
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

	        if (Hour < 0 || Hour > 23)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

	        if (s.Length < 2 || !int.TryParse(s[1], out Minute))
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

	        if (Minute < 0 || Minute > 59)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            // The duration uses the same H:MM format and ranges as the start time, so the longest
            // booking is 23:59.
            if (txtTimeSpan.Text.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }
            string tStrTime = txtTimeSpan.Text;
	        string[] stSpan = tStrTime.Split(':');

	        if (!int.TryParse(stSpan[0], out Hour))
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

	        if (Hour < 0 || Hour > 23)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

	        if (stSpan.Length < 2 || !int.TryParse(stSpan[1], out Minute))
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

	        if (Minute < 0 || Minute > 59)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

	        // A zero-length booking cannot overlap anything and is refused.
	        if (Hour == 0 && Minute == 0)
	        {
                ConstLibrary.ShowErrorMessage("予約時間が0分です。", "");
                this.IsEnabled = true;
                return;
	        }

            OracleDataAdapter da = new OracleDataAdapter();
            DataTable dt = new DataTable();
            string connstr = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;
            // Both strings carry the selected date; the duration is written as a time of day on
            // that date, so the query can read its hour and minute as a length.
            string strTimeCombine = txtDate.Text + " " + txtTime.Text + ":00";
            string strSpanCombine = txtDate.Text + " " + txtTimeSpan.Text + ":00";
            int RoomID = int.Parse(cbRoomName.SelectedValue.ToString());

            try
            {
                using (OracleConnection conn = new OracleConnection(connstr))
                {
                    using (OracleCommand comm = new OracleCommand())
                    {
                        // Name binding is needed because :p1 appears several times and the
                        // parameters are added in a different order from the SQL; without it
                        // ODP.NET binds by position.
                        comm.BindByName = true;
                        comm.Connection = conn;
                        // Counts bookings of this company and room that overlap the new slot: the
                        // first test keeps entries starting before the new start by less than
                        // their own length, the second keeps entries starting after it by less
                        // than the new length, and whole days count as 1440 minutes. Example: an
                        // existing 10:00 booking of 1:30 (90 min) against a new 11:00 start gives
                        // 60 < 90 and -60 < the new length, so it counts; an 11:30 start gives 90
                        // < 90 and does not.
                        comm.CommandText = "SELECT COUNT(*) AS CNT FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_RESERVATION_LIST
                            + " TRL WHERE TRL.CompanyID = :p3 AND TRL.RoomID = :p4 AND "
                            + "EXTRACT(DAY FROM (:p1 - ReservationTime)) * 24 * 60 + EXTRACT(HOUR FROM (:p1 - ReservationTime)) * 60 + EXTRACT(MINUTE FROM (:p1 - ReservationTime)) < "
                            + "EXTRACT(HOUR FROM TRL.TimeSpan) * 60 + EXTRACT(MINUTE FROM TRL.TimeSpan) AND "
                            + "EXTRACT(DAY FROM (ReservationTime - :p1)) * 24 * 60 + "
                            + " EXTRACT(HOUR FROM (ReservationTime - :p1)) * 60 + EXTRACT(MINUTE FROM (ReservationTime - :p1)) < "
                            + "EXTRACT(HOUR FROM :p2) * 60 + EXTRACT(MINUTE FROM :p2)";
                        
                        OracleParameter oraParam1 = new OracleParameter("p1", OracleDbType.TimeStamp);
                        oraParam1.Value = strTimeCombine;

                        OracleParameter oraParam2 = new OracleParameter("p2", OracleDbType.TimeStamp);
                        oraParam2.Value = strSpanCombine;

                        OracleParameter oraParam3 = new OracleParameter("p3", OracleDbType.Int32);
                        oraParam3.Value = _CompanyID;

                        OracleParameter oraParam4 = new OracleParameter("p4", OracleDbType.Int32);
                        oraParam4.Value = RoomID;

                        comm.Parameters.Clear();
                        comm.Parameters.Add(oraParam1);
                        comm.Parameters.Add(oraParam2);
                        comm.Parameters.Add(oraParam3);
                        comm.Parameters.Add(oraParam4);
                        
                        da.SelectCommand = comm;
                        da.Fill(dt);

                        // COUNT(*) returns one row, so Rows[0] exists; a non-zero count aborts the
                        // booking, and the finally block re-enables the window.
                        if (dt.Rows[0]["CNT"].ToString().Length > 0)
                        {
                            if (int.Parse(dt.Rows[0]["CNT"].ToString()) > 0)
                            {
                                ConstLibrary.ShowErrorMessage("予約時間が重なっている件数が、" + dt.Rows[0]["CNT"].ToString() + "件あります。", "");
                                return;
                            }
                        }

                        // Reuses the same command; BindByName stays on, and the parameters are
                        // cleared and rebuilt for the insert.
                        comm.CommandText = "INSERT INTO " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_RESERVATION_LIST 
                        + "(CompanyID, LeaderName, DeletePassword, RoomID, ReservationDate, ReservationTime, TimeSpan, ColorName) VALUES(:p1,:p2,:p3,:p4,:p5,:p6,:p7,:p8)";

                        oraParam1 = new OracleParameter("p1", _CompanyID);
                        OracleParameter oraParam2s = new OracleParameter("p2", txtLeader.Text.Trim());
                        OracleParameter oraParam3s = new OracleParameter("p3", pbDelete.Password);
                        OracleParameter oraParam4s = new OracleParameter("p4", RoomID);
                        // ReservationDate is the raw txtDate text, while ReservationTime and
                        // TimeSpan get the combined date-time strings.
                        OracleParameter oraParam5s = new OracleParameter("p5", txtDate.Text);
                        OracleParameter oraParam6s = new OracleParameter("p6", strTimeCombine);
                        OracleParameter oraParam7s = new OracleParameter("p7", strSpanCombine);

                        string[] s2;
                        // The second part of the PropertyInfo text is the Colors property name,
                        // for example "Red", and is stored as ColorName.
                        s2 = cbColor.SelectedValue.ToString().Split(' ');
                        OracleParameter oraParam8s = new OracleParameter("p8", s2[1]);

                        comm.Parameters.Clear();
                        comm.Parameters.Add(oraParam1);
                        comm.Parameters.Add(oraParam2s);
                        comm.Parameters.Add(oraParam3s);
                        comm.Parameters.Add(oraParam4s);
                        comm.Parameters.Add(oraParam5s);
                        comm.Parameters.Add(oraParam6s);
                        comm.Parameters.Add(oraParam7s);
                        comm.Parameters.Add(oraParam8s);
                        // Opened explicitly because ExecuteNonQuery, unlike Fill, does not open
                        // the connection.
                        conn.Open();
                        comm.ExecuteNonQuery();
                        conn.Close();

                        ConstLibrary.ShowInfoMessage("部屋は予約されました。", "");
                    }
                }
            }
            catch (Exception exp)
            {
                ConstLibrary.ShowErrorMessage(exp.Message, "");
                return;
            }
            finally
            {
                // Runs on success, on the overlap return and after an error, so this path never
                // leaves the window disabled.
                this.IsEnabled = true;
            }
        }

        private void cbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string[] s = cbColor.SelectedValue.ToString().Split(' ');
            // The color name is turned back into a Color by ConstLibrary.GetColor to preview the
            // choice.
            lblSelectedColor.Background = new SolidColorBrush(ConstLibrary.GetColor(s[1]));
        }

        private void calReservation_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.calReservationDate.SelectedDate != null)
            {
                // Written as yyyy/MM/dd; btnInsert_Click appends the time text to this to build
                // both timestamp strings.
                this.txtDate.Text = this.calReservationDate.SelectedDate.Value.ToString("yyyy/MM/dd");
            }
        }
    }
}
