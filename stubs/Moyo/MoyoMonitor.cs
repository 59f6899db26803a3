// Stand-in for the Moyo fetal heart rate monitor (a device) on the tablet's USB bus. In config mode
// (vendor 0x0483, product 0x5740) its configuration shell takes `cfg -cNNN params` lines through
// the bulk OUT endpoint and answers each from its own state (serial number, doppler volume, gain,
// clock) with one reply line, sent on the bulk IN endpoint in packets of at most the endpoints'
// packet size (64 bytes unless a test picks a smaller valid size). In mass storage mode
// (product 0x5720) it has no shell.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Hardware.Usb;

namespace Stubs
{
    public class MoyoMonitor : UsbDevice
    {
        private const int VendorIdMoyo = 0x0483;
        private const int ConfigModeProductId = 0x5740;
        private const int MassStorageModeProductId = 0x5720;

        private readonly Queue<byte[]> _packets = new Queue<byte[]>();
        private readonly StringBuilder _line = new StringBuilder();
        private readonly int _maxPacketSize;
        private TimeSpan _clockOffset;

        public MoyoMonitor(bool configMode, string serialNumber, int dopplerVolume, TimeSpan clockOffset, int maxPacketSize = 64)
            : base(VendorIdMoyo, configMode ? ConfigModeProductId : MassStorageModeProductId, serialNumber,
                new UsbInterface(new UsbEndpoint(UsbAddressing.Out, UsbAddressing.XferBulk, maxPacketSize),
                    new UsbEndpoint(UsbAddressing.In, UsbAddressing.XferBulk, maxPacketSize)))
        {
            _maxPacketSize = maxPacketSize;
            DopplerVolume = dopplerVolume;
            _clockOffset = clockOffset;
        }

        public int DopplerVolume { get; private set; }
        public int DopplerGain { get; private set; }
        public DateTime Clock => DateTime.Now + _clockOffset;

        protected internal override int Receive(byte[] data, int length)
        {
            if (ProductId != ConfigModeProductId)
                return length;
            lock (_packets)
            {
                foreach (var c in Encoding.ASCII.GetString(data, 0, length))
                {
                    if (c != '\r')
                    {
                        _line.Append(c);
                        continue;
                    }
                    if (_line.Length > 0)
                    {
                        var reply = Encoding.ASCII.GetBytes(Execute(_line.ToString()) + "\r\n");
                        for (var i = 0; i < reply.Length; i += _maxPacketSize)
                            _packets.Enqueue(reply.Skip(i).Take(_maxPacketSize).ToArray());
                    }
                    _line.Clear();
                }
            }
            return length;
        }

        protected internal override int Send(byte[] buffer, int length)
        {
            lock (_packets)
            {
                if (_packets.Count == 0)
                    return -1;
                var packet = _packets.Dequeue();
                var count = Math.Min(packet.Length, length);
                Array.Copy(packet, buffer, count);
                return count;
            }
        }

        private string Execute(string line)
        {
            var command = Regex.Match(line, @"^cfg -c(\d{3})(?: (.*))?$");
            if (!command.Success)
                return "Unknown command: " + line;
            var parameter = command.Groups[2].Value;
            try
            {
                switch (int.Parse(command.Groups[1].Value))
                {
                    case 2:
                        return "Time " + Clock.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    case 3:
                        return "Date " + Clock.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                    case 4:
                        SetClock(parameter + Clock.ToString(" HH mm ss", CultureInfo.InvariantCulture));
                        return "Date " + Clock.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                    case 5:
                        SetClock(Clock.ToString("dd MM yyyy ", CultureInfo.InvariantCulture) + parameter);
                        return "Time " + Clock.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    case 27:
                        return "S/N: " + SerialNumber;
                    case 41:
                        DopplerVolume = int.Parse(parameter, CultureInfo.InvariantCulture);
                        return "Vol " + DopplerVolume.ToString("00", CultureInfo.InvariantCulture);
                    case 42:
                        return "Vol " + DopplerVolume.ToString("00", CultureInfo.InvariantCulture);
                    case 44:
                        DopplerGain = int.Parse(parameter, CultureInfo.InvariantCulture);
                        return "Gain " + DopplerGain.ToString("00", CultureInfo.InvariantCulture);
                    default:
                        return "Unknown command: " + line;
                }
            }
            catch (FormatException)
            {
                return "Invalid parameter: " + line;
            }
        }

        private void SetClock(string dateAndTime)
        {
            _clockOffset = DateTime.ParseExact(dateAndTime, "dd MM yyyy HH mm ss", CultureInfo.InvariantCulture) - DateTime.Now;
        }
    }
}
