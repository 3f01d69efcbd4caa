/*
 * Wraps an annotation drawn over an image (a crosshair, chessboard corners, a point list or a
 * rectangle) as an id plus a flat byte array, and converts it to and from typed points. Every
 * layout starts with one byte each for R, G, B and A, followed by X,Y pairs stored as 8-byte
 * doubles through BitConverter. The from* builders write that layout and the parse* methods read
 * it back. The geometric transforms parse, move every point and build a new instance of the same
 * kind, returning the object itself for other ids. toMetadataC copies the bytes into unmanaged
 * memory that freeMetaDataC must later release.
 */
namespace Lorvedor.JalveTia {
    using JalveTia.C;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Point = System.Windows.Point;

    public class Metadata {
        public readonly MetadataId              id;
        /// <summary>
        /// Keeps the caller's array as passed; the constructor does not copy it.
        /// </summary>
        private         byte[]                  data_;
        /// <summary>
        /// Read-only wrapper over the same array, so callers can read the bytes but not change them
        /// through it.
        /// </summary>
        public          IReadOnlyCollection<byte> data { get => Array.AsReadOnly(data_); }

        public Metadata(MetadataId id, byte[] data) {
            this.id = id;
            data_   = data;
        }

        /// <summary>
        /// Allocates two HGlobal blocks, the struct and a copy of the bytes; the caller owns both
        /// and must hand the pointer to freeMetaDataC, or both blocks stay allocated.
        /// </summary>
        unsafe internal MetadataC* toMetadataC() {
            MetadataC* cdata = (MetadataC*)Marshal.AllocHGlobal(sizeof(MetadataC));
            cdata->id      = id;
            cdata->dataLen = (uint)data_.Length;
            cdata->data    = (byte*)Marshal.AllocHGlobal(data_.Length);
            Marshal.Copy(data_, 0, (IntPtr)cdata->data, data_.Length);
            return cdata;
        }

        unsafe internal void freeMetaDataC(MetadataC* metaDataC) {
            // The byte block is freed first because its pointer is read from the struct, which is
            // no longer valid after the second free.
            Marshal.FreeHGlobal((IntPtr)metaDataC->data);
            metaDataC->data = null;
            Marshal.FreeHGlobal((IntPtr)metaDataC);
            metaDataC = null;
        }

        /// <summary>
        /// Produces 20 bytes: four colour bytes, then X and Y as doubles.
        /// </summary>
        static public Metadata fromCrossHair(Point point, Color color) {
            var pointBytes = new List<byte>();
            pointBytes.Add(color.R);
            pointBytes.Add(color.G);
            pointBytes.Add(color.B);
            pointBytes.Add(color.A);
            pointBytes.AddRange(BitConverter.GetBytes(point.X));
            pointBytes.AddRange(BitConverter.GetBytes(point.Y));
            return new Metadata(MetadataId.CrossHair, pointBytes.ToArray());
        }

        /// <summary>
        /// Reads the layout fromCrossHair writes; data shorter than 20 bytes throws from the
        /// indexer or BitConverter.
        /// </summary>
        public void parseCrosshair(out Point point, out Color color) {
            int offset = 0;
            var r = data_[offset++];
            var g = data_[offset++];
            var b = data_[offset++];
            var a = data_[offset++];
            // Color.FromArgb takes alpha first, while the stored order is R, G, B, A.
            color = Color.FromArgb(a, r, g, b);
            var x = BitConverter.ToDouble(data_, offset);
            offset += sizeof(double);
            var y = BitConverter.ToDouble(data_, offset);
            offset += sizeof(double);
            point = new Point(x, y);
        }

        /// <summary>
        /// Float coordinates are widened to double, so the bytes match the Point overload and
        /// parseChessboardCorners reads either one. Three points give 4 + 3*16 = 52 bytes.
        /// </summary>
        static public Metadata fromChessboardCorners(List<PointF> points, Color color) {
            var chessboardCornersBytes = new List<byte>();
            chessboardCornersBytes.Add(color.R);
            chessboardCornersBytes.Add(color.G);
            chessboardCornersBytes.Add(color.B);
            chessboardCornersBytes.Add(color.A);
            for(int i = 0; i < points.Count; i++) {
                chessboardCornersBytes.AddRange(BitConverter.GetBytes((double)points[i].X));
                chessboardCornersBytes.AddRange(BitConverter.GetBytes((double)points[i].Y));
            }
            return new Metadata(MetadataId.ChessboardCorners, chessboardCornersBytes.ToArray());
        }

