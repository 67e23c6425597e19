using Xunit;

namespace Pelrevan.USBDriver.Tests
{
  public class USBTests
  {
    [Fact]
    public void ParseDeviceKeyGivesModelThenSerialAndTheFieldsAfterIt()
    {
      USB usb = new USB();
      string strKey = null;

      Assert.True(usb.ParseDeviceKey("PELREVAN PM-100 v1.0 01/01/20 SN1001", ref strKey));
      Assert.Equal("PM-100 SN1001", strKey);

      Assert.True(usb.ParseDeviceKey("A B C D E F", ref strKey));
      Assert.Equal("B E F", strKey);

      strKey = null;
      Assert.False(usb.ParseDeviceKey("PELREVAN PM-100 v1.0 01/01/20", ref strKey));
      Assert.Null(strKey);
    }
  }
}
