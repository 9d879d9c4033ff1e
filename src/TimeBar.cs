/*
 * Draws one room's 24-hour timeline onto the owner window's canvas and overlays a colored
 * rectangle for each reservation on the display date, including the part after midnight of one
 * that started the day before. The constructor lays out the fixed background, hour lines and
 * labels once. Data must be set before Update runs, and each Update call removes the previous
 * reservation rectangles and draws new ones. Clicking a rectangle opens a wUpdate dialog with that
 * row and afterwards calls the owner's Reload.
 */
using System.Windows.Controls;
using System.Windows.Shapes;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Data;
using System.Windows.Input;

namespace RoomReservationSystemForOracle
{
    /// <summary>
    /// MainWindow画面でのタイムバーを制御するクラス
    /// </summary>
    public class TimeBar
    {
        //--- コンストラクタ ---//
        public TimeBar(MainWindow w, double top)
        {
            ownerWin = w;
            _date = w.Date;
            //--- 背景(24hの長い棒)を作る。端にそれぞれ名称、ラベルが表示される。 ---//
            _r = new Rectangle();
            _r.Fill = Brushes.LightYellow;
            _r.Height = ConstLibrary.BAR_HEIGHT;
            _r.Width = ConstLibrary.BAR_WIDTH;
            _r.Stroke = Brushes.Black;
            ownerWin.cvsRoot.Children.Add(_r);
            // The bar's left edge is LEFT_RECTANGLE and its top is the caller's top; every hour
            // line, label and reservation rectangle is positioned from these.
            _r.Margin = new Thickness(ConstLibrary.LEFT_RECTANGLE, top, 0, 0);
            lblRoomName.Foreground = Brushes.Blue;
            lblRoomName.Content = "";
            ownerWin.cvsRoot.Children.Add(lblRoomName);
            lblRoomName.SetValue(Canvas.LeftProperty, ConstLibrary.LEFT_ROOM_NAME);
            lblRoomName.SetValue(Canvas.TopProperty, top + ConstLibrary.HOUR_LABEL_ADJUST);
            // 25 entries cover hours 0 through 24, so hour 24 marks the bar's right edge.
            for (int i = 0; i < 25; i++)
            {
                lineHour.Add(new Line());
                lblHour.Add(new Label());
            }
            DoubleCollection dash = new DoubleCollection();
            dash.Add(3);
            dash.Add(1.5);
            Label l = null;
            for (int i = 0; i < 25; i++)
            {
                // Even hours get a taller line running from GAP_LINE above the bar down to its
                // bottom edge (top - 30 to top + 50) plus a label; odd hours get a line only
                // across the bar.
                if (i % 2 == 0)
                {
                    lineHour[i].Y1 = top - ConstLibrary.GAP_LINE;
                    lineHour[i].Y2 = lineHour[i].Y1 + ConstLibrary.HEIGHT_LINE;
                    l = lblHour[i];
                    l.Content = i.ToString() + "時";
                    ownerWin.cvsRoot.Children.Add(l);
                    l.SetValue(Canvas.TopProperty, top - ConstLibrary.TOP_RECTANGLE);
                    // Each hour is BAR_WIDTH / 24 = 30 pixels, and half an hour (15 pixels) is
                    // subtracted to shift the label left of its line; for hour 12 this gives 70 +
                    // 360 - 15 = 415.
                    l.SetValue(Canvas.LeftProperty, ConstLibrary.LEFT_RECTANGLE + (i * (ConstLibrary.BAR_WIDTH / 24.0)) - (ConstLibrary.BAR_WIDTH / 48.0));
                }
                else
                {
                    lineHour[i].Y1 = top;
                    lineHour[i].Y2 = lineHour[i].Y1 + ConstLibrary.BAR_HEIGHT;
                }
                // For hour 24 this is 70 + 720 = 790, the bar's right edge.
                lineHour[i].X1 = ConstLibrary.LEFT_RECTANGLE + (i * (ConstLibrary.BAR_WIDTH / 24.0));
                lineHour[i].X2 = lineHour[i].X1;
                lineHour[i].StrokeDashArray = dash;
                lineHour[i].Stroke = Brushes.Gray;
                ownerWin.cvsRoot.Children.Add(lineHour[i]);
            }
        }
        //--- メンバ変数 ---//
        private MainWindow ownerWin = null;
        private DataRow[] _data = null;                                     // 予約情報のデータ
        private Rectangle _r = null;                                        // ベースの長方形情報
        private List<Line> lineHour = new List<Line>();                     // 時刻区切り線情報
        private List<Label> lblHour = new List<Label>();                    // 時刻ラベル情報
        private Label lblRoomName = new Label();
        private int _id = -1;                                               // 部屋ID
        private string _RoomName = "";
        public DateTime _date = DateTime.Today;                             // 表示日付
        /// <summary>
        /// Reservation rectangles currently on the canvas, kept so that the next Update can remove
        /// them.
        /// </summary>
        private List<Rectangle> _rectData = new List<Rectangle>();          // 予約情報
        /// <summary>
        /// ベースの長方形上に予約情報を表示させる
        /// </summary>
        public void Update()
        {
            //--- いったん表示していた情報は削除 ---//
            int i;
            for (i = 0; i < _rectData.Count; i++)
            {
                ownerWin.cvsRoot.Children.Remove(_rectData[i]);
            }
            _rectData.Clear();
            Rectangle rect = null;
            double marginLeft = 0;
            DateTime dt01, dt02;        // 予約日、予約開始時刻
            DateTime dtEnd;             // 予約終了時刻
            int startMinutes = 0;       // このウインドウの日付の予約開始〜終了時間までの長方形の開始時刻（分単位）
            int lengthMinutes = 0;      // このウインドウの日付の予約開始〜終了までの長方形の長さ（分単位）
            double dblLength = 0;        // 予約開始〜終了時間の、表示用の長方形の長さ（画面上の長方形の長さ）
            SolidColorBrush br = null;  // 画面上の長方形の色（カラーマスタの色情報を設定！）
            bool bAdd = false;          // ダッシュボードに表示するかどうかのフラグ
            ReservationData rd = null;  // クリック時のパラメータ
            try
            {
                // If Data is null the loop throws and the error box is shown. Rows dated neither
                // on the display date nor the day before are skipped. An exception on any row ends
                // the loop, so later rows are not drawn in that call.
                for (int row = 0; row < _data.Length; row++)
                {
                    bAdd = false;
                    //--- データベースの時刻情報を、画面用にプロパティに保存 ---//
                    dt01 = DateTime.Parse(_data[row]["ReservationDate"].ToString());
                    dt02 = DateTime.Parse(_data[row]["ReservationTime"].ToString());
                    // The TimeSpan column is parsed as a time of day, and its hours and minutes
                    // are used below as the reservation's length.
                    dtEnd = DateTime.Parse(_data[row]["TimeSpan"].ToString());
                    TimeSpan t01, t02, t03, t04;
                    if (dt01.Date == _date.AddDays(-1).Date)
                    {
                        // このウインドウの１日前に予約をされた場合、そのうち今日の日付分のダッシュボード表示用の時刻情報を設定
                        t01 = DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 23:59:00") - dt02;
                        // Both differences are taken against today's date: t01 is the minutes from
                        // the start time to 23:59 and t02 the length in minutes, so t01 < t02
                        // means the reservation ran past midnight. With both on today's date, a
                        // 22:00 start lasting 04:00 gives t01 = 119 and t02 = 240, so 121 minutes
                        // are drawn from 0:00.
                        t02 = dtEnd - DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 00:00:00");
                        if (t01.TotalMinutes < t02.TotalMinutes)
                        {
                            // 予約時刻が０：００にまたがっている場合、開始時刻を０：００、予約期間中の残り時間を記録。
                            bAdd = true;
                            startMinutes = 0;
                            lengthMinutes = (int)(t02.TotalMinutes - t01.TotalMinutes);
                        }
                        else
                        {
                            // ０：００を跨がない前日の予約は、ここでは表示しない。
                            startMinutes = -1;
                            lengthMinutes = -1;
                        }
                    }
                    else if (dt01.Date == _date.Date)
                    {
                        // このウインドウの日付の予約は、ダッシュボード表示用の時刻情報を設定
                        bAdd = true;
                        // Same test for reservations on the display date. When the length reaches
                        // past 23:59 the bar is clipped there: a 22:00 start lasting 04:00 gives
                        // t03 = 119 and t04 = 240, so start is 1320 and length is 119 minutes.
                        t03 = DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 23:59:00") - dt02;
                        t04 = dtEnd - DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 00:00:00");
                        if (t03.TotalMinutes < t04.TotalMinutes)
                        {
                            // 当日の本来の予約時刻
                            startMinutes = dt02.Hour * 60 + dt02.Minute;
                            lengthMinutes = (int)t03.TotalMinutes;
                        }
                        else
                        {
                            // -1 marks that start and length are still to be taken from the row's
                            // own times below.
                            startMinutes = -1;
                            lengthMinutes = -1;
                        }
                    }
                    if (bAdd)
                    {
                        //--- ダッシュボードに予約情報用の長方形データを登録する準備 ---//
                        rect = new Rectangle();
                        rect.Focusable = true;
                        rect.MouseLeftButtonDown += new MouseButtonEventHandler(Rectangle_MouseLeftButtonDown);
                        rd = new ReservationData();
                        rd._dr = _data[row];
                        // The row travels with the rectangle in Tag, which the click handler reads
                        // back.
                        rect.Tag = rd;
                        rect.Height = _r.Height;
                        if (startMinutes < 0)
                        {
                            //--- 通常の場合 ---//
                            startMinutes = dt02.Hour * 60 + dt02.Minute;           // 開始時刻を分に直し保存。
                        }
                        else if (dt01.Date != _date.Date)
                        {
                            //--- ０時を跨ぐ予約 ---//
                            startMinutes = 0;
                        }
                        // Minutes map linearly onto the bar: 600 minutes (10:00) gives 720 * 600 /
                        // 1440 = 300 pixels from the bar's left edge.
                        marginLeft = ConstLibrary.BAR_WIDTH * startMinutes / (24 * 60);                 // 予約情報の表示位置のX軸値を計算する。
                        rect.Margin = new Thickness(_r.Margin.Left + marginLeft, _r.Margin.Top, 0, 0);  // ベース内の開始位置を設定する。
                        if (lengthMinutes < 0)
                        {
                            //--- 通常の場合 ---//
                            lengthMinutes = dtEnd.Hour * 60 + dtEnd.Minute;          // 終了時刻を分に直し保存
                        }
                        //--- 長方形の長さを計算して設定する ---//
                        dblLength = ConstLibrary.BAR_WIDTH * lengthMinutes / (24 * 60);
                        // A 90-minute length gives 720 * 90 / 1440 = 45 pixels; a clipped
                        // 119-minute length starting at 1320 gives 59.5 pixels ending at 719.5.
                        rect.Width = dblLength;
                        br = new SolidColorBrush();
                        // ColorName must be a Colors property name known to GetColor; otherwise
                        // the lookup throws and the catch below ends this Update.
                        br.Color = ConstLibrary.GetColor(_data[row]["ColorName"].ToString());   // カラーマスタ設定の色を登録
                        rect.Fill = br;
                        //--- 作った情報はベースの長方形に乗せる ---//
                        ownerWin.cvsRoot.Children.Add(rect);
                        _rectData.Add(rect);
                    }
                }
            }
            catch (Exception ex)
            {
                ConstLibrary.ShowErrorMessage(ex.Message, "");
            }
        }
        /// <summary>
        /// ベースの長方形上に表示された予約情報をクリックされたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //--- クリック対象のRectangleと予約情報を登録したReservationDataオブジェクトを取得 ---//
            Rectangle r = (Rectangle)sender;
            // Tag holds a ReservationData because Update sets one on every rectangle it wires to
            // this handler.
            ReservationData rd = (ReservationData)r.Tag;
            //--- 更新ウインドウに渡す ---//
            wUpdate ww = new wUpdate();
            ww.Tag = rd;
            ww.ShowDialog();
            // ShowDialog blocks until the dialog closes, so the owner's Reload runs only after it
            // has closed.
            ownerWin.Reload(sender, new RoutedEventArgs());
        }
        #region プロパティ
        /// <summary>
        /// タイムバーの部屋ID
        /// </summary>
        public int RoomID
        {
            get
            {
                return _id;
            }
            set
            {
                // Negative values are ignored and keep the previous ID.
                if (value >= 0)
                {
                    _id = value;
                }
            }
        }
        /// <summary>
        /// タイムバーの部屋名
        /// </summary>
        public string RoomName
        {
            get
            {
                return _RoomName;
            }
            set
            {
                _RoomName = value;
                // Names longer than seven characters wrap after the seventh, so "ABCDEFGHIJ" shows
                // as "ABCDEFG" and "HIJ" on two lines; the property still returns the unwrapped
                // name.
                if (value.Length > 7)
                {
                    lblRoomName.Content = value.Substring(0, 7) + "\n" + value.Substring(7);      // 折り返し
                }
                else
                {
                    lblRoomName.Content = value;
                }
            }
        }
        /// <summary>
        /// このタイムバーの表示予定日付
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _date;
            }
        }
        /// <summary>
        /// ダッシュボードに表示する予約情報のデータリスト
        /// </summary>
        public DataRow[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
        #endregion
    }
    /// <summary>
    /// 予約データをクリック時に渡すデータ構造
    /// </summary>
    public class ReservationData
    {
        public System.Data.DataRow _dr = null;
    }
}