        /// <summary>
        /// Same layout as the PointF overload; the coordinates are already doubles.
        /// </summary>
        static public Metadata fromChessboardCorners(List<Point> points, Color color) {
            var chessboardCornersBytes = new List<byte>();
            chessboardCornersBytes.Add(color.R);
            chessboardCornersBytes.Add(color.G);
            chessboardCornersBytes.Add(color.B);
            chessboardCornersBytes.Add(color.A);
            for(int i = 0; i < points.Count; i++) {
                chessboardCornersBytes.AddRange(BitConverter.GetBytes(points[i].X));
                chessboardCornersBytes.AddRange(BitConverter.GetBytes(points[i].Y));
            }
            return new Metadata(MetadataId.ChessboardCorners, chessboardCornersBytes.ToArray());
        }

        public void parseChessboardCorners(out List<Point> points, out Color color) {
            int offset = 0;
            var r      = data_[offset++];
            var g      = data_[offset++];
            var b      = data_[offset++];
            var a      = data_[offset++];
            color  = Color.FromArgb(a, r, g, b);
            points = new List<Point>();
            // Reads pairs while at least 16 bytes remain. With 52 bytes this yields three points,
            // a shorter tail is ignored, and four bytes alone give an empty list.
            while(offset + 2*sizeof(double) <= data_.Length) {
                var x = BitConverter.ToDouble(data_, offset);
                offset += sizeof(double);
                var y = BitConverter.ToDouble(data_, offset);
                offset += sizeof(double);
                points.Add(new Point(x, y));
            }
        }

        /// <summary>
        /// Same byte layout as the chessboard corners; only the id differs.
        /// </summary>
        static public Metadata fromPoints(List<PointF> points, Color color) {
            var chessboardCornersBytes = new List<byte>();
            chessboardCornersBytes.Add(color.R);
            chessboardCornersBytes.Add(color.G);
            chessboardCornersBytes.Add(color.B);
            chessboardCornersBytes.Add(color.A);
            foreach(var point in points) {
                chessboardCornersBytes.AddRange(BitConverter.GetBytes((double)point.X));
                chessboardCornersBytes.AddRange(BitConverter.GetBytes((double)point.Y));
            }
            return new Metadata(MetadataId.Points, chessboardCornersBytes.ToArray());
        }

        static public Metadata fromPoints(List<Point> points, Color color) {
            var chessboardCornersBytes = new List<byte>();
            chessboardCornersBytes.Add(color.R);
            chessboardCornersBytes.Add(color.G);
            chessboardCornersBytes.Add(color.B);
            chessboardCornersBytes.Add(color.A);
            foreach(var point in points) {
                chessboardCornersBytes.AddRange(BitConverter.GetBytes(point.X));
                chessboardCornersBytes.AddRange(BitConverter.GetBytes(point.Y));
            }
            return new Metadata(MetadataId.Points, chessboardCornersBytes.ToArray());
        }

        /// <summary>
        /// Parses exactly like parseChessboardCorners, so both kinds share one reader layout.
        /// </summary>
        public void parsePoints(out List<Point> points, out Color color) {
            int offset = 0;
            var r      = data_[offset++];
            var g      = data_[offset++];
            var b      = data_[offset++];
            var a      = data_[offset++];
            color  = Color.FromArgb(a, r, g, b);
            points = new List<Point>();
            while(offset + 2*sizeof(double) <= data_.Length) {
                var x = BitConverter.ToDouble(data_, offset);
                offset += sizeof(double);
                var y = BitConverter.ToDouble(data_, offset);
                offset += sizeof(double);
                points.Add(new Point(x, y));
            }
        }

        /// <summary>
        /// Writes exactly the first four points, 68 bytes in all; fewer than four points throws and
        /// extra points are dropped.
        /// </summary>
        static public Metadata fromRectangle(List<Point> points, Color color) {
            var rectangleBytes = new List<byte>();
            rectangleBytes.Add(color.R);
            rectangleBytes.Add(color.G);
            rectangleBytes.Add(color.B);
            rectangleBytes.Add(color.A);
            rectangleBytes.AddRange(BitConverter.GetBytes(points[0].X));
            rectangleBytes.AddRange(BitConverter.GetBytes(points[0].Y));
            rectangleBytes.AddRange(BitConverter.GetBytes(points[1].X));
            rectangleBytes.AddRange(BitConverter.GetBytes(points[1].Y));
            rectangleBytes.AddRange(BitConverter.GetBytes(points[2].X));
            rectangleBytes.AddRange(BitConverter.GetBytes(points[2].Y));
            rectangleBytes.AddRange(BitConverter.GetBytes(points[3].X));
            rectangleBytes.AddRange(BitConverter.GetBytes(points[3].Y));
            return new Metadata(MetadataId.Rectangle, rectangleBytes.ToArray());
        }

