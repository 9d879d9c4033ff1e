/*
 * Acts as the application's hub: it looks up a company ID in the configured Oracle database and
 * enables the admin, room and reservation buttons when a company row is found. It opens the other
 * windows modally and sets itself as Owner for the reservation and admin windows; wAdmin reads
 * CompanyID through that Owner. After the settings window closes, the company lookup can run again
 * and the buttons follow its result.
 */
using System;
using System.Windows;

/* This is Startup window code. */
namespace RoomReservationSystemForOracle
{
    /// <summary>
    /// wStartup.xaml の相互作用ロジック
    /// </summary>
    public partial class wStartup : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wStartup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 予約状況管理ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReservation_Click(object sender, RoutedEventArgs e)
        {
            MainWindow w = new MainWindow();
            w.Owner = this;
            w.ShowDialog();
        }
        /// <summary>
        /// 管理者管理ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdmin_Click(object sender, RoutedEventArgs e)
        {
            var w = new wAdmin();
            w.Owner = this;
            // wAdmin reads CompanyID from this owner on load, so Owner must be set before
            // ShowDialog.
            w.ShowDialog();
        }
        /// <summary>
        /// 会社情報管理ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCompany_Click(object sender, RoutedEventArgs e)
        {
            wSetting w = new wSetting();
            w.Owner = this;
            var r = w.ShowDialog();
            // The lookup reruns when the settings dialog returned true or an earlier lookup failed
            // to connect; a cancelled dialog with no failed lookup so far leaves the buttons as
            // they are.
            if (r == true || this.ValidConnectionString == true)
            {
                //--- 接続情報保存後 ---//
                if (this.GetCompanyID() == true)
                {
                    btnAdmin.IsEnabled = true;
                    btnRoom.IsEnabled = true;
                    btnReservation.IsEnabled = true;
                }
                else
                {
                    // GetCompanyID returns false only when the query throws, so this branch
                    // disables all three buttons after a connection or query error.
                    btnAdmin.IsEnabled = false;
                    btnRoom.IsEnabled = false;
                    btnReservation.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// ウインドウロード時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //--- 会社IDを取得する ---//
            GetCompanyID();
        }
        /// <summary>
        /// 部屋管理ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRoom_Click(object sender, RoutedEventArgs e)
        {
            wRoom w = new wRoom();
            // Unlike the reservation and admin windows, this one is shown without an Owner.
            w.ShowDialog();
        }
        /// <summary>
        /// カレンダで日付が選ばれた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void calReservationDate_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedDate is null when the selection is cleared; the previously chosen date is
            // then kept.
            if (this.calReservationDate.SelectedDate != null)
            {
                //--- 予約一覧画面表示日付に代入 ---//
                this._date = this.calReservationDate.SelectedDate.Value;
            }
        }
        //--- メンバ変数 ---//
        private DateTime _date = DateTime.Today;                                    // 日付
        /// <summary>
        /// Stays -1 until a lookup finds a company row; wAdmin uses this value for its insert and
        /// query.
        /// </summary>
        private int _CompanyID = -1;                                                // 会社ID
        /// <summary>
        /// Oracleへ接続し、会社IDを取得する
        /// </summary>
        /// <returns></returns>
        private bool GetCompanyID()
        {
            //--- 入力情報でOracleにつなぐ文字列 ---//
            string cs = Properties.Settings.Default["OracleConnectionString"].ToString();
            // With an empty or whitespace connection string no query runs and the method returns
            // true, leaving the buttons' enabled state unchanged.
            if (cs != null && cs.Trim().Length > 0)
            {
                Oracle.DataAccess.Client.OracleDataAdapter oDa = new Oracle.DataAccess.Client.OracleDataAdapter();
                System.Data.DataTable dt = new System.Data.DataTable();
                try
                {
                    using (Oracle.DataAccess.Client.OracleConnection conn = new Oracle.DataAccess.Client.OracleConnection(cs))
                    {
                        using (Oracle.DataAccess.Client.OracleCommand cmd = new Oracle.DataAccess.Client.OracleCommand())
                        {
                            // The subquery picks the largest C_ID, so when several companies exist
                            // that one is used; an empty table returns no rows.
                            cmd.CommandText = "SELECT C_ID FROM " + Properties.Resources.CONST_TBL_COMPANY + " WHERE C_ID IN (SELECT MAX(C_ID) FROM " + Properties.Resources.CONST_TBL_COMPANY + ")";
                            cmd.Connection = conn;
                            oDa.SelectCommand = cmd;
                            oDa.Fill(dt);
                            if (dt.Rows.Count > 0)
                            {
                                // C_ID is read through its string form and parsed; a non-integer
                                // value throws and is reported as a connection error below.
                                this._CompanyID = int.Parse(dt.Rows[0]["C_ID"].ToString());
                                btnAdmin.IsEnabled = true;
                                btnRoom.IsEnabled = true;
                                btnReservation.IsEnabled = true;
                            }
                            else
                            {
                                // With no company row the three buttons are disabled, and
                                // CompanyID keeps its previous value.
                                btnAdmin.IsEnabled = false;
                                btnRoom.IsEnabled = false;
                                btnReservation.IsEnabled = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Records that a lookup has failed, so the next close of the settings window
                    // reruns the lookup even if the dialog did not return true.
                    this.ValidConnectionString = true;      // Oracle接続情報チェック済みにする！
                    ConstLibrary.ShowErrorMessage("Oracleへの接続情報がおかしくないかご確認ください。\n\n" + ex.Message, "");
                    return false;
                }
            }
            // True is also returned when no company row was found or no query ran; only an
            // exception yields false.
            return true;
        }
        /// <summary>
        /// Startup画面の日付
        /// </summary>
        public DateTime Date
        {
            get
            {
                return this._date;
            }
        }
        /// <summary>
        /// 会社ID
        /// </summary>
        public int CompanyID
        {
            get
            {
                return this._CompanyID;
            }
        }
        //--- メンバ変数 ---//
        private bool _ValidConnectionString = false;
        /// <summary>
        /// Oracle接続情報チェック済みフラグ
        /// </summary>
        public bool ValidConnectionString
        {
            get
            {
                return _ValidConnectionString;
            }
            set
            {
                _ValidConnectionString = value;
            }
        }
        /// <summary>
        /// クローズボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 情報ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            var w = new wInfo();
            w.ShowDialog();
        }
    }
}
