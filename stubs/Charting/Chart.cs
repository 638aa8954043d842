// Stand-in for the chart of System.Windows.Forms.DataVisualization (Mono's throws NotImplementedException):
// the members ChartPanel calls; it draws each series as a line, nothing more.
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Line }
    public enum DateTimeIntervalType { Hours }
    public enum TextOrientation { Rotated270 }

    public class Grid { public Color LineColor { get; set; } }

    public class LabelStyle
    {
        public Color ForeColor { get; set; }
        public string Format { get; set; }
    }

    public class Axis
    {
        public Grid MajorGrid { get; } = new Grid();
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public DateTimeIntervalType IntervalType { get; set; }
        public double Interval { get; set; }
        public TextOrientation TextOrientation { get; set; }
        /// <summary>NaN: from the data.</summary>
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Color BackColor { get; set; } = Color.White;
        public Color BorderColor { get; set; } = Color.Black;
        public int BorderWidth { get; set; } = 1;
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
    }

    public class Legend { public string Name { get; set; } }

    public class Series
    {
        internal readonly List<PointF> Points = new List<PointF>();
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public string Name { get; set; }
        public SeriesChartType ChartType { get; set; }
        public string XValueMember { get; set; }
        public string YValueMembers { get; set; }
        public int BorderWidth { get; set; } = 1;
        public bool IsVisibleInLegend { get; set; }
        public Color Color { get; set; } = Color.Blue;
    }

    public class SeriesCollection : List<Series>
    {
        public Series Add(string name)
        {
            Series s = new Series { Name = name };
            Add(s);
            return s;
        }

        public Series this[string name] { get { return Find(s => s.Name == name); } }
    }

    public class Chart : Control, ISupportInitialize
    {
        public List<ChartArea> ChartAreas { get; } = new List<ChartArea>();
        public List<Legend> Legends { get; } = new List<Legend>();
        public SeriesCollection Series { get; } = new SeriesCollection();
        public List<string> Titles { get; } = new List<string>();
        public object DataSource { get; set; }

        public Chart() { DoubleBuffered = true; }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        static double number(object value)
        {
            return value is DateTime ? ((DateTime)value).ToOADate() : Convert.ToDouble(value);
        }

        /// <summary>Reads the points of every series from the rows of the DataTable.</summary>
        public void DataBind()
        {
            // Any source other than a DataTable leaves every series empty here, while the library
            // chart also binds views, readers and lists. YValueMembers is used as a single column
            // name, while the library splits a comma-separated list.
            DataTable table = DataSource as DataTable;
            foreach (Series s in Series)
            {
                s.Points.Clear();
                if (table == null) continue;
                foreach (DataRow row in table.Rows)
                    if (row.RowState != DataRowState.Deleted && !(row[s.XValueMember] is DBNull) && !(row[s.YValueMembers] is DBNull))
                        s.Points.Add(new PointF((float)number(row[s.XValueMember]), (float)number(row[s.YValueMembers])));
            }
        }

        /// <summary>
        /// Only the first chart area is drawn: its fill and border, with each series of two or more
        /// points drawn as a polyline. Axes, grid lines, labels, legends and titles are never
        /// drawn, unlike the library chart.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            if (ChartAreas.Count == 0) return;
            ChartArea area = ChartAreas[0];
            Rectangle r = Rectangle.Inflate(ClientRectangle, -10, -10);
            if (r.Width <= 0 || r.Height <= 0) return;
            using (Brush b = new SolidBrush(area.BackColor)) e.Graphics.FillRectangle(b, r);
            using (Pen p = new Pen(area.BorderColor, area.BorderWidth)) e.Graphics.DrawRectangle(p, r);

            List<PointF> all = new List<PointF>();
            foreach (Series s in Series) all.AddRange(s.Points);
            if (all.Count == 0) return;
            double x0 = double.IsNaN(area.AxisX.Minimum) ? all.Min(p => p.X) : area.AxisX.Minimum;
            double x1 = double.IsNaN(area.AxisX.Maximum) ? all.Max(p => p.X) : area.AxisX.Maximum;
            double y0 = double.IsNaN(area.AxisY.Minimum) ? all.Min(p => p.Y) : area.AxisY.Minimum;
            double y1 = double.IsNaN(area.AxisY.Maximum) ? all.Max(p => p.Y) : area.AxisY.Maximum;
            if (x1 <= x0) x1 = x0 + 1;
            if (y1 <= y0) { y0 -= 1; y1 += 1; }
            foreach (Series s in Series)
            {
                if (s.Points.Count < 2) continue;
                PointF[] line = s.Points.Select(p => new PointF(
                    (float)(r.Left + (p.X - x0) / (x1 - x0) * r.Width),
                    (float)(r.Bottom - (p.Y - y0) / (y1 - y0) * r.Height))).ToArray();
                using (Pen p = new Pen(s.Color, s.BorderWidth)) e.Graphics.DrawLines(p, line);
            }
        }
    }
}
