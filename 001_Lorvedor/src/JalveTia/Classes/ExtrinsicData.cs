/*
 * Holds a pose as a 3-value rotation vector and a 3-value translation vector, plus lens index and
 * lens id, and derives rotation and combined rotation-translation matrices and their inverses on
 * demand. The matrix math comes from two caller-supplied functions, one turning a rotation vector
 * into a 3x3 matrix and one inverting a matrix, kept in private fields that must be set before any
 * derived property is read. Each derived property computes its array once and caches it, and the
 * inverse properties build on rotMat. Instances come from the constructor, from static factories
 * that split a 3x4 matrix or its inverse back into the two vectors, or from a JSON file.
 * writeToFile writes out only the four public fields, since every property is marked to be
 * ignored.
 */
using ZalneDex;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace JalveTia.Classes
{
    public class ExtrinsicData
    {
        [JsonProperty]
        public readonly Single[] rotArr; // rotation vector

        [JsonProperty]
        public readonly Single[] trlArr; // translation vector

        /// <summary>
        /// Stays 0 when the JSON holds no such key, because deserialization goes through the
        /// parameterless constructor.
        /// </summary>
        [JsonProperty]
        public Int32 lensIndex = 0;

        [JsonProperty]
        public Int32 lensId = 0;


        // Function to calc the rotation matrix (3x3) from the rotation vector (3 values) (cv::Rodrigues, dependent on cv).
        // Function cvRodrigues_ can not be provided by the constructors because ExtrinsicDataAlternative must not have
        // any private fields or properties. The private field is then set externally (see static defs).
        [JsonIgnore]
        private Func<Single[], Single[]> cvRodrigues_ = null;

        // Function to calc the inverted rotation + translation matrix (4x4) from the rotation + translation matrix (4x4) (cv::Invert, dependent on cv).
        // Function cvInvert_ can not be provided by the constructors because ExtrinsicDataAlternative must not have
        // any private fields or properties. The private field is then set externally (see static defs).
        private Func<Single[], Single[]> cvInvert_ = null;

        /// <summary>
        /// Cache for rotMat; the three fields below cache the other derived properties the same
        /// way.
        /// </summary>
        [JsonIgnore]
        private Single[] rotMat_    = null;

        [JsonIgnore]
        private Single[] rotTrlMat_ = null;

        [JsonIgnore]
        private Single[] rotMatInv_    = null;

        [JsonIgnore]
        private Single[] rotTrlMatInv_ = null;


        [JsonIgnore]
        public Single[] rotMat
        {
            // The matrix is read row-major by rotTrlMat. With no function set, the result is null,
            // nothing is cached, and the call is retried on every access.
            get => rotMat_ ?? (rotMat_ = cvRodrigues_?.Invoke(rotArr));
        }

        [JsonIgnore]
        public Single[] rotTrlMat
        {
            // Builds a 12-element row-major 3x4 matrix [R | t], with the translation at indices 3,
            // 7 and 11. Each rotMat read goes through the getter, so a null rotMat makes this
            // indexing throw.
            get => rotTrlMat_ ?? (rotTrlMat_ = new Single[] {
                                                    rotMat[0], rotMat[1], rotMat[2], trlArr[0],
                                                    rotMat[3], rotMat[4], rotMat[5], trlArr[1],
                                                    rotMat[6], rotMat[7], rotMat[8], trlArr[2] });
        }

        [JsonIgnore]
        public Single[] rotMatInv
        {
            // cvInvert_ is called without a null check, so reading this before the function is set
            // throws.
            get => rotMatInv_ ?? (rotMatInv_ = cvInvert_(rotMat));
        }

        [JsonIgnore]
        public Single[] rotTrlMatInv
        {
            // Builds [R^-1 | -R^-1 t], so that applying it undoes rotTrlMat. Example: with an
            // identity rotMatInv and trlArr (1, 2, 3), the last column becomes (-1, -2, -3).
            get => rotTrlMatInv_ ?? (rotTrlMatInv_ = new Single[] {
                                                    rotMatInv[0], rotMatInv[1], rotMatInv[2],  -(rotMatInv[0]*trlArr[0] + rotMatInv[1]*trlArr[1] + rotMatInv[2]*trlArr[2]),
                                                    rotMatInv[3], rotMatInv[4], rotMatInv[5],  -(rotMatInv[3]*trlArr[0] + rotMatInv[4]*trlArr[1] + rotMatInv[5]*trlArr[2]),
                                                    rotMatInv[6], rotMatInv[7], rotMatInv[8],  -(rotMatInv[6]*trlArr[0] + rotMatInv[7]*trlArr[1] + rotMatInv[8]*trlArr[2]) });
        }


        #region Post-constructor defaults

        /// <summary>
        /// For derserialization only.
        /// </summary>
        public ExtrinsicData() 
        { }

        #endregion


        #region Static functions

        /// <summary>
        /// The constructor only accepts a 3-element rotation, so cvRodrigues must turn the
        /// 9-element matrix into a 3-value vector. A null cvRodrigues gives a null vector, and the
        /// constructor then throws.
        /// </summary>
        public static ExtrinsicData fromRotMatTrlVec(

                                        Single[]          rotMat, // has to be evaluated using cv::Rodrigues()
                                        Single[]          trlVec,
                                        Int32             lensIndex,
                                        Int32             lensId,
                                        Func<Single[], Single[]> cvRodrigues,
                                        Func<Single[], Single[]> cvInvert
                                        )
        {
            return new ExtrinsicData(cvRodrigues?.Invoke(rotMat), trlVec, lensIndex, lensId, cvRodrigues, cvInvert);
        }


        public static ExtrinsicData fromRotTrlMat(

                                        Single[]          rotTrlMat,
                                        Int32             lensIndex,
                                        Int32             lensId,
                                        Func<Single[], Single[]> cvRodrigues,
                                        Func<Single[], Single[]> cvInvert
                                        )
        {
            // Takes the upper-left 3x3 of the 12-element row-major 3x4 input by skipping the
            // translation entries at indices 3, 7 and 11.
            Single[] rotMat  = new Single[] { rotTrlMat[ 0], rotTrlMat[ 1], rotTrlMat[ 2],
                                              rotTrlMat[ 4], rotTrlMat[ 5], rotTrlMat[ 6],
                                              rotTrlMat[ 8], rotTrlMat[ 9], rotTrlMat[10] };
            return new ExtrinsicData(cvRodrigues(rotMat), new Single[] { rotTrlMat[3], rotTrlMat[7], rotTrlMat[11] }, 
                                     lensIndex, 
                                     lensId, 
                                     cvRodrigues,
                                     cvInvert
                                     );
        }


        public static ExtrinsicData fromRotTrlMatInv(

                                        Single[]          rotTrlMatInv,
                                        Int32             lensIndex,
                                        Int32             lensId,
                                        Func<Single[], Single[]> cvRodrigues,
                                        Func<Single[], Single[]> cvInvert
                                        )
        {
            // Uses the same 3x4 layout as fromRotTrlMat, here holding the inverse rotation and the
            // inverse translation.
            Single[] rotMatInv = new Single[] { rotTrlMatInv[ 0], rotTrlMatInv[ 1], rotTrlMatInv[ 2],
                                                rotTrlMatInv[ 4], rotTrlMatInv[ 5], rotTrlMatInv[ 6],
                                                rotTrlMatInv[ 8], rotTrlMatInv[ 9], rotTrlMatInv[10] };
            Single[] rotMat    = cvInvert(rotMatInv); // inverse a 3x3 matrix is the same as tanspose.

            // The last column holds the inverse translation, mirroring how rotTrlMatInv builds its
            // last column, so the forward translation is the negated forward rotation applied to it.
            return new ExtrinsicData(cvRodrigues(rotMat), 
                                     new Single[] { -(rotMat[0]*rotTrlMatInv[3] + rotMat[1]*rotTrlMatInv[7] + rotMat[2]*rotTrlMatInv[11]),
                                                    -(rotMat[3]*rotTrlMatInv[3] + rotMat[4]*rotTrlMatInv[7] + rotMat[5]*rotTrlMatInv[11]),
                                                    -(rotMat[6]*rotTrlMatInv[3] + rotMat[7]*rotTrlMatInv[7] + rotMat[8]*rotTrlMatInv[11]) }, 
                                     lensIndex, 
                                     lensId,
                                     cvRodrigues,
                                     cvInvert
                                     );
        }


        public static ExtrinsicData fromFile(


                                        string filename,
                                        Func<Single[], Single[]> cvRodrigues,
                                        Func<Single[], Single[]> cvInvert
                                        )
        {
            // This read sits outside the try, so a missing or unreadable file throws to the caller
            // instead of returning null.
            String fileContent = System.IO.File.ReadAllText(filename);
            try
            {
                // Unknown JSON keys are ignored. The parameterless constructor leaves both
                // function fields null until they are set below.
                var ret = JsonConvert.DeserializeObject<ExtrinsicData>(fileContent, new JsonSerializerSettings() { MissingMemberHandling = MissingMemberHandling.Ignore });
                // Missing rotArr or trlArr means the file may use the rotMat/trlVec keys, so it is
                // parsed again with the alternative layout.
                if (ret.rotArr == null || ret.trlArr == null)
                {
                    // try alternative with string nulls
                    try
                    {
                        var retAlt = JsonConvert.DeserializeObject<ExtrinsicDataAlternative>(fileContent, new JsonSerializerSettings() { MissingMemberHandling = MissingMemberHandling.Ignore });
                        if (retAlt.rotMat == null || retAlt.trlVec == null)
                            return null;
                        // The stored rotMat is passed through cvRodrigues inside fromRotMatTrlVec.
                        // The constructor then rejects any result that is not three values, and
                        // that exception is caught below.
                        return fromRotMatTrlVec(retAlt.rotMat, retAlt.trlVec, retAlt.lensIndex, retAlt.lensId, cvRodrigues, cvInvert);
                    }
                    catch (System.Exception)
                    {
                        // Any failure in the alternative parse or the conversion yields null.
                        return null;
                    }
                }
                // Set after deserialization because the JSON path cannot pass them in. Without
                // them, every derived property fails.
                ret.cvRodrigues_ = cvRodrigues; // Set function cvRodrigues private field.
                ret.cvInvert_    = cvInvert;    // Set function cvInvert private field.
                return ret;
            }
            catch (System.Exception)
            {
                // Any JSON error, including a null result for empty content, ends here and yields
                // null.
                return null;
            }
        }

        #endregion


        #region Constructors

        public ExtrinsicData(
                                        Single[]          rotVec,
                                        Single[]          trlVec,
                                        Int32             lensIndex,
                                        Int32             lensId,
                                        Func<Single[], Single[]> cvRodrigues,
                                        Func<Single[], Single[]> cvInvert
                                        )
        {
            // Requires exactly 3 elements. The array is stored by reference, not copied.
            if (rotVec != null && rotVec.Length == 3)
                this.rotArr = rotVec;
            else
                throw new System.Exception("ExtrinsicResult constructor invalid argument rotVec");

            if (trlVec != null && trlVec.Length == 3)
                this.trlArr = trlVec;
            else
                throw new System.Exception("ExtrinsicResult constructor invalid argument trlVec");

            this.lensIndex = lensIndex;
            this.lensId = lensId;

            this.cvRodrigues_ = cvRodrigues;
            this.cvInvert_ = cvInvert;
        }
        #endregion


        #region Serialization and deserialization

        /// <summary>
        /// Only rotArr, trlArr, lensIndex and lensId reach the file. fromFile needs both functions
        /// again to restore a usable object.
        /// </summary>
        public void writeToFile(string filename)
        {
            String fileContent = JsonConvert.SerializeObject(this);
            System.IO.File.WriteAllText(filename, fileContent);
        }

        /// <summary>
        /// Extrator of rotation and translation matrix as toString.
        /// </summary>
        public String ToStringOnlyRotTrl()
        {
            // The vector's length is the rotation angle in radians, and dividing by it gives the
            // unit axis. Example: (0, 0, 1.5708) gives axis 0.00; 0.00; 1.00 and angle 90.0°. A
            // zero vector gives 0/0, which is NaN in Single arithmetic.
            Single rotAngle = (Single)Math.Sqrt(rotArr.Sum(x => x*x));
            double rotAngled = rotAngle*180/Math.PI;
            string ret = "";
            ret += "Rotation axis                " + (rotArr[0]/rotAngle).ToString("F2") + "; " + (rotArr[1]/rotAngle).ToString("F2") + "; " + (rotArr[2]/rotAngle).ToString("F2") + Utils.nl;
            ret += "Rotation angle               " + rotAngled.ToString("F1") + "°" + Utils.nl;
            ret += "Translation vector           " + trlArr[0].ToString("F1") + "; " + trlArr[1].ToString("F1") + "; " + trlArr[2].ToString("F1") + Utils.nl;
            return ret;
        }


        // Careful: This will produce false results without a working 3x3 matrix-inverse function.
        public override string ToString()
        {
            // The pad width is the longest default string among the nine rotMatInv entries. The
            // translation entries use the same width, and PadLeft does not shorten longer ones.
            Int32 maxLenElem = 0;
            foreach(var elem in this.rotMatInv)
                maxLenElem = Math.Max(maxLenElem, elem.ToString().Length);

            string ret = ToStringOnlyRotTrl();
            ret += "Lens index                   " + this.lensIndex.ToString() + Utils.nl;
            ret += "Lens id                      " + this.lensId.ToString();
            ret += Utils.nl;
            // Each row shows three rotMatInv entries followed by that row's inverse-translation
            // entry, taken from indices 3, 7 and 11 of rotTrlMatInv.
            ret += "Inverse rot-trl matrix       ( " + this.rotMatInv[0].ToString().PadLeft(maxLenElem) + "; " + this.rotMatInv[1].ToString().PadLeft(maxLenElem) + "; " + this.rotMatInv[2].ToString().PadLeft(maxLenElem) + "; " + this.rotTrlMatInv[3].ToString().PadLeft(maxLenElem) + " )" + Utils.nl;
            ret += "                             ( " + this.rotMatInv[3].ToString().PadLeft(maxLenElem) + "; " + this.rotMatInv[4].ToString().PadLeft(maxLenElem) + "; " + this.rotMatInv[5].ToString().PadLeft(maxLenElem) + "; " + this.rotTrlMatInv[7].ToString().PadLeft(maxLenElem) + " )" + Utils.nl;
            ret += "                             ( " + this.rotMatInv[6].ToString().PadLeft(maxLenElem) + "; " + this.rotMatInv[7].ToString().PadLeft(maxLenElem) + "; " + this.rotMatInv[8].ToString().PadLeft(maxLenElem) + "; " + this.rotTrlMatInv[11].ToString().PadLeft(maxLenElem) + " )" + Utils.nl;
            return ret;
        }

        #endregion


        // Intermediate representation to allow strings as values (only on deserializing!).
        private class ExtrinsicDataAlternative
        {
            /// <summary>
            /// Uses the JSON key names rotMat and trlVec instead of rotArr and trlArr. rotMat holds
            /// a matrix for cvRodrigues to convert, not a rotation vector.
            /// </summary>
            [JsonProperty]
            public readonly Single[] rotMat;

            [JsonProperty]
            public readonly Single[] trlVec;

            [JsonProperty]
            public Int32 lensIndex = 0;

            [JsonProperty]
            public Int32 lensId = 0;
        }
    }
}
