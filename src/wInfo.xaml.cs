using System.Windows;

/* This is Information window code. */
namespace RoomReservationSystemForOracle
{
    /// <summary>
    /// wInfo.xaml の相互作用ロジック
    /// </summary>
    public partial class wInfo : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wInfo()
        {
            InitializeComponent();
        }
        /// <summary>
        /// クローズボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // wStartup opens this window with ShowDialog, so closing it hands control back there.
            this.Close();
        }
    }
}
