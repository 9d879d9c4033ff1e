/*
 * Lets an administrator add rooms and change which rooms are visible for the company with the
 * highest C_ID. Window_Loaded finds that company, loads all its rooms (hidden ones included) into
 * _dt and binds them to dgRoom. btnRegist_Click checks the admin name and password through
 * CheckUser. It then inserts a room when a name is given, writes grid edits back through _sda and
 * reloads the table. _CompanyID and _dt are shared by these steps, so Window_Loaded must succeed
 * for the others to act on the right company.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Oracle.DataAccess.Client;

namespace RoomReservationSystemForOracle
{
    public partial class wRoom : Window
    {
        /// <summary>
        /// -1 until Window_Loaded finds a company; it stays -1 when none exists.
        /// </summary>
        int _CompanyID = -1;
        /// <summary>
        /// Shared adapter: its UpdateCommand writes grid edits, and its SelectCommand reloads _dt.
        /// </summary>
        OracleDataAdapter _sda = new OracleDataAdapter();
        /// <summary>
        /// Room rows shown in dgRoom; its modified rows are what _sda.Update saves.
        /// </summary>
        DataTable _dt = new DataTable();
        
        public wRoom()
        {
            InitializeComponent();
        }

        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            // Nothing is written unless the admin credentials pass.
            if (!CheckUser())
            {
                this.IsEnabled = true;
                return;
            }

            string connstr = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;

            // A blank name skips the insert, but the visibility save below still runs.
            if (txtRoomName.Text.Trim().Length > 0)
            {
                try
                {
                    using (OracleConnection conn = new OracleConnection(connstr))
                    {
                        using(OracleCommand comm = new OracleCommand())
                        {
                            comm.Connection = conn;

                            OracleParameter oraParam1 = new OracleParameter("p1", _CompanyID);
                            OracleParameter oraParam2 = new OracleParameter("p2", txtRoomName.Text.Trim());

                            // New rooms are created visible.
                            comm.CommandText = "INSERT INTO " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM + "(CompanyID, RoomName, Visible) VALUES(:p1, :p2, 1)";
                            comm.Parameters.Clear();
                            comm.Parameters.Add(oraParam1);
                            comm.Parameters.Add(oraParam2);

                            conn.Open();
                            comm.ExecuteNonQuery();
                            conn.Close();
                        }
                    }
                }
                catch (Exception exp)
                {
                    ConstLibrary.ShowErrorMessage(exp.Message, "");
                    this.IsEnabled = true;
                    // A failed insert stops here, so grid edits are not saved either.
                    return;
                }
            }

            try
            {
                using (OracleConnection conn = new OracleConnection(connstr))
                {
                    using (OracleCommand comm = new OracleCommand())
                    {
                        comm.Connection = conn;
                        comm.CommandText = "UPDATE " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM + " SET Visible = :p4 WHERE R_ID = :p5";
                        comm.Parameters.Clear();
                        // Source columns tie each parameter to a row's Visible and R_ID values, so
                        // one command serves every modified row.
                        OracleParameter p4 = new OracleParameter("p4", OracleDbType.Int32, 4, "Visible");
                        OracleParameter p5 = new OracleParameter("p5", OracleDbType.Int32, 4, "R_ID");
                        comm.Parameters.Add(p4);
                        comm.Parameters.Add(p5);
                        _sda.UpdateCommand = comm;
                        // Update runs UpdateCommand for each modified row; the adapter has no
                        // insert or delete command.
                        _sda.Update(_dt);
                        _sda.UpdateCommand = null;

                        // The grid is detached and the table refilled, so the new room and the
                        // saved values appear.
                        _dt.Rows.Clear();
                        dgRoom.ItemsSource = null;

                        comm.CommandText = "SELECT * FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = :p3";
                        comm.Parameters.Clear();
                        OracleParameter oraParam1 = new OracleParameter("p3", _CompanyID);
                        comm.Parameters.Add(oraParam1);
                        _sda.SelectCommand = comm;
                        _sda.Fill(_dt);
                        dgRoom.ItemsSource = _dt.DefaultView;
                    }
                }
            }
            catch (Exception exp)
            {
                ConstLibrary.ShowErrorMessage(exp.Message, "");
                // Errors skip the success message; the finally block still re-enables the window.
                return;
            }
            finally
            {
                this.IsEnabled = true;
            }

            ConstLibrary.ShowInfoMessage("登録されました。", "");

        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string connstr = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;

            try
            {
                using (OracleConnection conn = new OracleConnection(connstr))
                {
                    using (OracleCommand comm = new OracleCommand())
                    {
                        OracleDataAdapter sda = new OracleDataAdapter();
                        DataTable dt = new DataTable();

                        comm.Connection = conn;
                        // The company is the row with the largest C_ID, so with several companies
                        // only that one is managed here.
                        comm.CommandText = "SELECT C_ID FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_COMPANY
                            + " WHERE C_ID IN (SELECT MAX(C_ID) FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_COMPANY 
                            + ")";
                        sda.SelectCommand = comm;
                        sda.Fill(dt);

                        if (dt.Rows.Count > 0)
                        {
                            _CompanyID = int.Parse(dt.Rows[0][0].ToString());
                        }
                        else
                        {
                            ConstLibrary.ShowErrorMessage("設定より会社名を登録してください。", "");
                            // Without a company the grid stays empty and _CompanyID stays -1.
                            return;
                        }
                        
                        dt.Rows.Clear();
                        dt.Columns.Clear();

                        // All rooms of the company are loaded, hidden ones included, so they can
                        // be made visible again.
                        comm.CommandText = "SELECT * FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = :p1";

                        OracleParameter oraParam1 = new OracleParameter("p1", _CompanyID);
                        comm.Parameters.Add(oraParam1);
                        // The local sda still holds comm, so its fill uses the new text and
                        // parameter; _sda keeps the same command.
                        _sda.SelectCommand = comm;
                        sda.Fill(_dt);
                        dgRoom.ItemsSource = _dt.DefaultView;
                    }
                }
            }
            catch (Exception exp)
            {
                ConstLibrary.ShowErrorMessage(exp.Message, "");
            }
        }

        private bool CheckUser()
        {
            string connstr = RoomReservationSystemForOracle.Properties.Settings.Default.OracleConnectionString;

            // The blank check trims the name, but the query below compares it as typed.
            if (txtAdminName.Text.Trim().Length == 0)
            {
                ConstLibrary.ShowErrorMessage("管理者名が入力されていません。", "");
                return false;
            }

            OracleDataAdapter da = new OracleDataAdapter();
            DataTable dt = new DataTable();
            try
            {
                using (OracleConnection conn = new OracleConnection(connstr))
                {
                    using (OracleCommand comm = new OracleCommand())
                    {
                        comm.Connection = conn;
                        // Only members with AdminFlag 1 in the current company can pass.
                        comm.CommandText = "SELECT PASSWORD FROM " + RoomReservationSystemForOracle.Properties.Resources.CONST_TBL_MEMBER
                            + " WHERE CompanyID = :p1 AND Name = :p2 AND AdminFlag = 1";

                        OracleParameter oraParam1 = new OracleParameter("p1", _CompanyID);
                        OracleParameter oraParam2 = new OracleParameter("p2", txtAdminName.Text);
                        comm.Parameters.Add(oraParam1);
                        comm.Parameters.Add(oraParam2);

                        da.SelectCommand = comm;
                        da.Fill(dt);
                    }
                }

                // Passes if ConstLibrary.VerifyPassword accepts the typed password against any
                // matching row's stored value; no matching rows also means rejection.
                if (!dt.Rows.Cast<DataRow>().Any(r => ConstLibrary.VerifyPassword(pbAdminPassword.Password, r["PASSWORD"].ToString())))
                {
                    ConstLibrary.ShowErrorMessage("管理者名または管理者パスワードが違います。", "");
                    return false;
                }
            }
            catch (Exception exp)
            {
                ConstLibrary.ShowErrorMessage(exp.Message, "");
                // Database errors count as a failed check.
                return false;
            }

            return true;
        }
    }
}
