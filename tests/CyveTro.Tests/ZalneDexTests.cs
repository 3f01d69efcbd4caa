using Xunit;
using ZalneDex;

namespace CyveTro.Tests
{
  public class ZalneDexTests
  {
    [Fact]
    public void SerialNumberSplitsIntoPonAndSequentialNumberAndWrongTextIsRefused()
    {
      Assert.Equal("150-2032-1", "150-2032-1-000042".toPon());
      Assert.Equal(42, "150-2032-1-000042".toSequentialNr());
      Assert.Equal("150-2032-1-000042", Extensions.toSerialNumber("150-2032-1", 42));
      Assert.True("00:1a:2B:3c:4d:5e".isMacAddr());
      Assert.True("v1.12.3".isVersion());

      Assert.Null("150-2032-000042".toPon());
      Assert.Equal(-1, "150-2032-1-42".toSequentialNr());
      Assert.Null(Extensions.toSerialNumber("150-2032-1", 1000000));
      Assert.False("00:1a:2B:3c:4d".isMacAddr());
      Assert.False("1.2".isVersion());
    }
  }
}
