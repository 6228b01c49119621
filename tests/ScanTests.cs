using System.Collections.Generic;
using System.IO;
using DortaNor;
using Xunit;

public class ScanTests
{
    const string Elatec = @"USB\VID_09D8&PID_0420\1|USB\VID_09D8&PID_0420&REV_0102|||USB Serial Device (COM7)|";
    const string Edos = @"USB\VID_0EBB&PID_0340\2|USB\VID_0EBB&PID_0340&REV_0100|||eDos (COM3)|";
    const string Omnikey = @"USB\VID_076B&PID_5340\{0}|USB\VID_076B&PID_5340&REV_0{0}00|Omnikey|||Readers";

    [Fact]
    public void GetComPortElatecFindsPortAndFirmware()
    {
        File.WriteAllLines("usb-devices.txt", new[] { Edos, Elatec });
        cDortaNor reader = new cDortaNor();
        Assert.Equal(1, reader.GetComPortElatec());
        Assert.Equal("COM7", reader.ElatecPort);
        Assert.Equal("0102", reader.ElatecFirmware);
    }

    [Fact]
    public void GetComPortEdosElatecSetsEachReaderAndResetsAnAbsentOne()
    {
        File.WriteAllLines("usb-devices.txt", new[] { Elatec, Edos });
        cDortaNor reader = new cDortaNor();
        Assert.Equal(2, reader.GetComPortEdosElatec());
        Assert.Equal("COM3", reader.eDosPort);
        Assert.Equal("COM7", reader.ElatecPort);
        Assert.Equal("0102", reader.ElatecFirmware);

        File.WriteAllLines("usb-devices.txt", new[] { Edos });
        Assert.Equal(1, reader.GetComPortEdosElatec());
        Assert.Null(reader.ElatecPort);
        Assert.Null(reader.ElatecFirmware);
    }

    [Fact]
    public void ScanSkipsToStartIndexAndKeepsFirstMatch()
    {
        File.WriteAllLines("usb-devices.txt", new[] { string.Format(Omnikey, 1), Elatec, string.Format(Omnikey, 2), string.Format(Omnikey, 3) });
        cDortaNor devices = new cDortaNor();
        List<string> hardwareIds = new List<string> { cDortaNor.fElatec, cDortaNor.fOmnikey5021CL };
        devices.Scan(1, hardwareIds);
        devices.Scan(1, hardwareIds);
        Assert.Equal(3, devices.DeviceList.Count);
        Assert.Equal(new[] { 0, 1 }, devices.DevicesFound.Keys);
        cELLATECDeviceUSBPORT omnikey = devices.DevicesFound[1];
        Assert.Equal(@"USB\VID_076B&PID_5340\2", omnikey.DeviceInstanceID);
        Assert.Equal("Omnikey", omnikey.BusReportedDeviceDesc);
        Assert.Equal("Readers", omnikey.DeviceDisplay_Category);
        Assert.Equal("0200", omnikey.Firmware);
        Assert.Null(omnikey.Device_Manufacturer);
        Assert.Null(omnikey.PortName);
        devices.Dispose();
        Assert.Empty(devices.DeviceList);
        Assert.Empty(devices.DevicesFound);
    }
}
