/*
 * Adds a member with the admin flag set for the company found by the startup window and lists that
 * company's members. The window must be shown with a wStartup as Owner, because loading copies the
 * company ID from it before querying. Registering inserts a row with a hashed password and then
 * closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

/* This is Administrator window code. */
namespace RoomReservationSystemForOracle
{
    /// <summary>
    /// wAdmin.xaml の相互作用ロジック
    /// </summary>
    public partial class wAdmin : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wAdmin()
        {
            InitializeComponent();
        }
        //--- メンバ変数 ---//
        private int _CompanyID = -1;                        // wStartupで持っている会社IDを保存しておいて使う！
        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 登録ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The window is disabled while registering so the button cannot be clicked again;
            // every exit path below turns it back on.
            this.IsEnabled = false;
            //--- 入力チェック ---//
            if (txtAdmin.Text.Trim().Length == 0)
            {
                ConstLibrary.ShowErrorMessage("管理者名が入力されていません。", "");
                // This return comes before the try, so the finally below does not cover it and the
                // window is re-enabled here.
                this.IsEnabled = true;
                return;
            }
            //--- 入力情報でOracleにつなぐ文字列 ---//
            string cs = Properties.Settings.Default["OracleConnectionString"].ToString();
            try
            {
                using (Oracle.DataAccess.Client.OracleConnection conn = new Oracle.DataAccess.Client.OracleConnection(cs))
                {
                    using (Oracle.DataAccess.Client.OracleCommand cmd = new Oracle.DataAccess.Client.OracleCommand())
                    {
                        cmd.Connection = conn;
                        Oracle.DataAccess.Client.OracleParameter p1 = new Oracle.DataAccess.Client.OracleParameter("p1", _CompanyID);
                        Oracle.DataAccess.Client.OracleParameter p2 = new Oracle.DataAccess.Client.OracleParameter("p2", txtAdmin.Text.Trim());
                        // Only the "salt:hash" string from HashPassword is stored, never the typed
                        // password.
                        Oracle.DataAccess.Client.OracleParameter p3 = new Oracle.DataAccess.Client.OracleParameter("p3", ConstLibrary.HashPassword(passwordBox1.Password));
                        // AdminFlag is always 1 for rows added here.
                        Oracle.DataAccess.Client.OracleParameter p4 = new Oracle.DataAccess.Client.OracleParameter("p4", 1);
                        // Only the table name is concatenated, and it comes from resources; all
                        // user input goes through the :p1 to :p4 bind parameters.
                        cmd.CommandText = "INSERT INTO " + Properties.Resources.CONST_TBL_MEMBER + " (CompanyID, Name, Password, AdminFlag) VALUES(:p1, :p2, :p3, :p4)";
                        cmd.Parameters.Add(p1);
                        cmd.Parameters.Add(p2);
                        cmd.Parameters.Add(p3);
                        cmd.Parameters.Add(p4);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();   // きちんとしめる！（Oracleのみ）
                    }
                }
            }
            catch (Exception ex)
            {
                //エラー表示
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                // Returning here keeps the window open with its input so the user can retry; the
                // finally still re-enables it.
                return;
            }
            finally
            {
                this.IsEnabled = true;
            }
            //--- 処理成功 ---//
            ConstLibrary.ShowInfoMessage("登録されました。", "");
            // Reached only after the insert succeeded; the grid is not reloaded because the window
            // closes.
            this.Close();
        }
        /// <summary>
        /// ウインドウロード時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //--- 親ウインドウ(wStartup)から会社IDを取得する ---//
            wStartup w = this.Owner as wStartup;
            // If the window was opened without a wStartup owner, w is null and this line throws.
            _CompanyID = w.CompanyID;
            // The Boolean result is ignored here; a failure has already shown an error box.
            Reload();
        }
        /// <summary>
        /// メンバー情報をリロードする
        /// </summary>
        /// <returns></returns>
        private bool Reload()
        {
            //--- 入力情報でOracleにつなぐ文字列 ---//
            string cs = Properties.Settings.Default.OracleConnectionString;
            Oracle.DataAccess.Client.OracleDataAdapter oDa = new Oracle.DataAccess.Client.OracleDataAdapter();
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                using (Oracle.DataAccess.Client.OracleConnection conn = new Oracle.DataAccess.Client.OracleConnection(cs))
                {
                    using (Oracle.DataAccess.Client.OracleCommand cmd = new Oracle.DataAccess.Client.OracleCommand())
                    {
                        cmd.Connection = conn;
                        // Only the ID, name and admin flag are selected, so password hashes never
                        // reach the grid; rows come back in M_ID order.
                        cmd.CommandText = "SELECT M_ID, NAME, ADMINFLAG FROM " + Properties.Resources.CONST_TBL_MEMBER + " WHERE CompanyID = :p1 ORDER BY M_ID";
                        Oracle.DataAccess.Client.OracleParameter p1 = new Oracle.DataAccess.Client.OracleParameter("p1", _CompanyID);
                        cmd.Parameters.Add(p1);
                        oDa.SelectCommand = cmd;
                        oDa.Fill(dt);
                        // The grid binds to the table's default view, replacing whatever it showed
                        // before.
                        dgList.ItemsSource = dt.DefaultView;
                    }
                }
            }
            catch (Exception ex)
            {
                //エラー表示
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                return false;
            }
            return true;
        }
    }
}
