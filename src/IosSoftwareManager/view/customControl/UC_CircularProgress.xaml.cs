/*
 * Draws a circular progress ring from a fraction held in the Progress dependency property, where 1
 * means a full circle. Any change to Progress runs the static change callback, which calls
 * SetProgressValue. That method turns the fraction into three things: a clockwise arc geometry for
 * the foreground path myCycleProcessBar1, a closed full-ring geometry for the background path
 * myCycleProcessBarBack, and a whole-percent label in lbValue. The Loaded and MouseEnter handlers
 * redraw from the current Progress without going through the callback. setColor changes only the
 * stroke of the foreground path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IosSoftwareManager.view.customControl
{
    /// <summary>
    /// UC_CircularProgress.xaml に対する相互作用ロジック
    /// </summary>
    public partial class UC_CircularProgress : UserControl
    {
        /// <summary>
        /// Registered under the name Progress, with a default of 0 and two-way binding by default.
        /// The change callback redraws the ring, and for values below 0.01 it redraws the arc at
        /// 0.01 while keeping the label at the real value, so 0.004 shows a 0.01 arc and "0%".
        /// Negative values fall into the same case.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register(
            nameof(Progress),
            typeof(double),
            typeof(UC_CircularProgress),
            new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, UC_CircularProgress_TargetUpdated)
            );

        public UC_CircularProgress()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 進捗バーの更新
        /// </summary>
        private static void UC_CircularProgress_TargetUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // セットされた値をコントロールに反映する
            (d as UC_CircularProgress).SetProgressValue(System.Convert.ToDouble(e.NewValue));
            // Values below 0.01 are drawn a second time as 0.01, so the arc never shrinks to a
            // zero-length segment. The label is set back to the real value afterwards.
            if (System.Convert.ToDouble(e.NewValue) < 0.01)
            {
                (d as UC_CircularProgress).SetProgressValue(0.01);
                (d as UC_CircularProgress).lbValue.Content = $"{System.Convert.ToDouble(e.NewValue) * 100:0}%";
            }
        }
        /// <summary>
        /// 現在の進行状況
        /// </summary>
        public double Progress
        {
            get => (double)GetValue(UC_CircularProgress.CurrentValueProperty);
            set => SetValue(UC_CircularProgress.CurrentValueProperty, value);
        }

        private static void OnListSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #region 他のメソッド/プロパティ

        /// <summary>
        /// 進捗バーの色の指定
        /// </summary>
        public void setColor(SolidColorBrush brush)
        {
            // Only the foreground arc takes the brush; the background ring keeps whatever stroke
            // it already has.
            myCycleProcessBar1.Stroke = brush;

        }


        #endregion

        #region 内部メソッド
        /// <summary>
        /// 進捗バーの更新
        /// </summary>
        private void SetProgressValue(double percentValue)
        {
            // The fraction becomes degrees clockwise from the top of the circle: 0.25 gives 90,
            // 0.5 gives 180 and 1 gives 360. The branches below pick the quadrant from this value.
            var val = percentValue * 360;

            #region 変数初期化

            //描画円半径
            const double r = 14;
            //描画領域横幅
            const double width = 17;
            //描画領域高さ
            const double height = 3;

            //進捗終点の横幅初期値
            double posX = 0;
            //進捗終点の高さ初期値
            double posY = 0;

            #endregion

            // The label rounds to a whole percent, so 0.456 shows "46%".
            lbValue.Content = $"{percentValue * 100:0}%";

            #region Point設定

            // The circle's centre is (width, height + r) = (17, 17), and every arc starts at its
            // top point (17, 3). isLargeArc tells the ArcSegment to take the longer of the two
            // possible arcs between start and end, which it needs once the sweep passes 180
            // degrees.
            bool isLargeArc = false;
            if (val <= 90)
            {
                //進捗状況が25%以下の時
                var angle = (90 - val) * Math.PI / 180;
                // Trace for 0.25: the angle is 0, so the end point is (17 + 14, 17) = (31, 17),
                // the rightmost point of the circle.
                posX = width + Math.Cos(angle) * r;
                posY = height + r - Math.Sin(angle) * r;
            }
            else if (val <= 180)
            {
                //進捗状況が25%超50%以下の時
                var angle = (val - 90) * Math.PI / 180;
                // Trace for 0.5: the angle is 90 degrees, so the end point is about (17, 31), the
                // bottom of the circle.
                posX = width + Math.Cos(angle) * r;
                posY = height + r + Math.Sin(angle) * r;
            }
            else if (val <= 270)
            {
                isLargeArc = true;
                //進捗状況が50%超75%以下の時
                var angle = (val - 180) * Math.PI / 180;
                // Trace for 0.75: the angle is 90 degrees, so the end point is about (3, 17), the
                // leftmost point of the circle.
                posX = width - Math.Sin(angle) * r;
                posY = height + r + Math.Cos(angle) * r;
            }
            else if (val < 360)
            {
                isLargeArc = true;
                //進捗状況が75%超100%未満の時
                var angle = (val - 270) * Math.PI / 180;
                // As val nears 360 the angle nears 90 degrees, and the end point nears the top
                // point (17, 3).
                posX = width - Math.Cos(angle) * r;
                posY = height + r - Math.Sin(angle) * r;
            }
            //進捗状況が100%の時
            else
            {
                isLargeArc = SweepDirection.Clockwise == SweepDirection.Clockwise;
                // A full circle is drawn as an arc ending 0.001 left of the start, because an arc
                // whose end equals its start draws nothing. The large-arc flag makes it go the
                // whole way round.
                posX = width - 0.001;
                posY = height;
            }

            //進捗線(円弧)終点のPoint設定
            System.Windows.Point point11 = new System.Windows.Point(posX, posY);
            //背景線(円弧)終点のPoint設定
            System.Windows.Point point21 = new System.Windows.Point(width - 0.001, height);

            #endregion

            #region Size設定
            // Both radii equal r, so each arc is part of a circle rather than an ellipse.
            System.Windows.Size size = new System.Windows.Size(r, r);
            #endregion

            #region ArcSegment設定

            System.Windows.Media.ArcSegment arcSegment11 = new System.Windows.Media.ArcSegment();

            SweepDirection sweepDirection = System.Windows.Media.SweepDirection.Clockwise;
            arcSegment11 = new System.Windows.Media.ArcSegment(point11, size, 0, isLargeArc, sweepDirection, true);

            // The background arc always runs from the top nearly all the way round, so it draws a
            // full ring whatever the progress.
            System.Windows.Media.ArcSegment arcSegment12 = new System.Windows.Media.ArcSegment(point21, size, 0, true, sweepDirection, true);

            #endregion

            #region PathSegmentCollection設定

            System.Windows.Media.PathSegmentCollection pathSegmentCollection11 = new System.Windows.Media.PathSegmentCollection();
            pathSegmentCollection11.Add(arcSegment11);


            System.Windows.Media.PathSegmentCollection pathSegmentCollection12 = new System.Windows.Media.PathSegmentCollection();
            pathSegmentCollection12.Add(arcSegment12);



            #endregion

            #region PathFigure設定
            // Both figures start at the top point (17, 3), the point the end positions above are
            // measured from.
            System.Windows.Media.PathFigure pathFigure11 = new System.Windows.Media.PathFigure();
            if (isLargeArc)
                pathFigure11.StartPoint = new System.Windows.Point(width, height);
            else
                pathFigure11.StartPoint = new System.Windows.Point(width, height);
            pathFigure11.Segments = pathSegmentCollection11;

            System.Windows.Media.PathFigure pathFigure12 = new System.Windows.Media.PathFigure();
            pathFigure12.StartPoint = new System.Windows.Point(width, height);
            pathFigure12.Segments = pathSegmentCollection12;
            #endregion

            #region PathFigureCollection設定

            System.Windows.Media.PathFigureCollection pathFigureCollection11 = new System.Windows.Media.PathFigureCollection();
            pathFigureCollection11.Add(pathFigure11);

            System.Windows.Media.PathFigureCollection pathFigureCollection12 = new System.Windows.Media.PathFigureCollection();
            pathFigureCollection12.Add(pathFigure12);

            #endregion

            #region PathGeometry設定          
            System.Windows.Media.PathGeometry pathGeometry11 = new System.Windows.Media.PathGeometry();
            pathGeometry11.Figures = pathFigureCollection11;

            System.Windows.Media.PathGeometry pathGeometry12 = new System.Windows.Media.PathGeometry();
            pathGeometry12.Figures = pathFigureCollection12;

            #endregion

            #region Path設定
            // 路線を連結
            myCycleProcessBar1.Data = pathGeometry11;

            // 路線をパスに適応
            myCycleProcessBarBack.Data = Geometry.Parse(pathGeometry12.ToString(System.Globalization.CultureInfo.InvariantCulture) + " z");
            // The background geometry gets " z" appended to close its figure. The foreground is
            // closed the same way only at exactly 360 degrees, which joins the 0.001 gap.
            // Formatting with the invariant culture gives Geometry.Parse a decimal point it can
            // read.
            if (val == 360)
            {
                myCycleProcessBar1.Data = Geometry.Parse(myCycleProcessBar1.Data.ToString(System.Globalization.CultureInfo.InvariantCulture) + " z");
            }
            #endregion
        }
        #endregion

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Redraws from the current value on mouse enter; this path skips the 0.01 minimum that
            // the change callback applies.
            this.SetProgressValue(this.Progress);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws the ring once the control is loaded, since the change callback does not run
            // while Progress still holds its default of 0.
            this.SetProgressValue(this.Progress);
        }
    }
}
