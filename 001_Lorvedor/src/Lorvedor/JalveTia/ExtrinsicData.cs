using System;
using System.Linq;
using ZalneDex;
using Newtonsoft.Json;
using System.IO;
namespace Lorvedor.JalveTia
{
    public class ExtrinsicData
    {

        [JsonProperty()]
        public int xRes; // x pixel resolution of the  sensor
        [JsonProperty()]
        public int yRes; // y pixel resolution of the sensor

        // consistency constraint, as used in the snapshot API
        // ------
        // /=========\  /   \ /=\                \  xRes    \ xRes
        // |  RotMat | |     |x|x\  | trlVec |   |            |y = zRes * |Z 
        // \        /  \   / \v/                /  yRes      / yRes
        // ---------------
        // 

        [JsonProperty()]
        public readonly float[] rotMat; // 3x3 rotation matrix. indexing: standard lexicographic order
        [JsonProperty()] // 1st index is the row
        public readonly float[] trlVec; // translation vector. Measured in [mm] from the camera receiver to the object's origin, in the receiver's coordinate system


        // We also want to include the lens index/stack used (or custom identifier) in order to avoid accidental mixing of calibration data
        [JsonProperty()]
        public int lensIndex; // Lens index as in xxx.setLensIndex(...)
        [JsonProperty()]
        public int lensId; // Desired lens identifier, e.g. 3626 for lens with serial number E3626 (as read by getSerialNumber(...)

        /// <summary>
        /// True only when every field is still at its default, which is what a JSON object without
        /// any of the known keys deserializes to.
        /// </summary>
        public bool isEmpty => xRes == 0 && yRes == 0 && rotMat == null && trlVec == null && lensIndex == 0 && lensId == 0;
        public ExtrinsicData() { /* default for the deserialization */ }

        /// <summary>
        /// rotTrlMat is taken as a 3x4 row-major [R|t] matrix of at least 12 values: index 4*r+c
        /// gives the rotation for c &lt; 3, and index 4*r+3 gives the translation. Elements past 11
        /// are ignored.
        /// </summary>
        public static ExtrinsicData fromRotTrlMat(int xRes, int yRes, float[] rotTrlMat, int lensIndex, int lensId)
        {
            var rotArr = new float[9] { rotTrlMat[0], rotTrlMat[1], rotTrlMat[2],
                                              rotTrlMat[4], rotTrlMat[5], rotTrlMat[6],
                                              rotTrlMat[8], rotTrlMat[9], rotTrlMat[10] };
            var trlArr = new float[3] { rotTrlMat[3], rotTrlMat[7], rotTrlMat[11] };
            return new ExtrinsicData(xRes, yRes, rotArr, trlArr, lensIndex, lensId);
        }

        /// <summary>
        /// rotMat needs nine values in row-major order and trlVec needs three; a wrong length
        /// throws, and a null array throws before the check.
        /// </summary>
        public ExtrinsicData(int xRes, int yRes, float[] rotMat, float[] trlVec, int lensIndex, int lensId)
        {
            this.xRes = xRes;
            this.yRes = yRes;
            if (rotMat.Length == 9)
                this.rotMat = rotMat;
            else
                throw new Exception("ExtrinsicResult constructor invalid argument rotVec");

            if (trlVec.Length == 3)
                this.trlVec = trlVec;
            else
                throw new Exception("ExtrinsicResult constructor invalid argument trlVec");

            this.lensIndex = lensIndex;
            this.lensId = lensId;
        }

        public void writeToFile(string filename)
        {
            string json = JsonConvert.SerializeObject(this);
            File.WriteAllText(filename, json);
        }

        /// <summary>
        /// All columns are padded to the widest number in both arrays so the three rows of [R|t]
        /// line up. This throws when rotMat or trlVec is null.
        /// </summary>
        public override string ToString()
        {
            int w = 0;
            foreach (float f in rotMat)
                w = Math.Max(w, f.ToString().Length);
            foreach (float f in trlVec)
                w = Math.Max(w, f.ToString().Length);
            string result = "";

            // Utils.nl separates the lines; the last line has no trailing separator.
            result += "Resolution                   " + xRes + "x" + yRes + Utils.nl;
            result += "Rotation translation matrix  " + rotMat[0].ToString().PadLeft(w) + "; " + rotMat[1].ToString().PadLeft(w) + "; " + rotMat[2].ToString().PadLeft(w) + "; " + trlVec[0].ToString().PadLeft(w) + Utils.nl;
            result += "                             " + rotMat[3].ToString().PadLeft(w) + "; " + rotMat[4].ToString().PadLeft(w) + "; " + rotMat[5].ToString().PadLeft(w) + "; " + trlVec[1].ToString().PadLeft(w) + Utils.nl;
            result += "                             " + rotMat[6].ToString().PadLeft(w) + "; " + rotMat[7].ToString().PadLeft(w) + "; " + rotMat[8].ToString().PadLeft(w) + "; " + trlVec[2].ToString().PadLeft(w) + Utils.nl;

            result += "Lens index                   " + lensIndex + Utils.nl;
            result += "Lens id                      " + lensId;

            return result;
        }

        public string toStringRotMat()
        {
            int w = 0;
            foreach (float f in rotMat)
                w = Math.Max(w, f.ToString().Length);
            string result = "";

            result += "Rotation matrix              " + rotMat[0].ToString().PadLeft(w) + "; " + rotMat[1].ToString().PadLeft(w) + "; " + rotMat[2].ToString().PadLeft(w) + Utils.nl;
            result += "                             " + rotMat[3].ToString().PadLeft(w) + "; " + rotMat[4].ToString().PadLeft(w) + "; " + rotMat[5].ToString().PadLeft(w) + Utils.nl;
            result += "                             " + rotMat[6].ToString().PadLeft(w) + "; " + rotMat[7].ToString().PadLeft(w) + "; " + rotMat[8].ToString().PadLeft(w);

            return result;
        }

        public string toStringTrlVec()
        {
            int w = 0;
            foreach (float f in trlVec)
                w = Math.Max(w, f.ToString().Length);
            string result = "";

            result += "Translation vector           " + trlVec[0].ToString().PadLeft(w) + Utils.nl;
            result += "                             " + trlVec[1].ToString().PadLeft(w) + Utils.nl;
            result += "                             " + trlVec[2].ToString().PadLeft(w);

            return result;
        }


        // Read an ExtrinsicData from a file named filename. If the file is not constructed properly, return null.
        public static ExtrinsicData fromFile(string filename)
        {
            // Read errors are thrown to the caller. Only JSON errors, a null result, or an
            // all-default object give null.
            string json = File.ReadAllText(filename);

            try
            {
                var settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                var result = JsonConvert.DeserializeObject<ExtrinsicData>(json, settings);
                // A JSON literal null deserializes to null and makes this throw, which the catch
                // turns into a null return.
                if (result.isEmpty)
                    return null;
                else
                    return result;
            }
            catch(Exception e)
            {
                return null;
            }
        }
    }
}
