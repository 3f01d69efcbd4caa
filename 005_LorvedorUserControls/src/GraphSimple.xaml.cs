/*
 * A WPF user control wraps a ZedGraph chart: the constructor sets the title and optional axis
 * labels, showGraph adds line curves and redraws, and setMinMaxX fixes the X range.
 */
using System.Windows.Controls;
using ZedGraph;

namespace Lorvedor.UserControls
{
    public partial class GraphSimple : System.Windows.Controls.UserControl
    {
        public GraphSimple(string title, string xAxisLabel, string yAxisLabel)
        {
            InitializeComponent();
            zResult.IsShowPointValues = true;
            zResult.GraphPane.Title.Text = title;
            // A null label keeps the pane's default axis title.
            if (xAxisLabel != null)
            {
                zResult.GraphPane.XAxis.Title = new AxisLabel(xAxisLabel, "", 11, System.Drawing.Color.Black, false, false, false);
            }
            if (yAxisLabel != null)
            {
                zResult.GraphPane.YAxis.Title = new AxisLabel(yAxisLabel, "", 11, System.Drawing.Color.Black, false, false, false);
            }
        }
        public void showGraph(string label, double[] xData, double[] yData, string color)
        {
            var col = System.Drawing.Color.FromName(color);
            zResult.GraphPane.AddCurve(label, xData, yData, col, SymbolType.None);
            // AxisChange recalculates the axis scales for the new curve before Invalidate requests
            // a repaint.
            zResult.AxisChange();
            zResult.Invalidate();
        }
        /// <summary>
        /// No repaint follows here, so the new range shows on the next redraw.
        /// </summary>
        public void setMinMaxX(double min, double max)
        {
            zResult.GraphPane.XAxis.Scale.Min = min;
            zResult.GraphPane.XAxis.Scale.Max = max;
        }

    }
}