        public void parseRectangle(out List<Point> points, out Color color) {
            int offset = 0;
            var r      = data_[offset++];
            var g      = data_[offset++];
            var b      = data_[offset++];
            var a      = data_[offset++];
            color       = Color.FromArgb(a, r, g, b);
            points      = new List<Point>();
            // Always reads four pairs, so it relies on the fixed 68-byte layout from
            // fromRectangle.
            for(int i = 0; i < 4; i++) {
                var x = BitConverter.ToDouble(data_, offset);
                offset += sizeof(double);
                var y = BitConverter.ToDouble(data_, offset);
                offset += sizeof(double);
                points.Add(new Point(x, y));
            }
        }

        /// <summary>
        /// Divides every coordinate by step in double arithmetic, so step 2 turns (101, 50) into
        /// (50.5, 25). Ids without a known layout return this same instance.
        /// </summary>
        internal Metadata scaleDown(int step) {
            if(id == MetadataId.ChessboardCorners) {
                parseChessboardCorners(out var points, out var color);
                for(int i = 0; i < points.Count; i++) {
                    points[i] = new Point(points[i].X/step, points[i].Y/step);
                }
                return fromChessboardCorners(points, color);
            }
            if(id == MetadataId.CrossHair) {
                parseCrosshair(out var point, out var color);
                point = new Point(point.X/step, point.Y/step);
                return fromCrossHair(point, color);
            }
            if(id == MetadataId.Points) {
                parsePoints(out var points, out var color);
                for(int i = 0; i < points.Count; i++) {
                    points[i] = new Point(points[i].X/step, points[i].Y/step);
                }
                return fromPoints(points, color);
            }
            if(id == MetadataId.Rectangle) {
                parseRectangle(out var points, out var color);
                for(int i = 0; i < points.Count; i++) {
                    points[i] = new Point(points[i].X/step, points[i].Y/step);
                }
                return fromRectangle(points, color);
            }
            return this;
        }

        /// <summary>
        /// Flips x across the image width with x' = xRes - x - 1, so pixels 0 and xRes - 1 swap
        /// places; with xRes = 640, x = 10 becomes 629. y is kept.
        /// </summary>
        public Metadata mirrorAtYZPlane(int xRes) {
            if(id == MetadataId.ChessboardCorners) {
                parseChessboardCorners(out var points, out var color);
                var result = new List<Point>();
                foreach(var point in points) {
                    result.Add(new Point(xRes - point.X - 1, point.Y));
                }
                return fromChessboardCorners(result, color);
            }
            if(id == MetadataId.Rectangle) {
                parseRectangle(out var points, out var color);
                var result = new List<Point>();
                foreach(var point in points) {
                    result.Add(new Point(xRes - point.X - 1, point.Y));
                }
                return fromRectangle(result, color);
            }
            if(id == MetadataId.CrossHair) {
                parseCrosshair(out var point, out var color);
                return fromCrossHair(new Point(xRes - point.X - 1, point.Y), color);
            }
            if(id == MetadataId.Points) {
                parsePoints(out var points, out var color);
                var result = new List<Point>();
                foreach(var point in points) {
                    result.Add(new Point(xRes - point.X - 1, point.Y));
                }
                return fromPoints(result, color);
            }
            // Other ids come back as this instance, not as a copy.
            return this;
        }

        /// <summary>
        /// Applies the same flip to both axes; at 640x480, (10, 20) becomes (629, 459). Applying it
        /// twice gives back the original points.
        /// </summary>
        public Metadata rotate180AroundZ(int xRes, int yRes) {
            if(id == MetadataId.ChessboardCorners) {
                parseChessboardCorners(out var points, out var color);
                var result = new List<Point>();
                foreach(var point in points) {
                    result.Add(new Point(xRes - point.X - 1, yRes - point.Y - 1));
                }
                return fromChessboardCorners(result, color);
            }
            if(id == MetadataId.Rectangle) {
                parseRectangle(out var points, out var color);
                var result = new List<Point>();
                foreach(var point in points) {
                    result.Add(new Point(xRes - point.X - 1, yRes - point.Y - 1));
                }
                return fromRectangle(result, color);
            }
            if(id == MetadataId.CrossHair) {
                parseCrosshair(out var point, out var color);
                return fromCrossHair(new Point(xRes - point.X - 1, yRes - point.Y - 1), color);
            }
            if(id == MetadataId.Points) {
                parsePoints(out var points, out var color);
                var result = new List<Point>();
                foreach(var point in points) {
                    result.Add(new Point(xRes - point.X - 1, yRes - point.Y - 1));
                }
                return fromPoints(result, color);
            }
            return this;
        }
    }
}
