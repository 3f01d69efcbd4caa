/*
 * Holds a camera's intrinsic calibration (image size, focal lengths, principal point and
 * distortion coefficients), reads and writes it as JSON, and turns it into a per-pixel lookup map.
 * The pattern of set coefficients decides the lens model: the pinhole and fisheye checks each
 * demand a specific group of non-zero terms and zero or NaN for the rest. The map builder picks
 * its formula from those checks. The map and the direction vectors are computed on first access
 * and then cached on the instance, so later reads reuse them. fromFile returns null instead of
 * throwing when parsing fails or every camera value is zero.
 */
namespace Lorvedor.JalveTia {
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media.Media3D;
    using Utils = ZalneDex.Utils;

    public class IntrinsicData {
        /// <summary>
        /// Pixel size of the image the calibration describes; the map built in
        /// createUndistortionMap holds xRes*yRes entries of two values each.
        /// </summary>
        [JsonProperty] public readonly int      xRes;
        [JsonProperty] public readonly int      yRes;
        /// <summary>
        /// Focal lengths and principal point in pixels; createUndistortionMap derives normalized
        /// coordinates as (pixel - c)/f, so fx and fy must be non-zero, which both model checks
        /// require.
        /// </summary>
        [JsonProperty] public readonly float    fx;
        [JsonProperty] public readonly float    fy;
        [JsonProperty] public readonly float    cx;
        [JsonProperty] public readonly float    cy;
        /// <summary>
        /// k1..k6 are radial terms and p1, p2 tangential ones; which of them are set decides
        /// between isPinholeModel and isFisheyeModel.
        /// </summary>
        [JsonProperty] public readonly float    k1;
        [JsonProperty] public readonly float    k2;
        [JsonProperty] public readonly float    k3;
        [JsonProperty] public readonly float    k4;
        [JsonProperty] public readonly float    k5;
        [JsonProperty] public readonly float    k6;
        [JsonProperty] public readonly float    p1;
        [JsonProperty] public readonly float    p2;
        /// <summary>
        /// lensIndex is the only data field that is not readonly, and it is passed into every
        /// UndistortionMap built here.
        /// </summary>
        [JsonProperty] public          int      lensIndex;
        [JsonProperty] public readonly int      lensId;
        [JsonProperty] public readonly double   reprojectionError;

        /// <summary>
        /// Caches filled on first use; neither is serialized, and nothing in this class resets
        /// them.
        /// </summary>
        [JsonIgnore] private UndistortionMap                undistortionMap_;
        [JsonIgnore] private List<Point3D>                  vectors_;

        /// <summary>
        /// True when every size, focal, centre and distortion value is zero, as happens when the
        /// JSON held none of the expected keys. lensIndex, lensId and reprojectionError are not
        /// part of the test.
        /// </summary>
        [JsonIgnore] private bool isEmpty { get => (xRes == 0 && yRes == 0 && fx == 0 && fy == 0 && cx == 0 && cy == 0 && 
                                                    k1 == 0 && k2 == 0 && k3 == 0 && k4 == 0 && k5 == 0 && k6 == 0 &&
                                                    p1 == 0 && p2 == 0); }
        /// <summary>
        /// Fisheye: size, focal, centre and k1..k4 must all be non-zero and not NaN, while p1, p2,
        /// k5 and k6 must be zero or NaN. Because k4 must be set here and must be zero or NaN in
        /// isPinholeModel, at most one of the two checks is true.
        /// </summary>
        [JsonIgnore] public  bool isFisheyeModel { get => xRes != 0 && !float.IsNaN(xRes) && yRes != 0 && !float.IsNaN(yRes) && 
                                                          fx != 0   && !float.IsNaN(fx)   && fy != 0   && !float.IsNaN(fy)   &&
                                                          cx != 0   && !float.IsNaN(cx)   && cy != 0   && !float.IsNaN(cy)   &&
                                                          k1 != 0   && !float.IsNaN(k1)   && k2 != 0   && !float.IsNaN(k2)   &&
                                                          k3 != 0   && !float.IsNaN(k3)   && k4 != 0   && !float.IsNaN(k4)   &&
                                                         (p1 == 0   ||  float.IsNaN(p1))  && (p2 == 0   ||  float.IsNaN(p2)) && 
                                                         (k5 == 0   ||  float.IsNaN(k5))  && (k6 == 0   ||  float.IsNaN(k6)); }
        /// <summary>
        /// Pinhole: k1..k3 and both tangential terms must be set, and k4..k6 must be zero or NaN. A
        /// set with, for example, p2 = 0 and k4 = 0 passes neither check.
        /// </summary>
        [JsonIgnore] public bool isPinholeModel  { get => xRes != 0 && !float.IsNaN(xRes) && yRes != 0 && !float.IsNaN(yRes) && 
                                                          fx != 0   && !float.IsNaN(fx)   && fy != 0   && !float.IsNaN(fy)   &&
                                                          cx != 0   && !float.IsNaN(cx)   && cy != 0   && !float.IsNaN(cy)   &&
                                                          k1 != 0   && !float.IsNaN(k1)   && k2 != 0   && !float.IsNaN(k2)   &&
                                                          k3 != 0   && !float.IsNaN(k3)   && p1 != 0   && !float.IsNaN(p1)   && 
                                                          p2 != 0   && !float.IsNaN(p2)   && (k4 == 0  || float.IsNaN(k4))    && 
                                                         (k5 == 0   ||  float.IsNaN(k5))  && (k6 == 0   || float.IsNaN(k6)); }

