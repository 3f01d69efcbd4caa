using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace JalveTia.Classes
{
    /// <summary>
    /// A class encapsulating a ROI (region of interest).
    /// </summary>
    [Serializable]
    public class Roi : INotifyPropertyChanged
    {
        /// <summary>
        /// The event is excluded from serialization so subscribers are not serialized with the ROI.
        /// After deserialization it is null, which the ?.Invoke calls in set tolerate.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a ROI that is completely disabled.
        /// </summary>
        /// <returns></returns>
        public static Roi none() { return new Roi(-1d, -1d, -1d, -1d); }

        /// <summary>
        /// This is kept in [0, 0.9999999] and never above endX, unless the ROI is unset, where it
        /// is -1.
        /// </summary>
        public double startX { get; private set; }

        /// <summary>
        /// This is kept in [0, 0.9999999] and never above endY, unless the ROI is unset, where it
        /// is -1.
        /// </summary>
        public double startY { get; private set; }

        public double endX { get; private set; }

        public double endY { get; private set; }

        /// <summary>
        /// Wether this instance refers to a valid ROI rather than the ROI.none()
        /// </summary>
        public bool isValid
        {
            get
            {
                return startX != -1d && startY != -1d && endX != -1d && endY != -1d;
            }
        }

        /// <summary>
        /// Gets whether this Roi refers to one single pixel.
        /// </summary>
        /// <returns>True, if it refers to one single pixel.</returns>
        public bool isPoint
        {
            get
            {
                // Uses exact double comparison, which holds for ROIs built from one pixel or from
                // identical corners.
                return isValid && startX == endX && startY == endY;
            }
        }

        /// <summary>
        /// Constructor for unitless values [0;1].
        /// </summary>
        /// <param name="startX">x coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="startY">y coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="endX">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        /// <param name="endY">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        public Roi(double startX, double startY, double endX, double endY)
        {
            // Range checks run only when no coordinate is -1. With some but not all at -1, set
            // clamps those to 0 instead of throwing.
            if (startX != -1d && startY != -1d && endX != -1d && endY != -1d)
            {
                // The upper bound 1 is exclusive, matching pixel indices 0..xRes-1 divided by
                // xRes.
                if (startX < 0d || startX >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0, 1]!");
                if (startY < 0d || startY >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0, 1]!");
                if (endX < 0d || endX >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0, 1]!");
                if (endY < 0d || endY >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0, 1]!");
            }
            set(startX, startY, endX, endY);
        }

        /// <summary>
        /// Constructor for unitless values [0;1].
        /// </summary>
        /// <param name="p1">The first point. X and Y are unitless [0;1].</param>
        /// <param name="p2">The second point. X and Y are unitless [0;1].</param>
        public Roi(Point p1, Point p2)
        {
            if (p1.X != -1d && p1.Y != -1d && p2.X != -1d && p2.Y != -1d)
            {
                if (p1.X < 0d || p1.X >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0.1]!");
                if (p1.Y < 0d || p1.Y >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0.1]!");
                if (p2.X < 0d || p2.X >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0.1]!");
                if (p2.Y < 0d || p2.Y >= 1d)
                    throw new Exception("Roi constructor: points must be in unitless values between (0.1]!");
            }
            set(p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// Constructor accepting absolute pixel coordinates.
        /// </summary>
        /// <param name="startX">x coordinate for ROI's top left point in pixels.</param>
        /// <param name="startY">y coordinate for ROI's top left point in pixels.</param>
        /// <param name="endX">x coordinate for ROI's bottom right point in pixels.</param>
        /// <param name="endY">x coordinate for ROI's bottom right point in pixels.</param>
        /// <param name="xRes">x resolution of sensor in pixels.</param>
        /// <param name="yRes">y resolution of sensor in pixels.</param>
        public Roi(int startX, int startY, int endX, int endY, int xRes, int yRes)
        {
            // All four must be -1 to mean "none". A single -1 fails the range checks below and
            // throws.
            if (startX == -1 && startY == -1 && endX == -1 && endY == -1)
                set(-1d, -1d, -1d, -1d);
            else
            {
                // These checks also reject xRes or yRes of 0 or less, because no coordinate can be
                // >= 0 and < 0. That guarantees the divisions below never divide by zero. For
                // example, pixel 320 at xRes 640 stores 0.5.
                if (startX < 0 || startX >= xRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < x < xRes ({0})!", xRes));
                if (startY < 0 || startY >= yRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < y < yRes ({0})!", yRes));
                if (endX < 0 || endX >= xRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < x < xRes ({0})!", xRes));
                if (endY < 0 || endY >= yRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < y < yRes ({0})!", yRes));

                set((double)startX / xRes, (double)startY / yRes, (double)endX / xRes, (double)endY / yRes);
            }
        }

        /// <summary>
        /// Constructor accepting absolute pixel coordinates.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="xRes">x resolution of sensor in pixels.</param>
        /// <param name="yRes">y resolution of sensor in pixels.</param>
        public Roi(System.Drawing.Point point, int xRes, int yRes)
        {
            // Both start and end are set to the same pixel, so the result reports isPoint as true.
            if (point.X == -1 && point.Y == -1)
                set(-1d, -1d, -1d, -1d);
            else
            {
                if (point.X < 0 || point.X >= xRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < x < xRes ({0})!", xRes));
                if (point.Y < 0 || point.Y >= yRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < y < yRes ({0})!", yRes));

                set((double)point.X / xRes, (double)point.Y / yRes, (double)point.X / xRes, (double)point.Y / yRes);
            }
        }

        /// <summary>
        /// Constructor accepting absolute pixel coordinates.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="xRes">x resolution of sensor in pixels.</param>
        /// <param name="yRes">y resolution of sensor in pixels.</param>
        public Roi(System.Drawing.Point p1, System.Drawing.Point p2, int xRes, int yRes)
        {
            if (p1.X == -1 && p1.Y == -1 && p2.X == -1 && p2.Y == -1)
                set(-1d, -1d, -1d, -1d);
            else
            {
                if (p1.X < 0 || p1.X >= xRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < x < xRes ({0})!", xRes));
                if (p1.Y < 0 || p1.Y >= yRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < y < yRes ({0})!", yRes));
                if (p2.X < 0 || p2.X >= xRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < x < xRes ({0})!", xRes));
                if (p2.Y < 0 || p2.Y >= yRes)
                    throw new Exception(String.Format("Roi constructor: points must be valid pixel coordinates 0 < y < yRes ({0})!", yRes));

                set((double)p1.X / xRes, (double)p1.Y / yRes, (double)p2.X / xRes, (double)p2.Y / yRes);
            }
        }

        /// <summary>
        /// Copy the argument to the current object.
        /// </summary>
        /// <param name="roi">The Roi to copy.</param>
        public void set(Roi roi)
        {
            set(roi.startX, roi.startY, roi.endX, roi.endY);
        }

        /// <summary>
        /// Erase ROI.
        /// </summary>
        public void clear()
        {
            set(-1d, -1d, -1d, -1d);
        }

        private void set(double startX, double startY, double endX, double endY)
        {
            // Only all four coordinates being -1 keeps the "none" state. This is why isValid
            // either sees all four at -1 or none at -1.
            if (startX == -1d && startY == -1d && endX == -1d && endY == -1d)
            {
                this.startX = this.startY = this.endX = this.endY = -1d;
            }
            else
            {
                // Clamping to [0, 0.9999999] keeps every stored coordinate below 1, so the values
                // stay inside the range the constructors accept. It also turns a stray -1 into 0
                // when not all four coordinates are -1.
                startX = Math.Min(0.9999999, Math.Max(0d, startX));
                startY = Math.Min(0.9999999, Math.Max(0d, startY));
                endX = Math.Min(0.9999999, Math.Max(0d, endX));
                endY = Math.Min(0.9999999, Math.Max(0d, endY));
                // Corners are reordered so start is never greater than end. For example, startX
                // 0.8 with endX 0.2 is stored as startX 0.2 and endX 0.8.
                if (startX < endX) { this.startX = startX; this.endX = endX; }
                else { this.startX = endX; this.endX = startX; }
                if (startY < endY) { this.startY = startY; this.endY = endY; }
                else { this.startY = endY; this.endY = startY; }
            }

            // Notifications are raised only after all four fields are assigned, so handlers never
            // see a half-updated ROI. They fire on every call, even when nothing changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isValid"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("startX"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("startY"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("endX"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("endY"));
        }

        /// <summary>
        /// Get coordinates of ROI.
        /// </summary>
        /// <param name="roiStartX">x coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="roiStartY">y coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="roiEndX">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        /// <param name="roiEndY">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        public void getCoords(out double roiStartX, out double roiStartY, out double roiEndX, out double roiEndY)
        {
            // An unset ROI returns -1 in all four outputs.
            roiStartX = startX;
            roiStartY = startY;
            roiEndX = endX;
            roiEndY = endY;
        }

        /// <summary>
        /// Caculates ROI in absolute pixel coordinates.
        /// </summary>
        /// <param name="xRes">x resolution of sensor in pixels.</param>
        /// <param name="yRes">y resolution of sensor in pixels.</param>
        /// <param name="roiStartX">x coordinate for ROI's top left point in pixels.</param>
        /// <param name="roiStartY">y coordinate for ROI's top left point in pixels.</param>
        /// <param name="roiEndX">x coordinate for ROI's bottom right point in pixels.</param>
        /// <param name="roiEndY">x coordinate for ROI's bottom right point in pixels.</param>
        public void calcAbsolute(int xRes, int yRes, out int roiStartX, out int roiStartY, out int roiEndX, out int roiEndY)
        {
            // An unset ROI yields -1 for every output, the same sentinel the pixel constructors
            // accept for "none".
            if (!isValid)
            {
                roiStartX = roiStartY = roiEndX = roiEndY = -1;
                return;
            }

            // Math.Min catches rounding past the last pixel. For example, endX 0.9999999 at xRes
            // 640 gives 639.99994, which rounds to 640 and is then clamped to 639.
            roiStartX = (int)Math.Min(xRes - 1, Math.Max(0, Math.Round(startX * xRes)));
            roiStartY = (int)Math.Min(yRes - 1, Math.Max(0, Math.Round(startY * yRes)));
            roiEndX = (int)Math.Min(xRes - 1, Math.Max(0, Math.Round(endX * xRes)));
            roiEndY = (int)Math.Min(yRes - 1, Math.Max(0, Math.Round(endY * yRes)));
        }

        /// <summary>
        /// Check if given roi is in sensor's borders.
        /// </summary>
        /// <param name="xRes">x resolution of sensor in pixels.</param>
        /// <param name="yRes">y resolution of sensor in pixels.</param>
        /// <param name="roiStartX">x coordinate for ROI's top left point in pixels.</param>
        /// <param name="roiStartY">y coordinate for ROI's top left point in pixels.</param>
        /// <param name="roiEndX">x coordinate for ROI's bottom right point in pixels.</param>
        /// <param name="roiEndY">x coordinate for ROI's bottom right point in pixels.</param>
        public static bool check(int xRes, int yRes, int roiStartX, int roiStartY, int roiEndX, int roiEndY)
        {
            // Start may equal end, which describes a single pixel, but start may not exceed end.
            if (roiStartX < 0 || roiStartX >= xRes || roiStartY < 0 || roiStartY >= yRes ||
                roiEndX < 0 || roiEndX >= xRes || roiEndY < 0 || roiEndY >= yRes ||
                roiStartX > roiEndX || roiStartY > roiEndY || xRes < 0 || yRes < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Comparison and/or verification.
        /// </summary>
        /// <param name="startX">x coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="startY">y coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="endX">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        /// <param name="endY">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        /// <returns></returns>
        public static bool isValid2(double startX, double startY, double endX, double endY)
        {
            // This is the static counterpart of isValid for raw coordinates. It is true only if no
            // coordinate is -1.
            return startX != -1d && startY != -1d && endX != -1d && endY != -1d;
        }

        /// <summary>
        /// Check if both rois are the same.
        /// </summary>
        /// <param name="obj">The second object.</param>
        /// <returns>True, if both have the same values.</returns>
        public override bool Equals(object obj)
        {
            Roi r2 = obj as Roi;
            if (r2 != null)
            {
                return startX == r2.startX &&
                startY == r2.startY &&
                endX == r2.endX &&
                endY == r2.endY;
            }
            // obj is not a Roi here, so reference equality returns false, including for null.
            return base.Equals(obj);
        }

        /// <summary>
        /// Check if both rois are the same.
        /// </summary>
        /// <param name="startX">x coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="startY">y coordinate for ROI's top left point, unitless [0;1].</param>
        /// <param name="endX">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        /// <param name="endY">x coordinate for ROI's bottom right point, unitless [0;1].</param>
        /// <returns>True, if both have the same values.</returns>
        public bool Equals(double startX, double startY, double endX, double endY)
        {
            return this.startX == startX &&
                this.startY == startY &&
                this.endX == endX &&
                this.endY == endY;
        }

        /// <summary>
        /// Calculate hash code.
        /// </summary>
        /// <returns>A hash code.</returns>
        public override int GetHashCode()
        {
            // Equal ROIs always hash alike because the hash uses only the compared fields. For
            // example, (0.1, 0.2, 0.3, 0.4) gives 10203040, and none() gives -101010100.
            // Coordinates below 1 keep the sum within int range.
            return (int)(startX * 100000000 + startY * 1000000 + endX * 10000 + endY * 100);
        }

        /// <summary>
        /// Returns information about this ROI including size and point coordinates.
        /// </summary>
        /// <param name="xRes">Number of pixels in x direction.</param>
        /// <param name="yRes">Number of pixels in y direction.</param>
        /// <returns></returns>
        public string ToString(int xRes, int yRes)
        {
            if (!isValid)
                return "<noROI>";
            int rsx, rsy, rex, rey;
            calcAbsolute(xRes, yRes, out rsx, out rsy, out rex, out rey);
            // Width and height are inclusive of both corner pixels. For example, columns 0 to 639
            // give a width of 640.
            return String.Format("{0}x{1}px ({2},{3})-({4},{5})", rex - rsx + 1, rey - rsy + 1, rsx, rsy, rex, rey);
        }
    }
}
