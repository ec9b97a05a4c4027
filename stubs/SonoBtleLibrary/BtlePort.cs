// Stand-in for the device maker's Bluetooth LE library, which cannot be had. The box's Bluetooth
// LE UART bridge shows up as a serial port, so BtlePort is a System.IO.Ports.SerialPort.
using System.IO.Ports;

namespace SonoBtleLibrary
{
    public class BtlePort : SerialPort
    {
    }
}
