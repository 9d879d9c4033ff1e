/*
 * Dialog that collects an Oracle service name, account and password plus a company name, checks
 * them against the company table, and stores the resulting connection string in the application
 * settings. On load it reads the saved string and fills the fields and company name from the
 * newest company row. GetCompanyID is the shared step: it queries the row with the highest C_ID
 * and sets the registered flag, company ID and validity flag that registration and closing read
 * later. Registration runs it first to choose between INSERT and UPDATE, and closing hands the
 * validity flag to the owner window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Oracle.DataAccess;
using Oracle.DataAccess.Client;

namespace RoomReservationSystemForOracle
{
	/// <summary>
	/// wSetting.xaml の相互作用ロジック
	/// </summary>
    public partial class wSetting : Window
    {
        private Oracle.DataAccess.Client.OracleDataAdapter sda = new Oracle.DataAccess.Client.OracleDataAdapter();
        private string _strFileName = Properties.Resources.CONST_CONNECTION_STRING;
        /// <summary>
        /// Set by GetCompanyID when the company table has a row; it decides INSERT versus UPDATE in
        /// btnRegist_Click and lifts the company-name requirement in CheckUserInputData.
        /// </summary>
        private bool _blResisteredCompany = false;
        /// <summary>
        /// C_ID of the newest company row, or -1 when the table is empty; bound to :p2 only for the
        /// UPDATE statement.
        /// </summary>
        private int _CompanyID = -1;
        /// <summary>
        /// Reported to the owning wStartup window when the dialog is closed, so it must reflect the
        /// last connection attempt.
        /// </summary>
        private bool _ValidConnectionString = false;
        public wSetting()
        {
            this.InitializeComponent();
        }
        
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            // The whole window is disabled while the database work runs; every exit path below
            // turns it back on.
            this.IsEnabled = false;
            if (!CheckUserInputData(true))
            {
                this.IsEnabled = true;
                return;
            }
            
            Oracle.DataAccess.Client.OracleConnectionStringBuilder oracleSB = new Oracle.DataAccess.Client.OracleConnectionStringBuilder();
            oracleSB.DataSource = this.txtSQLServer.Text;
            oracleSB.UserID = this.txtSQLServerAccount.Text;
            oracleSB.Password = this.pbOraclePassword.Password;

            // 会社情報を持ってくる
            if (this.GetCompanyID(false) == false)
            {
                ConstLibrary.ShowErrorMessage("データベースへの登録に失敗しました。データベースの指定が正しいか確認してください。\n\n", "");
                this.IsEnabled = true;
                return;
            }

            try
            {
                using (Oracle.DataAccess.Client.OracleConnection cnn = new Oracle.DataAccess.Client.OracleConnection(oracleSB.ConnectionString))
                {
                    using (Oracle.DataAccess.Client.OracleCommand cmd = new Oracle.DataAccess.Client.OracleCommand())
                    {
                        cmd.Connection = cnn;
                        //バインド変数を含むコマンド文を設定する際は必ず指定してください！
                        cmd.BindByName = true;

                        //パラメータを作成して、コマンドオブジェクトのパラメータコレクションに追加する
                        Oracle.DataAccess.Client.OracleParameter oraPMT1 = new Oracle.DataAccess.Client.OracleParameter("p1", this.txtCompanyName.Text);
                        cmd.Parameters.Add(oraPMT1);

                        // Created for both branches but added only for UPDATE; with BindByName the
                        // INSERT text names only :p1, so the collection must not carry an unused
                        // :p2.
                        Oracle.DataAccess.Client.OracleParameter oraPMT2 = new OracleParameter("p2", _CompanyID);
                        if (_blResisteredCompany == false)
                        {
                            // 未登録の場合はインサート文を作る
                            cmd.CommandText = "INSERT INTO " + Properties.Resources.CONST_TBL_COMPANY + "(CompanyName) VALUES(:p1)";

                        }
                        else
                        {
                            // 登録済みの場合はアップデート文を作る
                            cmd.CommandText = "UPDATE " + Properties.Resources.CONST_TBL_COMPANY + " SET CompanyName = :p1 WHERE C_ID = :p2";
                            cmd.Parameters.Add(oraPMT2);
                        }


                        // The connection is opened just before execution so a bad service name or
                        // login fails inside the try and lands in the catch.
                        cnn.Open();
                        //SQLを実行
                        cmd.ExecuteNonQuery();
                        cnn.Close();
                        // After a successful INSERT the company now exists, so a second click on
                        // this button takes the UPDATE path.
                        _blResisteredCompany = true;
                        _ValidConnectionString = true;
                    }
                }

                // 接続情報を更新する
                Properties.Settings.Default["OracleConnectionString"] = oracleSB.ConnectionString;
                // 設定内容を保存
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                // The provider's message is appended so the user sees why the connection or
                // statement failed.
                ConstLibrary.ShowErrorMessage("データベースへの登録に失敗しました。データベースの指定が正しいか確認してください。\n\n" + ex.Message, "");
                // Setting DialogResult ends a window shown with ShowDialog and returns false to
                // the caller; the finally block still re-enables the window first.
                this.DialogResult = false;
                _ValidConnectionString = false;
                return;
            }
            finally { this.IsEnabled = true; }
            // うまくいったら閉じる
            this.DialogResult = true;
        }

        /// <summary>
        /// Runs when the window is shown; it only prefills the fields and never writes to the
        /// settings.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 接続文字列の取得
            string cnnStr = Properties.Settings.Default["OracleConnectionString"].ToString();
            
            // 設定した文字列が存在して、会社が登録済みの場合（登録したＤＢが使えないとアウト）
            if (cnnStr != null && this.GetCompanyID(true) == true)
            {
                // 初期値としてDBから引っ張った値を設定する
                Oracle.DataAccess.Client.OracleConnectionStringBuilder oracleSB = new Oracle.DataAccess.Client.OracleConnectionStringBuilder();
                // The builder parses the saved string so its parts can be shown separately, e.g.
                // DataSource goes to the service name box.
                oracleSB.ConnectionString = cnnStr;

                this.txtSQLServer.Text = oracleSB.DataSource;
                this.txtSQLServerAccount.Text = oracleSB.UserID;
                this.pbOraclePassword.Password = oracleSB.Password;
            }
            return;
        }
        /// <summary>
        /// 閉じるボタンクリックイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Expects Owner to be a wStartup window so the connection result can be handed back
            // before closing.
            wStartup wSt = this.Owner as wStartup;
            wSt.ValidConnectionString = this._ValidConnectionString;
            this.Close();
        }

        private void btnSaveConnectionInfo_Click(object sender, RoutedEventArgs e)
        {
            // Only this button is disabled here, but CheckUserInputData re-enables the whole
            // window on failure, which leaves this button enabled by the reset below.
            this.btnSaveConnectionInfo.IsEnabled = false;
            // Passing false skips the company-name check, so connection details can be saved
            // before any company is registered.
            if (!CheckUserInputData(false))
            {
                this.btnSaveConnectionInfo.IsEnabled = true;
                return;
            }

            Oracle.DataAccess.Client.OracleConnectionStringBuilder oracleSB = new Oracle.DataAccess.Client.OracleConnectionStringBuilder();
            oracleSB.DataSource = this.txtSQLServer.Text;
            oracleSB.UserID = this.txtSQLServerAccount.Text;
            oracleSB.Password = this.pbOraclePassword.Password;

            // 会社情報を持ってくる
            if (this.GetCompanyID(false) == false)
            {
                this.btnSaveConnectionInfo.IsEnabled = true;
                return;
            }
            // 接続情報を更新する
            Properties.Settings.Default["OracleConnectionString"] = oracleSB.ConnectionString;
            // 設定内容を保存
            Properties.Settings.Default.Save();
            this.btnSaveConnectionInfo.IsEnabled = true;
        }
        /// <summary>
        /// ユーザーが入力した情報が正しいか検証する(入力チェック)
        /// </summary>
        /// <returns></returns>
        private bool CheckUserInputData(bool companyName)
        {
            // 会社名を入力してないのに新規登録ボタンが押された場合はアウト
            if (this._blResisteredCompany == false && this.txtCompanyName.Text.Length == 0)
            {
                // The company name is required only when the caller asks for it and no company is
                // registered yet; for example an empty name with an existing company passes.
                if (companyName)
                {
                    ConstLibrary.ShowErrorMessage("会社名が入力されていません。", "");
                    this.IsEnabled = true;
                    return false;
                }
            }
            // DBが未入力の場合はアウト
            if (this.txtSQLServer.Text.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("Oracleのサービス名が指定されていません。", "");
                this.IsEnabled = true;
                return false;
            }

            // DBアカウントが未入力の場合はアウト
            if (this.txtSQLServerAccount.Text.Length == 0
                || this.pbOraclePassword.Password.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("Oracleにログインする為のアカウントまたはパスワードが入力されていません。", "");
                this.IsEnabled = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 会社情報を取得する
        /// </summary>
        /// <returns></returns>
        private bool GetCompanyID(bool blInit)
        {
            // 接続文字列を作る
            Oracle.DataAccess.Client.OracleConnectionStringBuilder oracleSB = new Oracle.DataAccess.Client.OracleConnectionStringBuilder();
            string strCnnStr = String.Empty;
            // blInit true reads the saved connection string; false builds one from the current
            // text boxes.
            if (!blInit)
            {
                oracleSB.DataSource = this.txtSQLServer.Text;
                oracleSB.UserID = this.txtSQLServerAccount.Text;
                oracleSB.Password = this.pbOraclePassword.Password;
                strCnnStr = oracleSB.ConnectionString;
            }
            else
            {
                // 初期の場合は設定ファイルより取ってくる
                strCnnStr = Properties.Settings.Default["OracleConnectionString"].ToString();
            }
            if (strCnnStr != null && strCnnStr.Trim().Length > 0)
            {
                Oracle.DataAccess.Client.OracleDataAdapter sda = new Oracle.DataAccess.Client.OracleDataAdapter();
                DataTable dtb = new DataTable();
                try
                {

                    using (Oracle.DataAccess.Client.OracleConnection cnn = new Oracle.DataAccess.Client.OracleConnection(strCnnStr))
                    {

                        using (Oracle.DataAccess.Client.OracleCommand cmd = new Oracle.DataAccess.Client.OracleCommand())
                        {
                            // The subquery picks MAX(C_ID), so when several companies exist only
                            // the newest one is loaded.
                            cmd.CommandText = "SELECT TC.C_ID, TC.CompanyName FROM " +
                                Properties.Resources.CONST_TBL_COMPANY + " TC WHERE TC.C_ID IN (SELECT MAX(C_ID) FROM " +
                                Properties.Resources.CONST_TBL_COMPANY + " )";
                            cmd.Connection = cnn;
                            sda.SelectCommand = cmd;
                            sda.Fill(dtb);

                            if (dtb.Rows.Count > 0)
                            {
                                // C_ID is read as text and parsed because the provider's numeric
                                // type is not cast directly to int here.
                                this._CompanyID = int.Parse(dtb.Rows[0]["C_ID"].ToString());
                                if (blInit)
                                {
                                    // The company name box is overwritten only during load, so a
                                    // name the user has typed survives the check that runs before
                                    // saving or registering.
                                    this.txtCompanyName.Text = dtb.Rows[dtb.Rows.Count - 1]["CompanyName"].ToString();
                                }
                                this._blResisteredCompany = true;
                            }
                            else
                            {
                                this._CompanyID = -1;
                                this._blResisteredCompany = false;
                            }
                            // Reaching this line means the connection and query succeeded, even
                            // when the table was empty.
                            this._ValidConnectionString = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ConstLibrary.ShowErrorMessage("Oracleへの接続情報がおかしくないかご確認ください。\n\n" + ex.Message, "");
                    this._ValidConnectionString = false;
                    // A failed connection clears the registered flag so a later registration does
                    // not issue an UPDATE against an unknown database.
                    this._blResisteredCompany = false;
                    return false;
                }
            }
            return true;
        }
    }
}
