using Newtonsoft.Json;
using ZalneDex;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Media3D;


namespace JalveTia.Classes {
  public class IntrinsicData {
    public IntrinsicData() { }
    public IntrinsicData(int xRes, int yRes, float fx, float fy, float cx, float cy, float k1, float k2, float k3, float k4, float k5, float k6, float p1, float p2, int lensIndex, int lensId, double reprojectionError) {
      this.xRes = xRes;
      this.yRes = yRes;
      this.fx = fx;
      this.fy = fy;
      this.cx = cx;
      this.cy = cy;
      this.k1 = k1;
      this.k2 = k2;
      this.k3 = k3;
      this.k4 = k4;
      this.k5 = k5;
      this.k6 = k6;
      this.p1 = p1;
      this.p2 = p2;
      this.lensIndex = lensIndex;
      this.lensId = lensId;
      this.reprojectionError = reprojectionError;

      // Both model checks can be true at once, for example when k4, p1 and p2 are all zero. Code
      // that tests pinhole first, such as the undistortion map and ToString, then treats the data
      // as pinhole.
      if (!isFisheyeModel && !isPinholeModel) {
        throw new Exception("Not pinhole and not fisheye  f=(" + fx.ToString("F1") + "; " + fy.ToString("F1") + ")  c=(" + cx.ToString("F1") + "; " + cy.ToString("F1") + ")  k1 = " + k1.ToString("F4") + "  k2=" + k2.ToString("F4") + "  k3=" + k3.ToString("F4") + "  k4=" + k4.ToString("F4"));
      }
    }
    public static IntrinsicData deserialize(string data) {
      try {
        // Strips an underscore that sits directly before the closing quote of a JSON key, so
        // "fx_": is read as "fx":. Any string value ending in an underscore and followed by a
        // colon would be changed too.
        data = data.Replace("_\":", "\":"); // Key names in Newtonsoft.Json cannot start with an underscore
        // Unknown keys are ignored and absent keys keep their defaults. The readonly fields are
        // filled through their JsonProperty attributes, so the model check in the constructor
        // never runs here and the result may be neither pinhole nor fisheye.
        var i = Newtonsoft.Json.JsonConvert.DeserializeObject<IntrinsicData>(data, new JsonSerializerSettings { MissingMemberHandling=MissingMemberHandling.Ignore });
        // An all-zero record counts as no calibration and gives null, the same as a parse failure.
        if (i.isEmpty) {
          return null;
        } else {
          return i;
        }
      } catch (Exception) {
        return null;
      }
    }
    public static IntrinsicData fromFile(string filename) {
      return deserialize(System.IO.File.ReadAllText(filename));
    }
    /// <summary>
    /// The first delegate's result is cached for the life of the object. Later calls return the
    /// cached list and ignore the delegate they pass in.
    /// </summary>
    public List<Vector3D> getVectors(Func<IntrinsicData, List<Vector3D>> createVectors) {
      if (vectors_ == null) {
        vectors_ = createVectors(this); //Create on demand
      }
      return vectors_;
    }
    public List<Vector3D> getVectorsPixelCorners(Func<IntrinsicData, List<Vector3D>> createVectorsPixelCorners) {
      if (vectorsPixelCorners_ == null) {
        vectorsPixelCorners_ = createVectorsPixelCorners(this); //Create on demand
      }
      return vectorsPixelCorners_;
    }
    /// <summary>
    /// Assumes upright camera orientation, i.e. conforming to y-axis
    /// </summary>
    /// <param name="createVector">Vector function handed in since class does not have access to the other extended class</param>
    public double fovHor(Func<IntrinsicData, PointF, Vector3D> createVector) {
      // (yRes - 1) / 2 is integer division, so yRes = 480 gives row 239. The result is the angle
      // between the two edge rays in degrees, rounded to 2 decimals. It relies on the delegate
      // returning unit vectors, so that X is the cosine to the x-axis.
      var fLeft = createVector(this, new PointF(0, (yRes - 1) / 2));
      var fRight = createVector(this, new PointF(xRes - 1, (yRes - 1) / 2));
      return Math.Round((Math.Acos(fLeft.X) - Math.Acos(fRight.X)) / Math.PI * 180, 2);
    }
    /// <summary>
    /// Assumes upright camera orientation, i.e. clear signed rotation around the x-axis towards the positive z-axis
    /// </summary>
    /// <param name="createVector">Vector function handed in since class does not have access to the other extended class</param>
    public double fovVert(Func<IntrinsicData, PointF, Vector3D> createVector) {
      // (xRes - 1) / 2 is integer division, so xRes = 640 gives column 319. Y of the top and
      // bottom rays is used as a cosine, so unit vectors are required.
      var fTop = createVector(this, new PointF((xRes - 1) / 2, 0));
      var fBot = createVector(this, new PointF((xRes - 1) / 2, yRes - 1));
      return Math.Round((Math.Acos(fTop.Y) - Math.Acos(fBot.Y)) / Math.PI * 180, 2);
    }
    public byte[] getLenscalib(bool coordsysCamera, Func<IntrinsicData, List<Vector3D>> createVectors) {
      double maximum = double.MinValue;
      double minimum = double.MaxValue;
      var vectors = getVectors(createVectors);
      foreach (Vector3D v in vectors) {
        if (v.X < minimum) minimum = v.X;
        if (v.Y < minimum) minimum = v.Y;
        if (v.Z < minimum) minimum = v.Z;
        if (v.X > maximum) maximum = v.X;
        if (v.Y > maximum) maximum = v.Y;
        if (v.Z > maximum) maximum = v.Z;
      }

      // The scale maps the largest absolute component onto the short range. A maximum of 1.0 gives
      // 32767, and 0.5 gives 65534.
      int vectorScaling = (int)Math.Floor(short.MaxValue / Math.Max(Math.Abs(minimum), maximum));
      // The scale is clamped so it fits the ushort header field. A maximum of 0.4 would give
      // 81917, which is stored as 65535. A component times a scale above 32767 no longer fits in a
      // short.
      vectorScaling = Math.Min(0xFFFF, vectorScaling);
      List<byte> ret = new List<byte>();
      // The header is 10 ushorts plus 15 reserved ushorts, 50 bytes in all. BitConverter writes in
      // machine byte order, which is little-endian on x86.
      ret.AddRange(BitConverter.GetBytes((ushort)0xF011)); // Header
      ret.AddRange(BitConverter.GetBytes((ushort)0xB1AD)); // Header
      ret.AddRange(BitConverter.GetBytes((ushort)(0x0001)));  // SDF Version
      ret.AddRange(BitConverter.GetBytes((ushort)lensId)); // Lens ID
      ret.AddRange(BitConverter.GetBytes((ushort)lensId)); // Lens Type
      ret.AddRange(BitConverter.GetBytes((ushort)xRes)); // Width
      ret.AddRange(BitConverter.GetBytes((ushort)yRes)); // Height
      ret.AddRange(BitConverter.GetBytes((ushort)2)); // Vector Components
      ret.AddRange(BitConverter.GetBytes((ushort)vectorScaling)); // Vector Scaling
      ret.AddRange(BitConverter.GetBytes((ushort)(coordsysCamera ? 0 : 1))); // LCS 0 if cam cs, 1 if bild cs
      for (int i = 0; i < 15; i++) {
        ret.AddRange(BitConverter.GetBytes((ushort)0)); // Reserved
      }
      if (coordsysCamera) {
        // foreach applies the explicit Vector3D to Point3D conversion to each element.
        foreach (Point3D v in vectors) {
          // The camera system remaps the components: file x = z, file y = -x, file z = -y. Each
          // vector takes three shorts, 6 bytes.
          ret.AddRange(BitConverter.GetBytes((short)(v.Z * vectorScaling))); // X Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(-v.X * vectorScaling))); // Y Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(-v.Y * vectorScaling))); // Z Coordinate of Unit Vector (save values as cam cs values required by firmware)
        }
      } else {
        foreach (Point3D v in vectors) {
          ret.AddRange(BitConverter.GetBytes((short)(v.X * vectorScaling))); // X Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(v.Y * vectorScaling))); // Y Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(v.Z * vectorScaling))); // Z Coordinate of Unit Vector (save values as image cs values required by bild)
        }
      }
      var crc = new ZalneDex.CrcTool();
      crc.Init(CrcTool.CrcCode.Crc32);
      // The CRC32 covers the header and all vectors. It must be appended last, because any byte
      // added after it falls outside the checksum.
      uint crcSDF = (uint)crc.crctablefast(ret.ToArray());
      ret.AddRange(BitConverter.GetBytes(crcSDF));
      return ret.ToArray();
    }