        /// <summary>
        /// Built lazily on first read; throws from createUndistortionMap if neither model matches.
        /// </summary>
        [JsonIgnore] public UndistortionMap undistortionMap { get {
            if(undistortionMap_ == null)
                createUndistortionMap();
            return undistortionMap_;
        } }

        /// <summary>
        /// The factory runs only while nothing is cached, so later calls get the first list back
        /// and their argument is ignored.
        /// </summary>
        public List<Point3D> getVectors(Func<IntrinsicData, List<Point3D>> createVectors) {
            if(vectors_ == null)
                vectors_ = createVectors(this);
            return vectors_;
        }

        /// <summary>
        /// Used by the JSON deserializer; no model check runs on this path, so a file with an
        /// unsupported coefficient set only fails once undistortionMap is built.
        /// </summary>
        public IntrinsicData()
        { }
        public IntrinsicData(int xRes, int yRes, float fx, float fy, float cx, float cy, float k1, float k2, float k3, float k4, float k5, float k6, float p1, float p2, int lensIndex, int lensId, double reprojectionError) {
            this.xRes            = xRes; 
            this.yRes            = yRes;
            this.fx              = fx;
            this.fy              = fy;
            this.cx              = cx;
            this.cy              = cy;
            this.k1              = k1;
            this.k2              = k2;
            this.k3              = k3;
            this.k4              = k4;
            this.k5              = k5;
            this.k6              = k6;
            this.p1              = p1;
            this.p2              = p2; 
            this.lensIndex       = lensIndex;
            this.lensId          = lensId;
            this.reprojectionError = reprojectionError;

            // Rejects coefficient sets matching neither model, so objects built through this
            // constructor always have a map formula.
            if(!isFisheyeModel && !isPinholeModel)
                throw new Exception("Not pinhole and not fisheye  f=(" + fx + "; " + fy + ")  c=(" + cx + "; " + cy + ")  k1 = " + k1 + "  k2=" + k2 + "  k3=" + k3 + "  k4=" + k4);
        }

        /// <summary>
        /// Parse errors and an all-zero result give null; File.ReadAllText sits outside the try, so
        /// a missing or unreadable file still throws.
        /// </summary>
        public static IntrinsicData fromFile(string filename) {
            var json = File.ReadAllText(filename);
            try {
                // Drops an underscore that directly precedes a closing quote and colon, so a key
                // written as "fx_" is read as "fx".
                json = json.Replace("_\":", "\":");//Replace temporary version with the final one
                // Unknown keys are ignored, so extra fields in the file do not fail the load.
                var intrinsicData = JsonConvert.DeserializeObject<IntrinsicData>(json, new JsonSerializerSettings{MissingMemberHandling = MissingMemberHandling.Ignore});
                if(intrinsicData.isEmpty)
                    return null;
                return intrinsicData;
            }
            catch(Exception) {
                return null;
            }
        }

