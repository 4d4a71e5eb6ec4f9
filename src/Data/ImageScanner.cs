/*
 * Captures one image from a serial-port scanner and saves it as a temporary JPEG file. GetImage
 * runs the whole exchange on a worker task: OpenPort opens the port named in the config,
 * BuildCommand turns the scanner settings into a command string, and SendCommand frames it and
 * writes it. Replies arrive on the port's DataReceived thread, where OnDataReceived collects bytes
 * until a closing sequence arrives and ProcessJpeg cuts the image out into _imageBuffer. GetImage
 * polls _imageBuffer for up to five seconds. The port is opened for each capture and closed
 * afterwards, and both threads share _incomingBuffer under a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;

namespace CalriTia.Data
{
    public class ImageScanner : IDisposable
    {
        /// <summary>
        /// Set by the receive thread and polled by GetImage; null means no complete image has
        /// arrived yet.
        /// </summary>
        private byte[] _imageBuffer;
        private SerialPort? _port;

        private readonly App _app = App.Instance;
        private readonly List<byte> _incomingBuffer = new List<byte>();

        public ImageScanner()
        {
            _app.Warn($"ImageScanner()");
        }

        public void Dispose()
        {
            _app.Warn($"~ImageScanner()");
        }

        /// <summary>
        /// Any previous port is closed first, so each capture uses a fresh SerialPort with its own
        /// handler; open failures are logged and return false.
        /// </summary>
        private bool OpenPort()
        {
            ClosePort();

            try
            {
                _port = new SerialPort(_app.Conf.ScannerSerialPort, _app.Conf.ScannerSerialSpeed)
                {
                    Handshake = Handshake.None
                };
                _port.DataReceived += OnDataReceived;
                _port.Encoding = Encoding.ASCII;
                _port.Open();

                _app.Debug($"SerialScanner->{_port.PortName} opened [speed: {_app.Conf.ScannerSerialSpeed}]");
                return true;
            }
            catch (Exception ex)
            {
                _app.Error($"SerialScanner->" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Clears the pending reply bytes, then discards the driver buffers and closes the port
        /// under the same lock the receive handler takes. Errors in each stage are swallowed so
        /// that Dispose is still attempted. _port keeps the disposed object until the next OpenPort
        /// replaces it.
        /// </summary>
        private void ClosePort()
        {
            lock (_incomingBuffer) _incomingBuffer.Clear();
            if (_port != null)
            {
                try
                {
                    if (_port.IsOpen)
                    {
                        _port.DiscardInBuffer();
                        _port.DiscardOutBuffer();
                        lock (_port)
                        {
                            _port.Close();
                        }
                        Task.Delay(100).Wait();
                        _app.Debug($"SerialScanner->{_port.PortName} closed");
                    }

                }
                catch { }

                try
                {
                    _port.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies the bytes from the last FF D8 FF sequence before the first FF D9 up to and
        /// including FF D9; these are the JPEG start and end markers. For example, a start at 5 and
        /// an end at 104 gives 104 - 5 + 2 = 101 bytes. If there is no end, or no start before the
        /// first end, _imageBuffer becomes null and GetImage keeps waiting.
        /// </summary>
        private void ProcessJpeg(byte[] buffer)
        {
            int indexStart = -1;
            int indexEnd = -1;
            // The bound keeps i + 2 inside the array, so a buffer shorter than 3 bytes finds
            // nothing.
            for (int i = 0; i < buffer.Length - 2; i++)
            {
                if (buffer[i] == 0xFF && buffer[i + 1] == 0xD8 && buffer[i + 2] == 0xFF)
                {
                    indexStart = i;
                }
                if (buffer[i] == 0xFF && buffer[i + 1] == 0xD9)
                {
                    indexEnd = i;
                    break;
                }
            }

            if (indexStart != (-1) && indexEnd != (-1))
            {
                byte[] jpg = new byte[(indexEnd - indexStart) + 2];
                int j = 0;
                for (int i = indexStart; i <= indexEnd + 1; i++)
                {
                    jpg[j] = buffer[i];
                    j++;
                }
                _imageBuffer = jpg;
            }
            else
            {
                _imageBuffer = null;
            }

        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            // Data that arrives while the app is not running is dropped.
            if (!_app.Running) return;

            // The port that raised the event is locked as ClosePort locks it, so it is not closed
            // or disposed while it is read, and the buffer is locked as its Clear calls lock it.
            var port = (SerialPort)sender;
            lock (port)
            {
                if (!port.IsOpen) return;

                int available = port.BytesToRead;

                if (available <= 0) return;

                byte[] buffer = new byte[available];
                port.Read(buffer, 0, available);

                lock (_incomingBuffer)
                {
                    _incomingBuffer.AddRange(buffer);

                    // A reply counts as complete when the collected bytes end with 06 2E. Only
                    // then is the whole buffer searched and cleared, so an image split across
                    // several events is joined first.
                    if (_incomingBuffer.Count >= 2
                        && _incomingBuffer[_incomingBuffer.Count - 2] == 0x06
                        && _incomingBuffer[_incomingBuffer.Count - 1] == 0x2E)
                    {
                        ProcessJpeg(_incomingBuffer.ToArray());
                        _incomingBuffer.Clear();
                    }
                }
            }

        }

        /// <summary>
        /// Fills fixed slots in this order: gamma K, gain G, exposure E, white W, aimer A, LED L
        /// and trigger T in the first part, and JPEG quality J in the second. With gamma 0, gain 1,
        /// white 90, quality 90 and exposure 7874, the first part starts IMGSNP0K1G90W and the
        /// second is IMGSHP90J6F0L2591R0T1943B0M2P.
        /// </summary>
        private string BuildCommand(bool waitTrigger = false, bool led = true, bool aimerLines = false, int jpegQuality = 90, int gammaCompensation = 0, int gain = 8, int targetWhiteValue = 90, int exposure = 0x1EC2)
        {

            // 0x1EC2 is 7874, the config default, so that exposure is left out of the command and
            // only other values add an E field.
            return string.Format("IMGSNP{5}{6}{7}{3}{2}{1}{0};IMGSHP{4}6F0L2591R0T1943B0M2P."
                , $"{Utils.ToInt(waitTrigger)}T"
                , $"{Utils.ToInt(led)}L"
                , $"{Utils.ToInt(aimerLines)}A"
                , $"{targetWhiteValue}W"
                , $"{jpegQuality}J"
                , $"{gammaCompensation}K"
                , $"{gain}G"
                , ((exposure == 0x1EC2)? "": $"{exposure}E"));
        }

        /// <summary>
        /// Clears old reply bytes and the last image first, so only a reply to this command can
        /// fill _imageBuffer. The frame is three fixed prefix bytes, then the ASCII command, then a
        /// closing 0x2E; a 40-byte command becomes 44 bytes with the command at 3..42. With no port
        /// open the write throws, which is logged and returns false.
        /// </summary>
        public bool SendCommand(string command)
        {
            lock (_incomingBuffer) _incomingBuffer.Clear();
            _imageBuffer = null;

            try
            {
                byte[] cmd = Encoding.ASCII.GetBytes(command);
                byte[] data = new byte[cmd.Length + 4];
                data[0] = 0x16;
                data[1] = 0x4D;
                data[2] = 0x0D;
                data[data.Length - 1] = 0x2E;
                for (int i = 0; i < cmd.Length; i++)
                {
                    data[i + 3] = cmd[i];
                }

                _port.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                _app.Error($"SerialScanner->SendCommand({command}): " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the temp file path, or null if opening, sending, the 5-second wait or the file
        /// write fails; the caller owns the file. ClosePort runs after the task on every path,
        /// including when OpenPort has already failed.
        /// </summary>
        public async Task<string?> GetImage()
        {
            string? result = await Task.Factory.StartNew(() =>
            {
                if (!OpenPort()) return null;

                string command = BuildCommand(waitTrigger: false, led: _app.Conf.ScannerLed, aimerLines: false, jpegQuality: _app.Conf.ScannerJpegQuality, gammaCompensation: _app.Conf.ScannerGamma, gain: _app.Conf.ScannerGain, targetWhiteValue: _app.Conf.ScannerWhite, exposure: _app.Conf.ScannerExposure);

                if (!SendCommand(command)) return null;

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                // Polls every 10 ms; the loop ends as soon as the receive thread sets
                // _imageBuffer.
                while (stopWatch.Elapsed.TotalSeconds < 5 && _imageBuffer == null)
                {
                    Task.Delay(10).Wait();
                }

                if (_imageBuffer == null) return null;

                try
                {
                    // A GUID name keeps captures from colliding in the shared temp folder.
                    string tmpFile = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".jpg";
                    System.IO.File.WriteAllBytes(tmpFile, _imageBuffer);

                    return tmpFile;
                }
                catch (Exception ex)
                {
                    _app.Error($"SerialScanner->GetImage(): " + ex.Message);
                    return null;
                }
            });

            ClosePort();

            return result;
        }

    }
}
