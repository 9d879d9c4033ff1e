/*
 * Shows one company's reservations for one day as a timeline, with one bar per room, and uses the
 * owning wStartup window for the company and the date. On load it reads that company's visible
 * rooms and every reservation that falls on the chosen day. It creates one TimeBar per room,
 * stacks the bars down the canvas, gives each bar its own room's rows, and binds the full
 * reservation table to the grid. Reload and the close of the wNew dialog both run the load handler
 * again, which clears the shared table, the canvas and the grid before it rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Oracle.DataAccess.Client;

namespace RoomReservationSystemForOracle {
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    
    public partial class MainWindow : Window {
        /// <summary>
        /// Collects each TimeBar that Window_Loaded creates, in the row order the room query
        /// returns.
        /// </summary>
        public List<TimeBar> tb = new List<TimeBar>();
        /// <summary>
        /// Both queries in Window_Loaded use this adapter, and Fill opens and closes the connection
        /// each time.
        /// </summary>
        public OracleDataAdapter sda = new OracleDataAdapter();

        /// <summary>
        /// Reservation rows for the shown day. The grid binds to it, and each bar's Data is
        /// selected from it, so it is cleared at the start of every load and not replaced.
        /// </summary>
        private DataTable _dt = new DataTable();
        private int _CompanyID = -1;
        private DateTime _date = DateTime.Today;
        
        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Owner must be a wStartup, because the "as" cast gives null for any other owner and
        /// reading Date then throws.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            _dt.Clear();
            cvsRoot.Children.Clear();
            dgList.ItemsSource = null;
            DataTable dtOutput = new DataTable();
            TimeBar bar = null;

            _date = (Owner as wStartup).Date;
            int cid = (Owner as wStartup).CompanyID;
            _CompanyID = cid;

            try {
                using (OracleConnection ocon = new OracleConnection(Properties.Settings.Default.OracleConnectionString)) {
                    using (OracleCommand cmd = new OracleCommand()) {
                        // Named binding is required because the second query uses :p2 several
                        // times. With positional binding the parameters would not line up.
                        cmd.BindByName = true;

                        cmd.Connection = ocon;
                        cmd.CommandText = "SELECT * FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = :p1 AND Visible = 1";
                        OracleParameter p0 = new OracleParameter("p1", cid);
                        cmd.Parameters.Add(p0);
                        sda.SelectCommand = cmd;
                        sda.Fill(dtOutput);

                        // Returns the day's reservations plus those from the previous day that run
                        // past midnight. For example, a booking at 22:30 with a span of 03:00 is
                        // 90 minutes before midnight, and 90 < 180, so it is included. Times come
                        // back as hh24:mi:ss text.
                        cmd.CommandText = "SELECT TRL.RL_ID AS RL_ID, TRL.CompanyID AS COMPANYID, LEADERNAME, DELETEPASSWORD, ROOMID," +
                            " TO_CHAR(ReservationDate, 'yyyy/mm/dd') AS RESERVATIONDATE, " +
                            "TO_CHAR(ReservationTime,'hh24:mi:ss') AS RESERVATIONTIME, TO_CHAR(TRL.TimeSpan, 'hh24:mi:ss') AS TIMESPAN, " +
                            "COLORNAME, TR.RoomName AS ROOMNAME " +
                            "FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_RESERVATION_LIST + " TRL RIGHT OUTER JOIN " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM + " TR ON TRL.RoomID = TR.R_ID" +
                            " WHERE TRL.CompanyID = TR.CompanyID AND TR.CompanyID = :p1 AND TR.Visible = 1 AND (ReservationDate = :p2" +
                            " OR (ReservationDate = :p3" +
                            " AND EXTRACT( DAY FROM (TO_TIMESTAMP(:p2 || ' 00:00:00') - ReservationTime)) * 24 * 60 +" +
                            " EXTRACT( HOUR FROM (TO_TIMESTAMP(:p2 || ' 00:00:00') - ReservationTime)) * 60 +" +
                            " EXTRACT( MINUTE FROM (TO_TIMESTAMP(:p2 || ' 00:00:00') - ReservationTime)) < EXTRACT(HOUR FROM TimeSpan) * 60 + EXTRACT(MINUTE FROM TimeSpan)))" +
                            " ORDER BY RoomID, ReservationDate, ReservationTime";
                        OracleParameter p1 = new OracleParameter("p1", cid);
                        // Both date parameters are given as yyyy/MM/dd text. p2 is also joined
                        // with " 00:00:00" to form the midnight timestamp.
                        OracleParameter p2 = new OracleParameter("p2", OracleDbType.Date);
                        p2.Value = _date.ToString("yyyy/MM/dd");
                        OracleParameter p3 = new OracleParameter("p3", OracleDbType.Date);
                        p3.Value = _date.AddDays(-1).ToString("yyyy/MM/dd");
                        // Removes the room query's parameter so that the reused command binds only
                        // these three.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(p1);
                        cmd.Parameters.Add(p2);
                        cmd.Parameters.Add(p3);
                        sda.SelectCommand = cmd;
                        sda.Fill(_dt);
                    }
                }
            } catch (Exception ex) {
                // On failure the method returns before any bars are built, so the canvas and the
                // grid stay empty.
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                return;
            }
            // The canvas grows with the room count, so 5 rooms give 5 × TOTAL_BAR_HEIGHT.
            cvsRoot.Height = dtOutput.Rows.Count * ConstLibrary.TOTAL_BAR_HEIGHT;
            for (int i = 0; i < dtOutput.Rows.Count; i++) {
                // Bar i is placed at i × TOTAL_BAR_HEIGHT + TOP_RECTANGLE, so row 0 starts at
                // TOP_RECTANGLE.
                bar = new TimeBar(this, i * ConstLibrary.TOTAL_BAR_HEIGHT + ConstLibrary.TOP_RECTANGLE);
                bar.RoomID = int.Parse(dtOutput.Rows[i]["R_ID"].ToString());
                bar.RoomName = dtOutput.Rows[i]["RoomName"].ToString();
                tb.Add(bar);
                // Filters the shared table down to this room's rows. The bar is drawn only when it
                // has at least one reservation.
                bar.Data = _dt.Select("ROOMID = " + bar.RoomID.ToString());
                if (bar.Data.Length > 0) {
                    bar.Update();
                }
            }
            dgList.ItemsSource = _dt.DefaultView;
        }

        public DateTime Date {
            get {
                return _date;
            }
        }
        public int CompanyID {
            get {
                return _CompanyID;
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e) {
            wNew wn = new wNew();
            wn.Owner = this;
            wn.ShowDialog();
            Reload(this, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        public void Reload(object sender, RoutedEventArgs e) {
            Window_Loaded(this, e);
        }
    }
}