        /// <summary>
        /// Fills an interleaved array in row-major order: for each output pixel, the rounded x and
        /// then y of the source pixel in the distorted image, so the x for pixel (xv, yv) sits at
        /// index 2*(yv*xRes + xv).
        /// </summary>
        private void createUndistortionMap() {
            if(isPinholeModel) {
                // Stepping by 1/f from -c/f yields (pixel - c)/f without a division per pixel.
                // Example: fx = 500 and cx = 320 give x0 = -0.64, and column 320 lands at 0.
                double xInc = 1/fx;
                double x0   = -cx/fx;

                double yInc = 1/fy;
                double y0   = -cy/fy;

                var umap = new ushort[xRes*yRes*2];
                int k    = 0;
                for(int yv = 0; yv < yRes; yv++) {
                    var xp = x0;
                    var yp = yv*yInc + y0;
                    // s stays 1, so the divisions below leave xp and yp unchanged.
                    var s  = 1.0;
                    for(int xv = 0; xv < xRes; xv++) {
                        var x = xp/s;
                        var y = yp/s;
                        var x2 = x*x;
                        var y2 = y*y;
                        var r2 = x2 + y2;
                        var e  = 2*x*y;
                        // Radial factor 1 + k1*r2 + k2*r2^2 + k3*r2^3 in Horner form; the
                        // denominator always evaluates to 1. At the principal point r2 = 0, c = 1
                        // and the pixel maps onto itself.
                        var c  = (1 + ((k3*r2 + k2)*r2 + k1)*r2)/(1 + ((0*r2 + 0)*r2 + 0)*r2);
                        // Adds the tangential terms, then maps back to pixels with f and c.
                        var xd = fx*(x*c + p1*e + p2*(r2 + 2*x2)) + cx;
                        var yd = fy*(y*c + p1*(r2 + 2*y2) + p2*e) + cy;

                        umap[k++] = (ushort)Math.Round(xd);
                        umap[k++] = (ushort)Math.Round(yd);

                        xp += xInc;
                    }
                }
                undistortionMap_ = new UndistortionMap(lensIndex, xRes, yRes, umap);
                return;
            }
            if(isFisheyeModel) {
                double xInc = 1/fx;
                double x0   = -cx/fx;

                double yInc = 1/fy;
                double y0   = -cy/fy;

                var umap = new ushort[xRes*yRes*2];
                int k    = 0;
                for(int yv = 0; yv < yRes; yv++) {
                    var xp = x0;
                    var yp = yv*yInc + y0;
                    var s  = 1.0;
                    for(int xv = 0; xv < xRes; xv++) {
                        var x  = xp/s;
                        var y  = yp/s;
                        // Fisheye path: the angle th = atan(r) is bent by the k1..k4 polynomial in
                        // th, and the ratio thRd/r rescales the normalized point.
                        var r  = Math.Sqrt(x*x + y*y);
                        var th = Math.Atan(r);

                        var  thSq = th*th;
                        var  th4  = thSq*thSq;
                        var  th6  = th4*thSq;
                        var  th8  = th4*th4;
                        var  thRd = th*(1 + k1*thSq + k2*th4 + k3*th6 + k4*th8);
                        // r is zero only at the principal point; using 1 there avoids a division
                        // by zero and leaves that pixel in place.
                        var  s1   = r == 0? 1 : thRd/r;

                        var xd = fx*x*s1 + cx;
                        var yd = fy*y*s1 + cy;

                        umap[k++] = (ushort)Math.Round(xd);
                        umap[k++] = (ushort)Math.Round(yd);

                        xp += xInc;
                    }
                }
                undistortionMap_ = new UndistortionMap(lensIndex, xRes, yRes, umap);
                return;
            }
            // Reached when neither model check holds, for example on an object loaded from a file
            // with a mixed coefficient set.
            throw new Exception("intrinsic distortion model not supported!" + Utils.nl + ToString());
        }

        /// <summary>
        /// Writes the JsonProperty fields under their own names, without the underscore suffix that
        /// fromFile strips.
        /// </summary>
        public void writeToFile(string filename) {
            var json = JsonConvert.SerializeObject(this);
            File.WriteAllText(filename, json);
        }

        /// <summary>
        /// The camera matrix entries are padded to the width of the longest of fx, fy, cx and cy so
        /// the columns line up; the coefficient lines show only the terms of the detected model.
        /// </summary>
        public override string ToString() {
            int len = 0;
            len = Math.Max(len, fx.ToString().Length);
            len = Math.Max(len, fy.ToString().Length);
            len = Math.Max(len, cx.ToString().Length);
            len = Math.Max(len, cy.ToString().Length);

            string res = "";
            res += "Camera matrix                " +  fx.ToString().PadLeft(len) + "; " + (0).ToString().PadLeft(len) + "; " +  cx.ToString().PadLeft(len) + Utils.nl;
            res += "                             " +  (0).ToString().PadLeft(len) + "; " +  fy.ToString().PadLeft(len) + "; " +  cy.ToString().PadLeft(len) + Utils.nl;
            res += "                             " +  (0).ToString().PadLeft(len) + "; " + (0).ToString().PadLeft(len) + "; " + (1).ToString().PadLeft(len) + Utils.nl;
            res += Utils.nl;
            if(isPinholeModel) {
                res += "k1, k2, k3                   " + k1 + "; " + k2 + "; " + k3 + Utils.nl;
                res += "p1, p2                       " + p1 + "; " + p2;
            }
            else if(isFisheyeModel) {
                res += "k1, k2, k3, k4               " + k1 + "; " + k2 + "; " + k3 + "; " + k4;
            }
            else {
                res += "ERROR: unsupported intrinsic model!" + Utils.nl;
            }
            res += "Lens index                   " + lensIndex;
            res += "Lens id                      " + lensId;
            return res;
        }
    }
}