    /// <summary>
    /// Version of directional vector format supporting corner vectors
    /// </summary>
    public byte[] getLenscalibV2(bool coordsysCamera, Func<IntrinsicData, List<Vector3D>> createVectors, Func<IntrinsicData, List<Vector3D>> createVectorsPixelCorners) {
      double maximum = double.MinValue;
      double minimum = double.MaxValue;
      var vectors = getVectors(createVectors);
      foreach (Vector3D v in vectors) {
        if (v.X < minimum) minimum = v.X;
        if (v.Y < minimum) minimum = v.Y;
        if (v.Z < minimum) minimum = v.Z;
        if (v.X > maximum) maximum = v.X;
        if (v.Y > maximum) maximum = v.Y;
        if (v.Z > maximum) maximum = v.Z;
      }

      // Corner vectors widen the same min/max, so a single scale keeps both lists within the short
      // range.
      var vectorsPixelCorners = getVectorsPixelCorners(createVectorsPixelCorners);
      foreach (Vector3D v in vectorsPixelCorners) {
        if (v.X < minimum) minimum = v.X;
        if (v.Y < minimum) minimum = v.Y;
        if (v.Z < minimum) minimum = v.Z;
        if (v.X > maximum) maximum = v.X;
        if (v.Y > maximum) maximum = v.Y;
        if (v.Z > maximum) maximum = v.Z;
      }

      int vectorScaling = (int)Math.Floor(short.MaxValue / Math.Max(Math.Abs(minimum), maximum));
      vectorScaling = Math.Min(0xFFFF, vectorScaling);
      List<byte> ret = new List<byte>();
      ret.AddRange(BitConverter.GetBytes((ushort)0xF011)); // Header
      ret.AddRange(BitConverter.GetBytes((ushort)0xB1AD)); // Header
      // Version 2 marks that the pixel vectors are followed by the corner vectors. The header
      // layout is otherwise the same as version 1.
      ret.AddRange(BitConverter.GetBytes((ushort)(0x0002)));  // SDF Version
      ret.AddRange(BitConverter.GetBytes((ushort)lensId)); // Lens ID
      ret.AddRange(BitConverter.GetBytes((ushort)lensId)); // Lens Type
      ret.AddRange(BitConverter.GetBytes((ushort)xRes)); // Width
      ret.AddRange(BitConverter.GetBytes((ushort)yRes)); // Height
      ret.AddRange(BitConverter.GetBytes((ushort)2)); // Vector Components
      ret.AddRange(BitConverter.GetBytes((ushort)vectorScaling)); // Vector Scaling
      ret.AddRange(BitConverter.GetBytes((ushort)(coordsysCamera ? 0 : 1))); // LCS 0 if cam cs, 1 if bild cs
      for (int i = 0; i < 15; i++) {
        ret.AddRange(BitConverter.GetBytes((ushort)0)); // Reserved
      }
      // Write middle pixel vectors
      if (coordsysCamera) {
        // All pixel vectors are written first and all corner vectors after them. A reader splits
        // the two lists by their position in the file.
        foreach (Point3D v in vectors) {
          ret.AddRange(BitConverter.GetBytes((short)(v.Z * vectorScaling))); // X Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(-v.X * vectorScaling))); // Y Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(-v.Y * vectorScaling))); // Z Coordinate of Unit Vector (save values as cam cs values required by firmware)
        }
        // Write corner (sub-pixel) vectors
        foreach (Point3D vpc in vectorsPixelCorners) {
          ret.AddRange(BitConverter.GetBytes((short)(vpc.Z * vectorScaling))); // X Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(-vpc.X * vectorScaling))); // Y Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(-vpc.Y * vectorScaling))); // Z Coordinate of Unit Vector (save values as cam cs values required by firmware)
        }
      } else {
        // Write middle pixel vectors
        foreach (Point3D v in vectors) {
          ret.AddRange(BitConverter.GetBytes((short)(v.X * vectorScaling))); // X Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(v.Y * vectorScaling))); // Y Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(v.Z * vectorScaling))); // Z Coordinate of Unit Vector (save values as image cs values required by bild)
        }
        // Write corner (sub-pixel) vectors
        foreach (Point3D vpc in vectorsPixelCorners) {
          ret.AddRange(BitConverter.GetBytes((short)(vpc.X * vectorScaling))); // X Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(vpc.Y * vectorScaling))); // Y Coordinate of Unit Vector
          ret.AddRange(BitConverter.GetBytes((short)(vpc.Z * vectorScaling))); // Z Coordinate of Unit Vector (save values as image cs values required by bild)
        }
      }

      // Create CRC over file
      var crc = new ZalneDex.CrcTool();
      crc.Init(CrcTool.CrcCode.Crc32);
      // The checksum covers the header and both vector lists, and is appended after them.
      uint crcSDF = (uint)crc.crctablefast(ret.ToArray());
      ret.AddRange(BitConverter.GetBytes(crcSDF));
      return ret.ToArray();
    }
    /// <summary>
    /// The map holds xRes * yRes entries in row-major order, each an interleaved (x, y) pair of
    /// source-pixel coordinates. For every output pixel it gives the distorted image pixel to
    /// sample.
    /// </summary>
    private void createUndistortionMap() {
      if (isPinholeModel) {
        // This is the step per pixel in normalised coordinates. x_orig_ places pixel 0 at -cx/fx,
        // so pixel cx lands on 0.
        double x_ = 1f / fx;
        double x_orig_ = -cx / fx;
        double y_ = 1f / fy;
        double y_orig_ = -cy / fy;

        ushort[] map = new ushort[xRes * yRes * 2];
        int mapIndex = 0;

        for (int y = 0; y < yRes; y++) {
          double xFish = x_orig_;
          double yFish = y * y_ + y_orig_;
          double z = 1; // Not required for pinhole model, see line 27 (https://docs.opencv.org/3.4/dc/dbb/tutorial_py_calibration.html) see opencv initUndistortRectifyMap code: Project a 3D point taking into account distortion
          for (int x = 0; x < xRes; x++) {
            // Step 4.c: x, y - undistorted pixel position
            double xFish_z = xFish / z;
            double yFish_z = yFish / z;

            // Step 2: Distort: xCorrected = x' (1 + k1 r^2 + k2 r^4 + k3 r^6) + 2 p1 x' y' + p2 (r^2 + 2 x'^2) 
            // Step 3: xDistort = x_corrected * f_x_d + c_x_d
            // yDistort = x_corrected * f_x_d + c_x_d
            double xFish_z2 = xFish_z * xFish_z;
            double yFish_z2 = yFish_z * yFish_z;
            double rSquared = xFish_z2 + yFish_z2;
            double xyFish_z2 = 2 * xFish_z * yFish_z;
            // The denominator always evaluates to 1, because the rational terms are fixed at zero.
            // k4 to k6 do not enter the pinhole map.
            double kCorr = (1 + (((k3 * rSquared) + k2) * rSquared + k1) * rSquared) / (1 + (((0 * rSquared) + 0) * rSquared + 0) * rSquared);
            // These are the tangential terms with p1 and p2 in the same places as OpenCV's model.
            double xCorrected = kCorr * xFish_z + p1 * xyFish_z2 + p2 * (rSquared + 2 * xFish_z2);
            double yCorrected = kCorr * yFish_z + p1 * (rSquared + 2 * yFish_z2) + p2 * xyFish_z2;
            double xDistorted = fx * xCorrected + cx;
            double yDistorted = fy * yCorrected + cy;
            // Values are rounded and then cast to ushort.
            map[mapIndex++] = (ushort)Math.Round(xDistorted);                                               // Rounding is necessary to get exactly the same results like OpenCV
            map[mapIndex++] = (ushort)Math.Round(yDistorted);

            // The normalised x advances by adding the step, not by multiplying x by it, matching
            // the reference loop.
            xFish += x_;                                                                                    // Compare: cv2.initUndistortRectifyMap
          }
        }
        // lensIndex is captured here. A later change to lensIndex does not reach an already built
        // map.
        undistortionMap_ = new UndistortionMap(lensIndex, xRes, yRes, map);
      } else if (isFisheyeModel) {
        double x_ = 1.0f / fx;
        double x_orig_ = -cx / fx;
        double y_ = 1.0f / fy;
        double y_orig_ = -cy / fy;

        ushort[] map = new ushort[xRes * yRes * 2];
        int mapIndex = 0;

        for (int y = 0; y < yRes; ++y) {
          double xFish = x_orig_;
          double yFish = y * y_ + y_orig_;
          double w = 1; // Not required for fisheye model, see line 27 (https://docs.opencv.org/3.4/dc/dbb/tutorial_py_calibration.html) see opencv initUndistortRectifyMap code: Project a 3D point taking into account distortion
          for (int x = 0; x < xRes; ++x) {
            // Step 4.c: x, y - undistorted pixel position
            double xFish_w = xFish / w;
            double yFish_w = yFish / w;
            double rSquared = xFish_w * xFish_w + yFish_w * yFish_w;
            double r = Math.Sqrt(rSquared);
            // In the equidistant fisheye model the incidence angle is atan of the normalised
            // radius.
            double theta = Math.Atan(r);
            double theta2 = theta * theta;
            double theta4 = theta2 * theta2;
            double theta6 = theta4 * theta2;
            double theta8 = theta4 * theta4;
            // Only k1 to k4 are used, so p1, p2, k5 and k6 must be zero for this branch.
            double theta_d = theta * (1 + k1 * theta2 + k2 * theta4 + k3 * theta6 + k4 * theta8);
            // At the optical centre r is 0 and theta_d / r would be 0/0. The limit there is 1.
            double scaling = (r == 0.0) ? 1.0 : theta_d / r;
            double xDistorted = fx * xFish_w * scaling + cx;
            double yDistorted = fy * yFish_w * scaling + cy;
            map[mapIndex++] = (ushort)Math.Round(xDistorted);                                               // Rounding is necessary to get exactly the same results like OpenCV
            map[mapIndex++] = (ushort)Math.Round(yDistorted);

            xFish += x_;                                                                                    // Compare: cv2.initUndistortRectifyMap
          }
        }
        undistortionMap_ = new UndistortionMap(lensIndex, xRes, yRes, map);
      } else {
        // This is reached only for data that passed neither model check, such as data loaded from
        // JSON with NaN coefficients.
        throw new Exception($"intrinsic distortion model not supported!{Utils.nl}{this.ToString()}");
      }
    }
    public string serialize() {
      return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public void writeToFile(string filename) {
      System.IO.File.WriteAllText(filename, serialize());
    }
    public override string ToString() {
      return ToString(null);
    }
    /// <summary>
    /// Use the delegate to calculate the field of view
    /// </summary>
    public string ToString(Func<IntrinsicData, PointF, Vector3D> createVector) {
      string s = "Resolution           " + xRes + "x" + yRes + Utils.nl;
      s += "Lens index, lens id  " + lensIndex + "; " + lensId + Utils.nl;
      // Each bracketed value is the focal length divided by the resolution. fx = 320 with xRes =
      // 640 prints 0.50.
      s += "focal length:        " + fx.ToString("F1") + " (" + (fx / xRes).ToString("F2") + "); " + fy.ToString("F1") + " (" + (fy / yRes).ToString("F2") + ")" + Utils.nl;
      s += "center:              " + cx.ToString("F1") + " (" + (cx / xRes).ToString("F2") + "); " + cy.ToString("F1") + " (" + (cy / yRes).ToString("F2") + ")" + Utils.nl;
      if (isPinholeModel) {
        s += "k1, k2, k3, p1, p2   " + k1.ToString("F4") + "; " + k2.ToString("F4") + "; " + k3.ToString("F4") + "; " + p1.ToString("F4") + "; " + p2.ToString("F4") + Utils.nl;
      } else if (isFisheyeModel) {
        s += "k1, k2, k3, k4       " + k1.ToString("F4") + "; " + k2.ToString("F4") + "; " + k3.ToString("F4") + "; " + k4.ToString("F4") + Utils.nl;
      } else {
        s += "ERROR: unsupported intrinsic model!" + Utils.nl;
      }
      // Without a delegate, field of view is left out. ToString() always takes this path.
      if (createVector != null) {
        s += "FoV horizontal/vertical:      " + fovHor(createVector).ToString("F1") + "° / " + fovVert(createVector).ToString("F1") + "°"; // Assumes upright camera orientation (0 degree rotation)
      }
      s += Utils.nl;

      // Camera matrix and distortion vector
      int maxIntrinsicOrigStrLen = 0;
      // Every matrix entry is padded to the widest one so the three rows line up.
      foreach (var v in cameraMatrix) { maxIntrinsicOrigStrLen = Math.Max(maxIntrinsicOrigStrLen, v.ToString().Length); }
      s += "camera matrix     ( " + cameraMatrix[0].ToString().PadLeft(maxIntrinsicOrigStrLen) + "; "
                                  + cameraMatrix[1].ToString().PadLeft(maxIntrinsicOrigStrLen) + "; "
                                  + cameraMatrix[2].ToString().PadLeft(maxIntrinsicOrigStrLen) + " )" + Utils.nl;
      s += "                  ( " + cameraMatrix[3].ToString().PadLeft(maxIntrinsicOrigStrLen) + "; "
                                  + cameraMatrix[4].ToString().PadLeft(maxIntrinsicOrigStrLen) + "; "
                                  + cameraMatrix[5].ToString().PadLeft(maxIntrinsicOrigStrLen) + " )" + Utils.nl;
      s += "                  ( " + cameraMatrix[6].ToString().PadLeft(maxIntrinsicOrigStrLen) + "; "
                                  + cameraMatrix[7].ToString().PadLeft(maxIntrinsicOrigStrLen) + "; "
                                  + cameraMatrix[8].ToString().PadLeft(maxIntrinsicOrigStrLen) + " )" + Utils.nl;
      if (isPinholeModel) {
        // Pinhole terms are printed in OpenCV order: k1, k2, p1, p2, k3.
        s += "Distortion vector ( " + k1.ToString() + "; " + k2.ToString() + "; " + p1.ToString() + "; " + p2.ToString() + "; " + k3.ToString() + " )";
      } else if (isFisheyeModel) {
        s += "Distortion vector ( " + k1.ToString() + "; " + k2.ToString() + "; " + k3.ToString() + "; " + k4.ToString() + " )";
      }
      return s;
    }

    [JsonProperty] public readonly int xRes;
    [JsonProperty] public readonly int yRes;
    [JsonProperty] public readonly float fx;
    [JsonProperty] public readonly float fy;
    [JsonProperty] public readonly float cx;
    [JsonProperty] public readonly float cy;
    [JsonProperty] public readonly float k1;
    [JsonProperty] public readonly float k2;
    [JsonProperty] public readonly float k3;
    [JsonProperty] public readonly float k4;
    [JsonProperty] public readonly float k5;
    [JsonProperty] public readonly float k6;
    [JsonProperty] public readonly float p1;
    [JsonProperty] public readonly float p2;
    /// <summary>
    /// lensIndex is not readonly and is passed into the undistortion map when the map is first
    /// built.
    /// </summary>
    [JsonProperty] public int lensIndex; // Changeable, since the API currently hands in just the resolution
    [JsonProperty] public readonly int lensId;
    [JsonProperty] public readonly double reprojectionError;

    /// <summary>
    /// reprojectionError, lensIndex and lensId are not part of the emptiness test.
    /// </summary>
    [JsonIgnore] private bool isEmpty => this.xRes == 0 && this.yRes == 0 && this.fx == 0 && this.fy == 0 && this.cx == 0 && this.cy == 0 && this.k1 == 0 && this.k2 == 0 && this.k3 == 0 && this.k4 == 0 && this.k5 == 0 && this.k6 == 0 && this.p1 == 0 && this.p2 == 0;
    /// <summary>
    /// NaN checks on the int resolutions are always false, since an int never converts to NaN.
    /// </summary>
    [JsonIgnore] public bool isFisheyeModel => !float.IsNaN(xRes)
                                            && !float.IsNaN(yRes)
                                            && !float.IsNaN(fx)
                                            && !float.IsNaN(fy)
                                            && !float.IsNaN(cx)
                                            && !float.IsNaN(cy)
                                            && !float.IsNaN(k1)
                                            && !float.IsNaN(k2)
                                            && !float.IsNaN(k3)
                                            && !float.IsNaN(k4)
                                            && (p1 == 0 || float.IsNaN(p1))
                                            && (p2 == 0 || float.IsNaN(p2))
                                            && (k5 == 0 || float.IsNaN(k5))
                                            && (k6 == 0 || float.IsNaN(k6));
    [JsonIgnore] public bool isPinholeModel => !float.IsNaN(xRes)
                                            && !float.IsNaN(yRes)
                                            && !float.IsNaN(fx)
                                            && !float.IsNaN(fy)
                                            && !float.IsNaN(cx)
                                            && !float.IsNaN(cy)
                                            && !float.IsNaN(k1)
                                            && !float.IsNaN(k2)
                                            && !float.IsNaN(k3)
                                            && !float.IsNaN(p1)
                                            && !float.IsNaN(p2)
                                            && (k4 == 0 || float.IsNaN(k4))
                                            && (k5 == 0 || float.IsNaN(k5))
                                            && (k6 == 0 || float.IsNaN(k6));
    [JsonIgnore] public float[] cameraMatrix {
      get {
        // This is the 3x3 intrinsic matrix in row-major order: fx at index 0, cx at 2, fy at 4, cy
        // at 5. A new array is built on each access.
        return new float[] { fx, 0, cx, 0, fy, cy, 0, 0, 1 }; // Row-major order
      }
    }
    [JsonIgnore] private UndistortionMap undistortionMap_ = null;
    [JsonIgnore] private List<Vector3D> vectors_ = null; //Cache directional vector lookup table
    [JsonIgnore] private List<Vector3D> vectorsPixelCorners_ = null; //Cache directional vector lookup table
    /// <summary>
    /// The map is built on first access and kept, so later calls return the same instance.
    /// </summary>
    [JsonIgnore] public UndistortionMap undistortionMap {
      get {
        if (undistortionMap_ == null) {
          createUndistortionMap();
        }
        return undistortionMap_;
      }
    }
  }
}
