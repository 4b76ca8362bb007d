/*
 * Custom view that draws a graph of a GraphModel's values into an off-screen bitmap. The graph has
 * arrow-tipped axes, labelled value gridlines, two-hourly vertical gridlines labelled by hour of
 * day, and a yellow line through the readings of a 25-hour window. Whenever the size changes or a
 * new model is set, the bitmap, its canvas, the paints and the path are all rebuilt in the same
 * order: ReleaseData, then InitializeGraph, then a new bitmap and canvas, then the axes, then the
 * line. Draw only copies that bitmap to the screen. Exceptions thrown while drawing are sent to
 * App Center Crashes.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using System;
using System.Linq;
using PogodaTorun.Core;
using Microsoft.AppCenter.Crashes;

namespace PogodaTorun.Droid
{
    public class GraphView : View
    {
        public double CanvasHeight { get; set; }
        public double CanvasWidth { get; set; }

        /// <summary>
        /// Canvas y grows downward, so the bottom level is the larger y. For example, with a height
        /// of 400 the bottom is at 370, the top at 30 and GraphHeight is 340.
        /// </summary>
        public double GraphBottomLevel => Math.Max(0, CanvasHeight - _plotMarginVertical);
        public double GraphTopLevel => _plotMarginVertical;
        public double GraphLeft => _plotMarginHorizontal;
        public double GraphRight => Math.Max(0, CanvasWidth - _plotMarginHorizontal);
        public double GraphRightInfimal => Math.Max(0, GraphRight - 16);
        public double GraphWidth => Math.Max(0, GraphRight - GraphLeft);
        public double GraphHeight => Math.Max(0, GraphBottomLevel - GraphTopLevel);

        public DateTime Time { get; set; }

        private Paint mPaint;
        /// <summary>
        /// mCanvas draws into mBitmap, so every DrawLine and WriteText call ends up in this bitmap.
        /// </summary>
        private Bitmap mBitmap;
        private Canvas mCanvas;
        private Path mPath;
        private Paint mBitmapPaint;

        private const double _plotMarginHorizontal = 64;
        private const double _plotMarginVertical = 30;
        private const double _arrowheadLength = 10;
        private const double _halfArrowheadWidth = 2;

        private GraphModel model;

        public GraphModel Model
        {
            get => model;
            set
            {
                // Null and the same instance are ignored, so setting the current model again does
                // not trigger a redraw.
                if (value != null && value != model)
                {
                    model = value;
                    // Before the first layout the size is unknown, so the model is only stored
                    // here, and OnSizeChanged draws it later.
                    if ((int)CanvasWidth == 0 || (int)CanvasHeight == 0) return;
                    // Paint and path are recreated here, so stroke and text size follow the
                    // current canvas width; the old ones are disposed first.
                    ReleaseData();
                    InitializeGraph();
                    mBitmap = Bitmap.CreateBitmap((int)CanvasWidth, (int)CanvasHeight, Bitmap.Config.Argb4444);
                    mCanvas = new Canvas(mBitmap);
                    DrawCoordinateSystem(Model);
                    DrawTheGraph(Model);
                }
            }
        }

        public GraphView(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
        {
            // CanvasWidth is still 0 at this point, so the first paint gets the small stroke and
            // text sizes.
            InitializeGraph();
            Time = DateTime.Now;
        }

        protected override void Dispose(bool disposing)
        {
            if (mBitmap != null)
                mBitmap.Dispose();
            if (mCanvas != null)
                mCanvas.Dispose();
            if (mBitmapPaint != null)
                mBitmapPaint.Dispose();
            if (mPaint != null)
                mPaint.Dispose();
            if (mPath != null)
                mPath.Dispose();
            model = null;
            Model = null;
            base.Dispose(disposing);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // Zero sizes are skipped. Otherwise Bitmap.CreateBitmap would be asked for an empty
            // bitmap.
            if (w > 0 && h > 0)
            {
                CanvasHeight = h;
                CanvasWidth = w;

                ReleaseData();
                InitializeGraph();
                mBitmap = Bitmap.CreateBitmap((int)CanvasWidth, (int)CanvasHeight, Bitmap.Config.Argb4444);
                mCanvas = new Canvas(mBitmap);
                DrawCoordinateSystem(Model);
                DrawTheGraph(Model);
            }
        }

        public override void Draw(Canvas canvas)
        {
            // The whole graph is already in mBitmap, and this only copies it to the screen.
            canvas.DrawBitmap(mBitmap, 0, 0, mBitmapPaint);
            canvas.DrawPath(mPath, mPaint);
            canvas.Save();
            canvas.Restore();
        }

        public void DrawTheGraph(GraphModel model)
        {
            // On canvases wider than 700 px the data line is drawn 3 px thick instead of 2.
            mPaint.StrokeWidth = CanvasWidth > 700 ? 3 : 2;
            mPaint.SetARGB(255, 248, 220, 4);
            try
            {
                double minValue = model.Values.Min();
                double maxValue = model.Values.Max();
                // The axis bounds are rounded outward to multiples of the step. For values 3.2 to
                // 8.7 the range is 5.5, so the scale is 2, min is floor(1.6)*2 = 2, max is
                // ceil(4.35)*2 = 10, and fullRange is 8.
                double range = maxValue - minValue;
                double scale = CountScale(range);
                double min = minValue / scale;
                min = Math.Floor(min) * scale;
                double max = maxValue / scale;
                max = Math.Ceiling(max) * scale;
                // The Max(1, …) keeps the divisor above zero when every value is the same multiple
                // of the step. DrawCoordinateSystem applies the same floor to its labels.
                double fullRange = Math.Max(1, max - min);
                double y = (model.Values[0] - min) / fullRange * (GraphBottomLevel - GraphTopLevel);
                double x = 0;
                double oldx = x;
                double oldy = y;

                // The window starts one day before the reading time truncated to the whole hour.
                var readingHour = model.Time.AddMinutes(-model.Time.Minute);
                var windowStart = readingHour.AddDays(-1);
                for (int i = 0; i < model.Values.Count; ++i)
                {
                    double periodFromWindowStart = (windowStart.UnixTimeStampToDateTime(model.Times[i], true) - windowStart).TotalSeconds;
                    // A reading before the window is skipped, and oldx = -1 marks that the next
                    // plotted point has no predecessor.
                    if (periodFromWindowStart < 0) { oldx = -1; continue; }

                    y = (model.Values[i] - min) / fullRange * (GraphBottomLevel - GraphTopLevel);
                    // The width covers 25 hours, so a reading 12.5 h after the window start lands
                    // at mid-width.
                    x = GraphWidth * periodFromWindowStart / (25 * 3600);
                    // After a gap, the first point becomes a zero-length segment, so the line is
                    // not joined to a skipped reading.
                    if (oldx < 0) { oldx = x; oldy = y; }
                    // y is subtracted from the bottom level because screen y grows downward.
                    DrawLine(GraphLeft + oldx, GraphLeft + x, GraphBottomLevel - oldy, GraphBottomLevel - y);
                    oldy = y;
                    oldx = x;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return;
            }

            // A redraw is requested only when plotting succeeded, and the paint is then left
            // black.
            Invalidate();
            mPaint.SetARGB(255, 0, 0, 0);
        }

        public void DrawCoordinateSystem(GraphModel model)
        {
            if ((int)CanvasWidth == 0 || (int)CanvasHeight == 0) return;
            mPaint.StrokeWidth = CanvasWidth > 700 ? 1.5f : 1;
            mPaint.SetARGB(255, 255, 255, 255);
            try
            {
                // The top arrowhead is a triangle on the y axis: its base spans ±2 px at 10 px
                // above the plot, and its tip is 20 px above.
                var yTopArrowheadBottom = GraphTopLevel - _arrowheadLength;
                var leftStart = GraphLeft - _halfArrowheadWidth;
                var yTopPeakLevel = GraphTopLevel - _arrowheadLength * 2;
                var xPeakPoint = GraphLeft;
                var bottomStart2 = GraphTopLevel - _arrowheadLength;
                var rightStart = GraphLeft + _halfArrowheadWidth;

                DrawLine(leftStart, xPeakPoint,yTopArrowheadBottom, yTopPeakLevel);
                DrawLine(xPeakPoint, rightStart, yTopPeakLevel, bottomStart2);
                DrawLine(rightStart, leftStart, bottomStart2, yTopArrowheadBottom);

                // The right arrowhead mirrors this at the end of the x axis: its base spans ±2 px
                // at 10 px past GraphRight, and its tip is 20 px past.
                var yMapBottomLevel = GraphBottomLevel - _halfArrowheadWidth;
                var rightStart2 = GraphRight + _arrowheadLength;
                var yBottomPeakLevel = GraphBottomLevel;
                var rightPeak2 = GraphRight + _arrowheadLength * 2;
                var yBottomStart2 = GraphBottomLevel + _halfArrowheadWidth;
                var rightStart3 = GraphRight + _arrowheadLength;

                DrawLine(rightStart2, rightPeak2, yMapBottomLevel,yBottomPeakLevel);
                DrawLine(rightPeak2, rightStart3, yBottomPeakLevel,yBottomStart2);
                DrawLine(rightStart3, rightStart2, yBottomStart2,yMapBottomLevel);

                // Both axes run from the origin to the base of their arrowheads.
                DrawLine(GraphLeft, GraphLeft, GraphBottomLevel, GraphTopLevel - _arrowheadLength);
                DrawLine(GraphLeft, GraphRight + _arrowheadLength, GraphBottomLevel, GraphBottomLevel);


                mPaint.SetARGB(255, 255, 255, 255);
                mPaint.StrokeWidth = 1;
                mPaint.Alpha = 150;


                double minValue = model.Values.Min();
                double maxValue = model.Values.Max();
                double range = maxValue - minValue;
                double scale = CountScale(range);
                double min = minValue / scale;
                min = Math.Floor(min) * scale;
                double max = maxValue / scale;
                max = Math.Ceiling(max) * scale;
                // The bounds are the same as in DrawTheGraph, so gridlines line up with the
                // plotted values. When the span is below 1, it is forced to 1 with 0.2 steps,
                // which gives 5 intervals.
                double fullRange = max - min;
                if (fullRange < 1)
                {
                    fullRange = 1;
                    scale = 0.2;
                }
                // This counts intervals, not lines. For the 2 to 10 example it gives 4 intervals,
                // so lines are drawn at 2, 4, 6, 8 and 10.
                int numberOfPoints = (int)(fullRange / scale);

                for (int i = 0; i <= numberOfPoints; ++i)
                {
                    mPaint.Alpha = 150;
                    // Each gridline stops 4% of the graph width short of the right edge.
                    DrawLine(GraphLeft,
                        GraphRight - 0.04 * (GraphRight - GraphLeft),
                        GraphBottomLevel - (GraphBottomLevel - GraphTopLevel) * i / numberOfPoints,
                        GraphBottomLevel - (GraphBottomLevel - GraphTopLevel) * i / numberOfPoints);
                    mPaint.Alpha = 255;
                    // The labels sit in the left margin at x = 6, shifted 3 px down to line up
                    // with their gridline.
                    WriteText((min + i * scale).ToString(), 6, 3 + (float)GraphBottomLevel - (float)((GraphBottomLevel - GraphTopLevel) * i / numberOfPoints));
                }



                // The window start has the same hour of day as the reading, so the labels start
                // from that hour at the left edge. For 14:37 the labels are 14, 16, … 22, 00, …
                // 14, which is 13 labels over 24 hours.
                int orientationHour = model.Time.Hour;
                for (int i = 0; i <= 25; i += 2)
                {
                    mPaint.Alpha = 255;

                    // The hour is taken modulo 24 and zero-padded, so 6 becomes "06".
                    var hourLabel = (orientationHour % 24 < 10 ? "0" : "") +((orientationHour % 24).ToString());
                    WriteText(hourLabel, 19 + (float)GraphLeft + i * (float)GraphWidth / 25 - 32, (float)GraphBottomLevel + 29);

                    // No gridline is drawn at i = 0, where the y axis already runs.
                    if (i > 0 && i % 2 == 0)
                    {
                        mPaint.Alpha = 150;
                        DrawLine(
                            GraphLeft + i * GraphWidth / 25,
                            GraphLeft + i * GraphWidth / 25,
                            GraphTopLevel, 
                            GraphBottomLevel);
                    }

                    orientationHour += 2;
                }
                mPaint.Alpha = 255;
                // The unit label sits at 26/25 of the width, past the last hour label.
                WriteText("(h)", 19 + (float)GraphLeft + 26 * (float)GraphWidth / 25 - 32, (float)GraphBottomLevel + 29);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// This disposes and clears every drawing object. InitializeGraph and a new bitmap and
        /// canvas must follow before any drawing, because DrawLine and WriteText use mCanvas and
        /// mPath.
        /// </summary>
        public void ReleaseData()
        {
            if (mBitmap != null)
            {
                mBitmap.Dispose();
                mBitmap = null;
            }
            if (mCanvas != null)
            {
                mCanvas.Dispose();
                mCanvas = null;
            }
            if (mBitmapPaint != null)
            {
                mBitmapPaint.Dispose();
                mBitmapPaint = null;
            }
            if (mPaint != null)
            {
                mPaint.Dispose();
                mPaint = null;
            }
            if (mPath != null)
            {
                mPath.Dispose();
                mPath = null;
            }
        }

        /// <summary>
        /// The sizes depend on CanvasWidth, so this must run after the width is known: 2 px stroke
        /// and 24 px text above 500 px, otherwise 1 px and 18 px.
        /// </summary>
        private void InitializeGraph()
        {
            mPaint = new Paint();
            mPaint.AntiAlias = true;
            mPaint.Dither = true;
            mPaint.SetARGB(255, 255, 255, 255);
            mPaint.SetStyle(Paint.Style.FillAndStroke);
            mPaint.StrokeJoin = Paint.Join.Round;
            mPaint.StrokeCap = Paint.Cap.Round;
            if (CanvasWidth > 500)
            {
                mPaint.StrokeWidth = 2f;
                mPaint.TextSize = 24f;
            }
            else
            {
                mPaint.StrokeWidth = 1f;
                mPaint.TextSize = 18f;
            }
            mPath = new Path();
            mBitmapPaint = new Paint();
            mBitmapPaint.SetARGB(255, 255, 223, 223);
        }

        /// <summary>
        /// The argument order is x1, x2, y1, y2, not point by point. The path is reset afterwards
        /// so it holds nothing between calls.
        /// </summary>
        private void DrawLine(double x1, double x2, double y1, double y2)
        {
            mPath.Reset();
            mPath.MoveTo((float)x1, (float)y1);
            mPath.LineTo((float)x2, (float)y2);
            mCanvas.DrawPath(mPath, mPaint);
            mPath.Reset();
        }

        private void WriteText(string text, float x, float y)
        {
            // The text is drawn with the paint's current alpha, color and text size.
            mCanvas.DrawText(text.Trim(), x, y, mPaint);
        }

        /// <summary>
        /// Step between value gridlines for a given spread of readings.
        /// </summary>
        private double CountScale(double gap)
        {
            // For example, a spread of 5.5 gives a step of 2. Spreads below 1 get 0.2, and spreads
            // of 500 or more get 200.
            if (gap < 0.5)
                return 0.2;
            else if (gap < 1)
                return 0.2;
            else if (gap < 2)
                return 0.4;
            else if (gap < 5)
                return 1;
            else if (gap < 10)
                return 2;
            else if (gap < 20)
                return 4;
            else if (gap < 50)
                return 10;
            else if (gap < 100)
                return 20;
            else if (gap < 200)
                return 50;
            else if (gap < 500)
                return 100;
            else if (gap < 1000)
                return 200;
            else
                return 200;
        }
    }
}
