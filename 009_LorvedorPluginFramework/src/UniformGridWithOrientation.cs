using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// A UniformGrid that fills its cells row by row (Horizontal) or column by column (Vertical).
    /// Collapsed children take no cell.
    /// </summary>
    public class UniformGridWithOrientation : UniformGrid
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(UniformGridWithOrientation),
                new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private int rows_ = 1;
        private int columns_ = 1;

        protected override Size MeasureOverride(Size constraint)
        {
            updateComputedValues();

            Size childConstraint = new Size(constraint.Width / columns_, constraint.Height / rows_);
            double maxChildWidth = 0;
            double maxChildHeight = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(childConstraint);
                maxChildWidth = Math.Max(maxChildWidth, child.DesiredSize.Width);
                maxChildHeight = Math.Max(maxChildHeight, child.DesiredSize.Height);
            }
            return new Size(maxChildWidth * columns_, maxChildHeight * rows_);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double cellWidth = arrangeSize.Width / columns_;
            double cellHeight = arrangeSize.Height / rows_;
            int cell = 0;
            foreach (UIElement child in InternalChildren)
            {
                int row = (Orientation == Orientation.Horizontal) ? cell / columns_ : cell % rows_;
                int column = (Orientation == Orientation.Horizontal) ? cell % columns_ : cell / rows_;
                child.Arrange(new Rect(column * cellWidth, row * cellHeight, cellWidth, cellHeight));
                if (child.Visibility != Visibility.Collapsed)
                    ++cell;
            }
            return arrangeSize;
        }

        /// <summary>
        /// Rows and Columns of 0 are worked out from the number of visible children, e.g. 5
        /// children in 2 columns take 3 rows.
        /// </summary>
        private void updateComputedValues()
        {
            int count = 0;
            foreach (UIElement child in InternalChildren)
                if (child.Visibility != Visibility.Collapsed)
                    ++count;
            count = Math.Max(1, count);

            columns_ = Columns;
            rows_ = Rows;
            if (columns_ == 0 && rows_ == 0)
                columns_ = (int)Math.Ceiling(Math.Sqrt(count));
            if (rows_ == 0)
                rows_ = (count + columns_ - 1) / columns_;
            else if (columns_ == 0)
                columns_ = (count + rows_ - 1) / rows_;
        }
    }
}
