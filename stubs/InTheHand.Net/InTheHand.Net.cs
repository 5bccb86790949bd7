// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net), which the package registry does not serve.
// Only the members that chopstickTraining calls. The sensor chopsticks (a device) are not rebuilt: a connection
// is a TCP connection to 127.0.0.1 on the port in BLUETOOTH_STANDIN_PORT (9500 when unset), and its stream
// carries the bytes as the serial link would (for a person: `nc -l 127.0.0.1 9500`, one line a reading).
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        public readonly ulong Value;

        private BluetoothAddress(ulong value) { Value = value; }

        // "00:11:22:33:44:55" or "001122334455"
        public static BluetoothAddress Parse(string address)
        {
            return new BluetoothAddress(ulong.Parse(address.Replace(":", ""), NumberStyles.HexNumber));
        }
    }

    public class BluetoothEndPoint
    {
        // the stand-in reaches the device by BLUETOOTH_STANDIN_PORT, not by address and service
        public BluetoothEndPoint(BluetoothAddress address, Guid service) { }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        // the Bluetooth Serial Port Profile's service class
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothClient
    {
        private readonly TcpClient tcp = new TcpClient();

        public void Connect(BluetoothEndPoint remoteEP)
        {
            // Connect ignores remoteEP and opens TCP to loopback, unlike 32feet, which connects
            // over Bluetooth.
            tcp.Connect(IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("BLUETOOTH_STANDIN_PORT") ?? "9500"));
        }

        public NetworkStream GetStream() { return tcp.GetStream(); }
    }
}
