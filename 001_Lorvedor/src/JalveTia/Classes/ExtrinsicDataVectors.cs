using System;
using System.IO;
using Newtonsoft.Json;

namespace JalveTia.Classes
{
  public class ExtrinsicDataVectors
  {
    [JsonProperty]
    public readonly int xRes;
    [JsonProperty]
    public readonly int yRes;
    [JsonProperty]
    public readonly float[] rotArr;
    [JsonProperty]
    public readonly float[] trlArr;
    [JsonProperty]
    public int lensIndex;    // 0..n-1 for multiple lenses, -1 if unused
    [JsonProperty]
    public int lensId;       // optional, can be used to sanity check that the extrinsics match the active lens at application time

    public ExtrinsicDataVectors() { }

    public ExtrinsicDataVectors(
      int xRes, int yRes,
      float[] rotVec, float[] trlVec,
      int lensIndex, int lensId
    )
    {
      this.xRes = xRes;
      this.yRes = yRes;
      // Rotation and translation must each have exactly three elements; any other length throws.
      if (rotVec.Length == 3)   // rotVec as arg but rotArr as property due to serialization
      {
        this.rotArr = rotVec;
      }
      else
      {
        throw (new Exception("ExtrinsicResult constructor invalid argument rotVec"));
      }
      if (trlVec.Length == 3)
      {
        this.trlArr = trlVec;
      }
      else
      {
        throw (new Exception("ExtrinsicResult constructor invalid argument trlVec"));
      }
      this.lensIndex = lensIndex;
      this.lensId = lensId;
    }

    public void writeToFile(string filename)
    {
      // Writes the public fields by their own names, without the underscore that fromFile strips.
      var json = JsonConvert.SerializeObject(this);
      File.WriteAllText(filename, json);
    }

    public static ExtrinsicDataVectors fromFile(string filename)
    {
      var json = File.ReadAllText(filename);
      try
      {
        // hack: work around that private members start with underscore
        json = json.Replace("_\":", "\":");

        return JsonConvert.DeserializeObject<ExtrinsicDataVectors>(
          json,
          new JsonSerializerSettings
          {
            // when loading an older config, lensIndex, lensId and the vector might not contained, we accept that, for reverse compatibility
            MissingMemberHandling = MissingMemberHandling.Ignore
          }
        );
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
