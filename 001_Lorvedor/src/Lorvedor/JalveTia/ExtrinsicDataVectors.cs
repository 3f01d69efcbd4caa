using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace Lorvedor.JalveTia
{
    /// <summary>
    /// Stores the rotation as a three-element vector instead of the 3x3 matrix that ExtrinsicData
    /// holds.
    /// </summary>
    public class ExtrinsicDataVectors
    {

        [JsonProperty()]
        public readonly int xRes; // x pixel resolution of the  sensor
        [JsonProperty()]
        public readonly int yRes; // y pixel resolution of the sensor

        // consistency constraint, as used in the snapshot API
        // ------
        // /=========\  /   \ /=\                \  xRes    \ xRes
        // |  RotMat | |     |x|x\  | trlVec |   |            |y = zRes * |Z 
        // \        /  \   / \v/                /  yRes      / yRes
        // ---------------
        // 

        [JsonProperty()]
        public readonly float[] rotArr; // 3x3 rotation matrix. indexing: standard lexicographic order
        [JsonProperty()] // 1st index is the row
        public readonly float[] trlArr; // translation vector. Measured in [mm] from the camera receiver to the object's origin, in the receiver's coordinate system


        // We also want to include the lens index/stack used (or custom identifier) in order to avoid accidental mixing of calibration data
        [JsonProperty()]
        public int lensIndex; // Lens index as in xxx.setLensIndex(...)
        [JsonProperty()]
        public int lensId; // Desired lens identifier, e.g. 3626 for lens with serial number E3626 (as read by getSerialNumber(...)

        
        /// <summary>
        /// With readonly fields, the JsonProperty attributes let Json.NET fill them by reflection
        /// after calling this constructor.
        /// </summary>
        public ExtrinsicDataVectors() { /* default for the deserialization */ }
        public ExtrinsicDataVectors(int xRes, int yRes, float[] rotVec, float[] trlVec, int lensIndex, int lensId)
        {
            this.xRes = xRes;
            this.yRes = yRes;
            // Exactly three values are required for each array; a null array throws before this
            // check.
            if (rotVec.Length == 3)
                rotArr = rotVec;
            else
                throw new Exception("ExtrinsicResult constructor invalid argument rotVec");

            if (trlVec.Length == 3)
                trlArr = trlVec;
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

        // Read an ExtrinsicDataVectors from a file named filename. If the file is not constructed properly, return null.
        public static ExtrinsicDataVectors fromFile(string filename)
        {
            // The read happens outside the try, so a missing or unreadable file throws instead of
            // returning null; only a parse failure gives null.
            string json = File.ReadAllText(filename);

            try
            {
                // Removes a trailing underscore from every property name, so keys written as
                // "xRes_" bind to xRes. This text replace also acts on string values that end in
                // an underscore.
                json = json.Replace("_\":", "\":");
                var settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                return JsonConvert.DeserializeObject<ExtrinsicDataVectors>(json, settings);
            }
            catch(Exception e)
            {
                return null;
            }
        }
    }
}
