/*
 * Edits or deletes one reservation, which arrives in Tag as a ReservationData whose _dr row
 * supplies the current values. On load it fills the room list with the company's visible rooms and
 * the colour list with the Colors properties, then fills in the fields. Update validates the
 * input, checks the user, counts overlapping reservations other than this one, and writes the new
 * room, date, time, span and colour only when that count is zero. Delete checks the user only,
 * then closes the window if it succeeds. The window is disabled during each button action and
 * enabled again on every exit path.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Oracle.DataAccess.Client;

namespace RoomReservationSystemForOracle {
    /// <summary>
    /// wUpdate.xaml の相互作用ロジック
    /// </summary>
    public partial class wUpdate : Window {
        /// <summary>
        /// Rooms for the room combo box: R_ID is the value and ROOMNAME is the display text.
        /// </summary>
        private DataTable _dt = new DataTable();
        /// <summary>
        /// RL_ID of the reservation being edited. It is the key for update and delete, and the
        /// overlap count excludes it.
        /// </summary>
        private int _id = -1;
        /// <summary>
        /// Company of the edited row. It scopes the overlap count and the administrator lookup.
        /// </summary>
        private int _CompanyID = -1;

        public wUpdate() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            ReservationData rec = (ReservationData)this.Tag;
            // The items are PropertyInfo objects, whose text is "type name", for example
            // "System.Windows.Media.Color Red". The code below splits that text on the space and
            // reads part [1] as the colour name.
            this.cbColor.ItemsSource = typeof(System.Windows.Media.Colors).GetProperties();

            string connectionString = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;
            OracleDataAdapter sda = new OracleDataAdapter();
            try {
                using (OracleConnection ocon = new OracleConnection(connectionString)) {
                    using (OracleCommand cmd = new OracleCommand()) {
                        cmd.Connection = ocon;
                        cmd.CommandText = "SELECT R_ID, ROOMNAME FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = :p1 AND Visible = 1 ORDER BY R_ID";
                        OracleParameter p1 = new OracleParameter("p1", rec._dr["CompanyID"].ToString());
                        cmd.Parameters.Add(p1);
                        sda.SelectCommand = cmd;
                        sda.Fill(_dt);
                    }
                }
            } catch (Exception ex) {
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                // If the room query fails, no field is filled, and _id and _CompanyID stay at -1.
                return;
            }

            this.cbRoomName.ItemsSource = _dt.DefaultView;
            this.cbRoomName.DisplayMemberPath = "ROOMNAME";
            this.cbRoomName.SelectedValuePath = "R_ID";

            _CompanyID = int.Parse(rec._dr["CompanyID"].ToString());
            _id = int.Parse(rec._dr["RL_ID"].ToString());
            this.txtLeader.Text = rec._dr["LeaderName"].ToString();
            this.pbDelete.Password = rec._dr["DeletePassword"].ToString();

            // Time values need at least two colon-separated parts, and only hour and minute are
            // shown, so "09:30:00" becomes "09:30".
            string[] arr = rec._dr["ReservationTime"].ToString().Split(':');
            this.txtTime.Text = arr[0] + ':' + arr[1];
            string[] arrTS = rec._dr["TimeSpan"].ToString().Split(':');
            this.txtTimeSpan.Text = arrTS[0] + ':' + arrTS[1];
            this.calReservationDate.SelectedDate = DateTime.Parse(rec._dr["ReservationDate"].ToString());
            this.cbColor.Text = rec._dr["ColorName"].ToString();
            this.cbRoomName.SelectedValue = rec._dr["RoomID"].ToString();

            // Selects the colour item whose name part matches the stored ColorName. If none
            // matches, the selection stays as it is.
            for (int i = 0; i < cbColor.Items.Count; i++) {
                string[] str = cbColor.Items[i].ToString().Split(' ');
                if (str[1] == rec._dr["ColorName"].ToString()) {
                    this.cbColor.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// txtDate holds the date in yyyy/MM/dd form, and the update builds both of its timestamps
        /// from that text.
        /// </summary>
        private void calReservation_SelectedDatesChanged(object sender, SelectionChangedEventArgs e) {
            if (calReservationDate.SelectedDate != null) {
                txtDate.Text = calReservationDate.SelectedDate.Value.ToString("yyyy/MM/dd");
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e) {
            // The window stays disabled from here until a check fails or the finally block runs.
            this.IsEnabled = false;
            if (!CheckUserInputData()) {
                this.IsEnabled = true;
                return;
            }
            if (!CheckUser()) {
                this.IsEnabled = true;
                return;
            }
            // A start of 09:30 gives "<date> 09:30:00". The span uses the same date with the
            // duration written as a clock time, and the queries read only its hour and minute.
            string startDate = txtDate.Text + " " + txtTime.Text + ":00";
            string spanDate = txtDate.Text + " " + txtTimeSpan.Text + ":00";
            int id = int.Parse(cbRoomName.SelectedValue.ToString());            
            string connectionString = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;
            try {

                using (OracleConnection ocon = new OracleConnection(connectionString)) {
                    using (OracleCommand cmd = new OracleCommand()) {
                        OracleDataAdapter sda = new OracleDataAdapter();
                        DataTable dt = new DataTable();

                        cmd.BindByName = true;

                        cmd.Connection = ocon;
                        // Counts overlaps between the new booking and the company's other bookings
                        // in the same room. Two bookings overlap when (new start − existing start)
                        // < existing span and (existing start − new start) < new span. Existing
                        // 10:00 for 1:00 against a new booking at 10:30 for 0:30 gives 30 < 60 and
                        // −30 < 30, so they overlap. A new booking at 11:00 gives 60 < 60, which
                        // is false, so they do not. :p1 appears several times, so BindByName is
                        // needed.
                        cmd.CommandText = "SELECT COUNT(*) AS CNT FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_RESERVATION_LIST + " TRL WHERE TRL.CompanyID = :p3 AND TRL.RoomID = :p4 AND EXTRACT(DAY FROM (:p1 - ReservationTime)) * 24 * 60 + EXTRACT(HOUR FROM (:p1 - ReservationTime)) * 60 + EXTRACT(MINUTE FROM (:p1 - ReservationTime)) < EXTRACT(HOUR FROM TRL.TimeSpan) * 60 + EXTRACT(MINUTE FROM TRL.TimeSpan) AND EXTRACT(DAY FROM (ReservationTime - :p1)) * 24 * 60 +  EXTRACT(HOUR FROM (ReservationTime - :p1)) * 60 + EXTRACT(MINUTE FROM (ReservationTime - :p1)) < EXTRACT(HOUR FROM :p2) * 60 + EXTRACT(MINUTE FROM :p2) AND RL_ID <> :p5";
                        OracleParameter p1 = new OracleParameter("p1", OracleDbType.TimeStamp);
                        p1.Value = startDate;
                        OracleParameter p2 = new OracleParameter("p2", OracleDbType.TimeStamp);
                        p2.Value = spanDate;
                        OracleParameter p3 = new OracleParameter("p3", _CompanyID);
                        OracleParameter p4 = new OracleParameter("p4", id);
                        OracleParameter p5 = new OracleParameter("p5", OracleDbType.Decimal);
                        p5.Value = _id;
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(p1);
                        cmd.Parameters.Add(p2);
                        cmd.Parameters.Add(p3);
                        cmd.Parameters.Add(p4);
                        cmd.Parameters.Add(p5);
                        sda.SelectCommand = cmd;
                        sda.Fill(dt);
                        // Any nonzero count stops the update. The return runs the finally block,
                        // which enables the window again.
                        if (dt.Rows[0]["CNT"].ToString().Length > 0 && int.Parse(dt.Rows[0]["CNT"].ToString()) > 0) {
                            ConstLibrary.ShowErrorMessage("予約時間が重なっている件数が、" + dt.Rows[0]["CNT"].ToString() + "件あります。", "");
                            return;
                        }

                        cmd.Connection = ocon;
                        // The same command is reused. Clear drops the five overlap parameters
                        // before the six update parameters are bound.
                        cmd.CommandText = "UPDATE " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_RESERVATION_LIST + " SET RoomID = :p1, ReservationDate = :p2, ReservationTime = :p3, TimeSpan = :p4, ColorName = :p5 WHERE RL_ID = :p6";
                        p1 = new OracleParameter("p1", id);
                        // The date is bound as text, while the start and the span are bound as
                        // timestamps built from the same strings.
                        p2 = new OracleParameter("p2", txtDate.Text);
                        p3 = new OracleParameter("p3", OracleDbType.TimeStamp);
                        p3.Value = startDate;
                        p4 = new OracleParameter("p4", OracleDbType.TimeStamp);
                        p4.Value = spanDate;
                        // The colour name is part [1] of the selected item's "type name" text, as
                        // in the load handler.
                        string[] val = cbColor.SelectedValue.ToString().Split(' ');
                        OracleParameter p5s = new OracleParameter("p5", val[1]);
                        OracleParameter p6 = new OracleParameter("p6", _id);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(p1);
                        cmd.Parameters.Add(p2);
                        cmd.Parameters.Add(p3);
                        cmd.Parameters.Add(p4);
                        cmd.Parameters.Add(p5s);
                        cmd.Parameters.Add(p6);
                        // Unlike Fill, ExecuteNonQuery needs an open connection, so the connection
                        // is opened here.
                        ocon.Open();
                        cmd.ExecuteNonQuery();
                        ocon.Close();
                        ConstLibrary.ShowInfoMessage("変更できました。","");
                    }
                }
            } catch (Exception ex) {
                ConstLibrary.ShowErrorMessage("更新できませんでした。\n\n" + ex.Message, "");
                return;
            } finally {
                this.IsEnabled = true;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e) {
            this.IsEnabled = false;
            if (!CheckUser()) {
                this.IsEnabled = true;
                return;
            }
            string connectionString = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;
            try {
                using (OracleConnection ocon = new OracleConnection(connectionString)) {
                    using (OracleCommand cmd = new OracleCommand()) {
                        cmd.Connection = ocon;
                        cmd.CommandText = "DELETE FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_RESERVATION_LIST + " WHERE RL_ID = :p1";
                        // Deletes by the RL_ID captured at load.
                        OracleParameter p = new OracleParameter("p1", _id);
                        cmd.Parameters.Add(p);
                        ocon.Open();
                        cmd.ExecuteNonQuery();
                        ocon.Close();
                        ConstLibrary.ShowInfoMessage("削除されました。","");
                    }
                }
            } catch (Exception ex) {
                ConstLibrary.ShowErrorMessage("削除できませんでした。\n\n" + ex.Message, "");
                return;
            } finally {
                this.IsEnabled = true;
            }
            // Reached only when the delete raised no exception. After an error the window stays
            // open.
            Close();
        }

        /// <summary>
        /// Both fields must read H:MM, with the hour from 0 to 23 and the minute from 0 to 59.
        /// Parts after the second colon are ignored, so "9:30:15" passes and "24:00" fails. Only
        /// the span must also differ from 0:00.
        /// </summary>
        private bool CheckUserInputData() {
            if (cbRoomName.SelectedIndex == -1) {
                ConstLibrary.ShowErrorMessage("部屋名が選択されていません。", "");
                return false;
            }
            if (cbColor.SelectedIndex == -1) {
                ConstLibrary.ShowErrorMessage("色が選択されていません。", "");
                return false;
            }
            // h and m are reused for the span, so the zero check below tests the span's hour and
            // minute.
            int h = -1;
            int m = -1;
            if (txtTime.Text.Length == 0) {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            string[] aryTime = txtTime.Text.Split(':');
            if (aryTime.Length < 2) {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            if (!int.TryParse(aryTime[0], out h)) {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            if (h < 0 || h > 23) {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            if (!int.TryParse(aryTime[1], out m)) {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            if (m < 0 || m > 59) {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }

            if (txtTimeSpan.Text.Length == 0) {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            string[] aryTimeSpan = txtTimeSpan.Text.Split(':');
            if (aryTimeSpan.Length < 2) {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            if (!int.TryParse(aryTimeSpan[0], out h)) {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            if (h < 0 || h > 23) {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            if (!int.TryParse(aryTimeSpan[1], out m)) {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            if (m < 0 || m > 59) {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            if (h == 0 && m == 0) {
                ConstLibrary.ShowErrorMessage("予約時間が0分です。", "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// With a blank administrator name, the stored delete password must equal the confirmation
        /// box. Otherwise the method looks up administrators of this company with the name as
        /// typed. Trim is used only for the blank test, so the lookup uses the name untrimmed. It
        /// succeeds when any returned password verifies against the entered one.
        /// </summary>
        private bool CheckUser() {
            string connectionString = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;
            if (txtAdmin.Text.Trim().Length == 0) {
                if (((ReservationData)this.Tag)._dr["DeletePassword"].ToString() != this.pbConfirm.Password) {
                    ConstLibrary.ShowErrorMessage("登録パスワードと確認パスワードが一致しませんでした。", "");
                    return false;
                }
            } else {
                OracleDataAdapter sda = new OracleDataAdapter();
                DataTable dtc = new DataTable();
                try {
                    using (OracleConnection ocon = new OracleConnection(connectionString)) {
                        using (OracleCommand cmd = new OracleCommand()) {
                            cmd.Connection = ocon;
                            cmd.CommandText = "SELECT PASSWORD FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_MEMBER + " WHERE CompanyID = :p1 AND Name = :p2 AND AdminFlag = 1";
                            OracleParameter p1 = new OracleParameter("p1", _CompanyID);
                            OracleParameter p2 = new OracleParameter("p2", txtAdmin.Text);
                            cmd.Parameters.Add(p1);
                            cmd.Parameters.Add(p2);
                            sda.SelectCommand = cmd;
                            sda.Fill(dtc);
                        }
                    }
                    // When no administrator row is found, Any over zero rows is false, so the
                    // check fails with the same message as a wrong password.
                    if (!dtc.Rows.Cast<DataRow>().Any(r => ConstLibrary.VerifyPassword(pbAdminPassword.Password, r["PASSWORD"].ToString()))) {
                        ConstLibrary.ShowErrorMessage("管理者名または管理者パスワードが違います。", "");
                        return false;
                    }
                } catch (Exception ex) {
                    // A query error counts as a failed check, so the calling action stops.
                    ConstLibrary.ShowErrorMessage(ex.Message, "");
                    return false;
                }
            }
            return true;
        }
    }
}
