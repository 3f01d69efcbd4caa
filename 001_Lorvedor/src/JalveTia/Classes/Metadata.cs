/*
 * Stores a tagged byte payload that describes an image overlay shape (crosshair, chessboard
 * corners, point list, rectangle, circle or X mark) and converts between that payload and
 * geometric values. The factories write four color bytes in R, G, B, A order followed by
 * coordinates, and each parse method reads that layout back. Each parse method first checks the id
 * and the byte length, and on a mismatch it falls back to NaN geometry and black. scaleDown,
 * mirrorAtYZPlane and rotate180AroundZ decode with a parse method, transform the coordinates and
 * re-encode with the matching factory. They return a new instance for the ids they handle and the
 * same instance otherwise. toMetadataC copies the payload into unmanaged memory, which
 * freeMetaDataC releases.
 */
using JalveTia.C;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace JalveTia.Classes
{
    /// <summary>
    /// No member writes into data_ after construction; the transforms below build new instances
    /// instead of editing this one.
    /// </summary>
    public class Metadata
    {
        /// <summary>
        /// id decides which parse method accepts the payload; every parse method returns its NaN
        /// fallback when id is not its own kind.
        /// </summary>
        public readonly MetadataId id;
        /// <summary>
        /// Bytes 0 to 3 hold R, G, B, A, and the rest are 8-byte doubles in BitConverter's machine
        /// byte order, so writing and reading must use the same byte order.
        /// </summary>
        private byte[] data_;
        /// <summary>
        /// Array.AsReadOnly wraps data_ without copying it, so each access allocates a small
        /// wrapper that shows the current array contents.
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<byte> data { get { return Array.AsReadOnly(data_); } }

        /// <summary>
        /// The array is kept by reference, not copied, so a caller that changes it afterwards also
        /// changes this payload.
        /// </summary>
        public Metadata(MetadataId id, byte[] data) 
        {
            this.id = id; 
            data_ = data;
        }

        /// <summary>
        /// Allocates two unmanaged blocks, the struct and a separate data buffer, and copies the
        /// payload in. The caller owns both blocks and must release them through freeMetaDataC,
        /// because the garbage collector never frees AllocHGlobal memory. dataLen carries the byte
        /// count, since the native side receives only a raw pointer.
        /// </summary>
        unsafe internal MetadataC* toMetadataC()
        {
            MetadataC* metaData = (MetadataC*)Marshal.AllocHGlobal(sizeof(MetadataC));
            (*metaData).id = id;
            (*metaData).dataLen = (uint)data_.Length;
            (*metaData).data = (byte*)Marshal.AllocHGlobal(data_.Length);
            Marshal.Copy(data_, 0, (IntPtr)(*metaData).data, data_.Length);
            return metaData;
        }

        /// <summary>
        /// The pointer must come from toMetadataC and be freed exactly once. The data buffer is
        /// freed first because its address is read from the struct, which can no longer be read
        /// once the struct itself is released.
        /// </summary>
        unsafe internal void freeMetaDataC(MetadataC* metaDataC)
        {
            Marshal.FreeHGlobal((IntPtr)(*metaDataC).data);
            (*metaDataC).data = null;
            Marshal.FreeHGlobal((IntPtr)metaDataC);
            metaDataC = null;
        }

        /// <summary>
        /// Produces a 20-byte payload of 4 color bytes, then X in bytes 4 to 11 and Y in bytes 12
        /// to 19 as doubles, which is exactly the length parseCrosshair demands.
        /// </summary>
        public static Metadata fromCrossHair(Point point, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            data.AddRange(BitConverter.GetBytes(point.X));
            data.AddRange(BitConverter.GetBytes(point.Y));
            return new Metadata(MetadataId.CrossHair, data.ToArray());
        }

        public void parseCrosshair(out Point point, out System.Drawing.Color color)
        {
            // Any other length, including a payload of another shape kind, gives the point (NaN,
            // NaN) and opaque black instead of throwing, so callers must test for NaN.
            if (id != MetadataId.CrossHair || data_.Length != 20)
            {
                point = new Point(Double.NaN, Double.NaN);
                color = System.Drawing.Color.Black;
                return;
            }
            int start = 0;
            var r = data_[start++];
            var g = data_[start++];
            var b = data_[start++];
            var a = data_[start++];
            // FromArgb takes alpha first, so the bytes stored as R, G, B, A are reordered here;
            // all four byte values come back unchanged.
            color = System.Drawing.Color.FromArgb(a, r, g, b);
            // The doubles begin at offset 4, right after the color bytes.
            var X = BitConverter.ToDouble(data_, start);
            start += sizeof(double);
            var Y = BitConverter.ToDouble(data_, start);
            start += sizeof(double);
            point = new Point(X, Y);
        }

        /// <summary>
        /// Single-precision corners are widened to double, so the payload matches the one the Point
        /// overload writes and either parse overload can read it. The point count is not stored; it
        /// follows from the length as (length − 4) / 16.
        /// </summary>
        public static Metadata fromChessboardCorners(IEnumerable<System.Drawing.PointF> points, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            foreach (var point in points)
            {
                data.AddRange(BitConverter.GetBytes((double)point.X));
                data.AddRange(BitConverter.GetBytes((double)point.Y));
            }
            return new Metadata(MetadataId.ChessboardCorners, data.ToArray());
        }
        /// <summary>
        /// Same layout as the PointF overload; scaleDown and both transforms re-encode through this
        /// one.
        /// </summary>
        public static Metadata fromChessboardCorners(IEnumerable<Point> points, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            foreach (var point in points)
            {
                data.AddRange(BitConverter.GetBytes(point.X));
                data.AddRange(BitConverter.GetBytes(point.Y));
            }
            return new Metadata(MetadataId.ChessboardCorners, data.ToArray());
        }

        /// <summary>
        /// Decodes into single precision, so each stored double is narrowed and may lose digits. A
        /// color-only payload (4 bytes, from an empty point list) fails the 12-byte check and
        /// yields one NaN point rather than an empty list.
        /// </summary>
        public void parseChessboardCorners(out List<System.Drawing.PointF> points, out System.Drawing.Color color)
        {
            if (id != MetadataId.ChessboardCorners || data_.Length < 12)
            {
                points = new List<System.Drawing.PointF> { new System.Drawing.PointF(Single.NaN, Single.NaN) };
                color = System.Drawing.Color.Black;
                return;
            }
            int start = 0;
            var r = data_[start++];
            var g = data_[start++];
            var b = data_[start++];
            var a = data_[start++];
            color = System.Drawing.Color.FromArgb(a, r, g, b);
            points = new List<System.Drawing.PointF>();
            // Reads only whole X/Y pairs: 52 bytes give (52 − 4) / 16 = 3 points, and 60 bytes
            // still give 3, with the trailing 8 bytes skipped.
            while (start + 2 * sizeof(double) <= data_.Length)
            {
                var X = (float)BitConverter.ToDouble(data_, start);
                start += sizeof(double);
                var Y = (float)BitConverter.ToDouble(data_, start);
                start += sizeof(double);
                points.Add(new System.Drawing.PointF(X, Y));
            }
        }

        /// <summary>
        /// Double-precision twin of the overload above, with the same checks and fallback; the
        /// literal 8 is sizeof(double). scaleDown, mirrorAtYZPlane and rotate180AroundZ select this
        /// form by naming List&lt;Point&gt;, because only the out parameter type tells the two
        /// overloads apart.
        /// </summary>
        public void parseChessboardCorners(out List<Point> points, out System.Drawing.Color color)
        {
            if (id != MetadataId.ChessboardCorners || data_.Length < 12)
            {
                points = new List<Point> { new Point(Double.NaN, Double.NaN) };
                color = System.Drawing.Color.Black;
                return;
            }
            int start = 0;
            var r = data_[start++];
            var g = data_[start++];
            var b = data_[start++];
            var a = data_[start++];
            color = System.Drawing.Color.FromArgb(a, r, g, b);
            points = new List<Point>();
            while (start + 2 * 8 <= data_.Length)
            {
                var X = BitConverter.ToDouble(data_, start);
                start += 8;
                var Y = BitConverter.ToDouble(data_, start);
                start += 8;
                points.Add(new Point(X, Y));
            }
        }

        /// <summary>
        /// Integer pixel coordinates pass through PointF to double, so a point (3, 7) is stored as
        /// 3.0 and 7.0, and parsePoints returns those values as a System.Windows.Point.
        /// </summary>
        public static Metadata fromPoints(List<System.Drawing.Point> points, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            foreach (var point in points)
            {
                var p = (System.Drawing.PointF)point;
                data.AddRange(BitConverter.GetBytes((double)p.X));
                data.AddRange(BitConverter.GetBytes((double)p.Y));
            }
            return new Metadata(MetadataId.Points, data.ToArray());
        }

        /// <summary>
        /// The only conversion here is the widening of each float coordinate to double.
        /// </summary>
        public static Metadata fromPoints(List<System.Drawing.PointF> points, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            foreach (var p in points)
            {
                data.AddRange(BitConverter.GetBytes((double)p.X));
                data.AddRange(BitConverter.GetBytes((double)p.Y));
            }
            return new Metadata(MetadataId.Points, data.ToArray());
        }

        public static Metadata fromPoints(List<Point> points, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            foreach (var point in points)
            {
                data.AddRange(BitConverter.GetBytes(point.X));
                data.AddRange(BitConverter.GetBytes(point.Y));
            }
            return new Metadata(MetadataId.Points, data.ToArray());
        }

        /// <summary>
        /// Follows the same fallback rules as the chessboard parsers, including a single NaN point
        /// for payloads shorter than 12 bytes, such as the 4-byte one from an empty list.
        /// </summary>
        public void parsePoints(out List<Point> points, out System.Drawing.Color color)
        {
            if (id != MetadataId.Points || data_.Length < 12)
            {
                points = new List<Point> { new Point(Double.NaN, Double.NaN) };
                color = System.Drawing.Color.Black;
                return;
            }
            int start = 0;
            var r = data_[start++];
            var g = data_[start++];
            var b = data_[start++];
            var a = data_[start++];
            color = System.Drawing.Color.FromArgb(a, r, g, b);
            points = new List<Point>();
            while (start + 2 * 8 <= data_.Length)
            {
                var X = BitConverter.ToDouble(data_, start);
                start += 8;
                var Y = BitConverter.ToDouble(data_, start);
                start += 8;
                points.Add(new Point(X, Y));
            }
        }

        /// <summary>
        /// Takes exactly the first four points in order; fewer than four makes ElementAt throw
        /// ArgumentOutOfRangeException, and any beyond four are ignored. The result is 68 bytes,
        /// the length parseRectangle requires.
        /// </summary>
        public static Metadata fromRectangle(IEnumerable<Point> points, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            data.AddRange(BitConverter.GetBytes(points.ElementAt(0).X));
            data.AddRange(BitConverter.GetBytes(points.ElementAt(0).Y));
            data.AddRange(BitConverter.GetBytes(points.ElementAt(1).X));
            data.AddRange(BitConverter.GetBytes(points.ElementAt(1).Y));
            data.AddRange(BitConverter.GetBytes(points.ElementAt(2).X));
            data.AddRange(BitConverter.GetBytes(points.ElementAt(2).Y));
            data.AddRange(BitConverter.GetBytes(points.ElementAt(3).X));
            data.AddRange(BitConverter.GetBytes(points.ElementAt(3).Y));
            return new Metadata(MetadataId.Rectangle, data.ToArray());
        }
        /// <summary>
        /// Writes the corners going round the rectangle: (startX, startY), (endX, startY), (endX,
        /// endY), (startX, endY). Each roi bound is multiplied by the resolution of its axis.
        /// </summary>
        public static Metadata fromRectangle(Roi roi, int xRes, int yRes, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            data.AddRange(BitConverter.GetBytes(roi.startX * xRes));
            data.AddRange(BitConverter.GetBytes(roi.startY * yRes));
            data.AddRange(BitConverter.GetBytes(roi.endX * xRes));
            data.AddRange(BitConverter.GetBytes(roi.startY * yRes));
            data.AddRange(BitConverter.GetBytes(roi.endX * xRes));
            data.AddRange(BitConverter.GetBytes(roi.endY * yRes));
            data.AddRange(BitConverter.GetBytes(roi.startX * xRes));
            data.AddRange(BitConverter.GetBytes(roi.endY * yRes));
            return new Metadata(MetadataId.Rectangle, data.ToArray());
        }

        /// <summary>
        /// Accepts only exactly 68 bytes, that is 4 color bytes plus four X/Y double pairs. On a
        /// mismatch it still returns four NaN points, so callers that index corners 0 to 3 find
        /// them.
        /// </summary>
        public void parseRectangle(out List<Point> points, out System.Drawing.Color color)
        {
            if (id != MetadataId.Rectangle || data_.Length != 8 * sizeof(double) + 4)
            {
                points = new List<Point> { new Point(Double.NaN, Double.NaN), new Point(Double.NaN, Double.NaN), new Point(Double.NaN, Double.NaN), new Point(Double.NaN, Double.NaN) };
                color = System.Drawing.Color.Black;
                return;
            }
            int start = 0;
            var r = data_[start++];
            var g = data_[start++];
            var b = data_[start++];
            var a = data_[start++];
            color = System.Drawing.Color.FromArgb(a, r, g, b);
            points = new List<Point>();
            // The fixed four iterations match the 68-byte length checked above, so every read
            // stays in range.
            for (int i = 0; i < 4; i++)
            {
                var X = BitConverter.ToDouble(data_, start);
                start += sizeof(double);
                var Y = BitConverter.ToDouble(data_, start);
                start += sizeof(double);
                points.Add(new Point(X, Y));
            }
        }

        /// <summary>
        /// Builds a 28-byte payload of color, center X, center Y and radius. fromXMark writes the
        /// identical layout under another id, so only id tells the two apart.
        /// </summary>
        public static Metadata fromCircle(Point center, double radius, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            data.AddRange(BitConverter.GetBytes(center.X));
            data.AddRange(BitConverter.GetBytes(center.Y));
            data.AddRange(BitConverter.GetBytes(radius));
            return new Metadata(MetadataId.Circle, data.ToArray());
        }

        /// <summary>
        /// Requires the Circle id and exactly 28 bytes; otherwise center and radius are NaN and
        /// color is black.
        /// </summary>
        public void parseCircle(out Point center, out double radius, out System.Drawing.Color color)
        {
            if (id != MetadataId.Circle || data_.Length != 4 + 3 * sizeof(double))
            {
                center = new Point(Double.NaN, Double.NaN);
                radius = Double.NaN;
                color = System.Drawing.Color.Black;
                return;
            }
            int start = 0;
            var r = data_[start++];
            var g = data_[start++];
            var b = data_[start++];
            var a = data_[start++];
            color = System.Drawing.Color.FromArgb(a, r, g, b);
            var X = (double)BitConverter.ToDouble(data_, start);
            start += sizeof(double);
            var Y = (double)BitConverter.ToDouble(data_, start);
            start += sizeof(double);
            center = new Point(X, Y);
            radius = BitConverter.ToDouble(data_, start);
        }

        public static Metadata fromXMark(Point center, double radius, System.Drawing.Color color)
        {
            var data = new List<byte>();
            data.Add(color.R);
            data.Add(color.G);
            data.Add(color.B);
            data.Add(color.A);
            data.AddRange(BitConverter.GetBytes(center.X));
            data.AddRange(BitConverter.GetBytes(center.Y));
            data.AddRange(BitConverter.GetBytes(radius));
            return new Metadata(MetadataId.XMark, data.ToArray());
        }

        /// <summary>
        /// Same 28-byte check as parseCircle but for the XMark id, so a circle payload is rejected
        /// here even though its bytes would decode.
        /// </summary>
        public void parseXMark(out Point center, out double radius, out System.Drawing.Color color)
        {
            if (id != MetadataId.XMark || data_.Length != 4 + 3 * sizeof(double))
            {
                center = new Point(Double.NaN, Double.NaN);
                radius = Double.NaN;
                color = System.Drawing.Color.Black;
                return;
            }
            int start = 0;
            var r = data_[start++];
            var g = data_[start++];
            var b = data_[start++];
            var a = data_[start++];
            color = System.Drawing.Color.FromArgb(a, r, g, b);
            var X = BitConverter.ToDouble(data_, start);
            start += sizeof(double);
            var Y = BitConverter.ToDouble(data_, start);
            start += sizeof(double);
            center = new Point(X, Y);
            radius = BitConverter.ToDouble(data_, start);
        }

        /// <summary>
        /// Divides every coordinate, and any radius, by step, so shapes fit an image shrunk by that
        /// factor; step 2 turns (640, 480) into (320, 240). The division is in double, so step 0
        /// gives infinities or NaN instead of throwing. Ids not listed come back as this same
        /// instance, and a payload that fails its parse check is re-encoded from the NaN fallback.
        /// </summary>
        internal Metadata scaleDown(int step)
        {
            if (id == MetadataId.ChessboardCorners)
            {
                parseChessboardCorners(out List<Point> points, out var color);
                // Assigns a new Point at each index because System.Windows.Point is a struct, and
                // a list element's X cannot be set in place.
                for (int i = 0; i < points.Count; i++) { points[i] = new Point(points[i].X / step, points[i].Y / step); }
                return fromChessboardCorners(points, color);
            }
            else if (id == MetadataId.CrossHair)
            {
                parseCrosshair(out var point, out var color);
                point = new Point(point.X / step, point.Y / step);
                return fromCrossHair(point, color);
            }
            else if (id == MetadataId.Points)
            {
                parsePoints(out var points, out var color);
                for (int i = 0; i < points.Count; i++) { points[i] = new Point(points[i].X / step, points[i].Y / step); }
                return fromPoints(points, color);
            }
            else if (id == MetadataId.Rectangle)
            {
                // Each corner is scaled on its own, so the four-corner order written by
                // fromRectangle is kept.
                parseRectangle(out var points, out var color);
                for (int i = 0; i < points.Count; i++) { points[i] = new Point(points[i].X / step, points[i].Y / step); }
                return fromRectangle(points, color);
            }
            else if (id == MetadataId.Circle)
            {
                parseCircle(out var center, out var radius, out var color);
                center = new Point(center.X / step, center.Y / step);
                // The radius shrinks by the same factor, so the circle keeps its size relative to
                // the scaled image.
                radius = radius / step;
                return fromCircle(center, radius, color);
            }
            else if (id == MetadataId.XMark)
            {
                parseXMark(out var center, out var radius, out var color);
                center = new Point(center.X / step, center.Y / step);
                radius = radius / step;
                return fromXMark(center, radius, color);
            }
            return this;
        }

        /// <summary>
        /// yz-plane is the mirroring plane.
        /// </summary>
        /// <param name="xRes"></param>
        /// <returns></returns>
        public Metadata mirrorAtYZPlane(int xRes)
        {
            // Flips the shape horizontally across an image xRes pixels wide with x' = xRes − x −
            // 1, so the first and last pixel columns swap: with xRes 640, x 0 becomes 639 and x
            // 639 becomes 0. The y values are kept.
            if (id == MetadataId.ChessboardCorners)
            {
                parseChessboardCorners(out List<Point> points, out var color);
                var mirroredPoints = new List<Point>();
                foreach (var p in points)
                {
                    mirroredPoints.Add(new Point(xRes - p.X - 1, p.Y));
                }
                return fromChessboardCorners(mirroredPoints, color);
            }
            if (id == MetadataId.Rectangle)
            {
                parseRectangle(out var points, out var color);
                var mirroredPoints = new List<Point>();
                foreach (var p in points)
                {
                    // Corners are mirrored in their stored order, so after the flip the sequence
                    // runs round the rectangle in the opposite direction.
                    mirroredPoints.Add(new Point(xRes - p.X - 1, p.Y));
                }
                return fromRectangle(mirroredPoints, color);
            }
            else if (id == MetadataId.CrossHair)
            {
                parseCrosshair(out var point, out var color);
                return fromCrossHair(new Point(xRes - point.X - 1, point.Y), color);
            }
            else if (id == MetadataId.Points)
            {
                parsePoints(out var points, out var color);
                var mirroredPoints = new List<Point>();
                foreach (var p in points)
                {
                    mirroredPoints.Add(new Point(xRes - p.X - 1, p.Y));
                }
                return fromPoints(mirroredPoints, color);
            }
            else if (id == MetadataId.Circle)
            {
                parseCircle(out var center, out var radius, out var color);
                // Only the center moves; a reflection leaves the radius unchanged.
                center = new Point(xRes - center.X - 1, center.Y);
                return fromCircle(center, radius, color);
            }
            else if (id == MetadataId.XMark)
            {
                parseXMark(out var center, out var radius, out var color);
                center = new Point(xRes - center.X - 1, center.Y);
                return fromXMark(center, radius, color);
            }
            // Ids without a branch return this same instance unchanged.
            return this;
        }

        /// <summary>
        /// rotates by 180 degrees around the z-axis
        /// </summary>
        /// <param name="xRes"></param>
        /// <param name="yRes"></param>
        /// <returns></returns>
        public Metadata rotate180AroundZ(int xRes, int yRes)
        {
            // Turns the shape a half turn inside an xRes by yRes image by mirroring both axes: (x,
            // y) becomes (xRes − x − 1, yRes − y − 1). With 640 by 480, (0, 0) goes to (639, 479)
            // and (100, 50) goes to (539, 429). Unlike the mirror, this keeps the direction in
            // which rectangle corners run.
            if (id == MetadataId.ChessboardCorners)
            {
                parseChessboardCorners(out List<Point> points, out var color);
                var mirroredPoints = new List<Point>();
                foreach (var p in points)
                {
                    mirroredPoints.Add(new Point(xRes - p.X - 1, yRes - p.Y - 1));
                }
                return fromChessboardCorners(mirroredPoints, color);
            }
            if (id == MetadataId.Rectangle)
            {
                parseRectangle(out var points, out var color);
                var mirroredPoints = new List<Point>();
                foreach (var p in points)
                {
                    mirroredPoints.Add(new Point(xRes - p.X - 1, yRes - p.Y - 1));
                }
                return fromRectangle(mirroredPoints, color);
            }
            else if (id == MetadataId.CrossHair)
            {
                parseCrosshair(out var point, out var color);
                return fromCrossHair(new Point(xRes - point.X - 1, yRes - point.Y - 1), color);
            }
            else if (id == MetadataId.Points)
            {
                parsePoints(out var points, out var color);
                var mirroredPoints = new List<Point>();
                foreach (var p in points)
                {
                    mirroredPoints.Add(new Point(xRes - p.X - 1, yRes - p.Y - 1));
                }
                return fromPoints(mirroredPoints, color);
            }
            else if (id == MetadataId.Circle)
            {
                parseCircle(out var center, out var radius, out var color);
                center = new Point(xRes - center.X - 1, yRes - center.Y - 1);
                // A half turn moves only the center; the radius is kept.
                return fromCircle(center, radius, color);
            }
            else if (id == MetadataId.XMark)
            {
                parseXMark(out var center, out var radius, out var color);
                center = new Point(xRes - center.X - 1, yRes - center.Y - 1);
                return fromXMark(center, radius, color);
            }
            // Ids without a branch return this same instance unchanged.
            return this;
        }
    }
}
