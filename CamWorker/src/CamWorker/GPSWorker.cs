using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace CamWorker
{
    /// <summary>
    /// Приёмник GPS: фоновый поток читает NMEA 0183 с последовательного порта (4800 бод) и
    /// разбирает $GPRMC
    /// </summary>
    public class GPSWorker
    {
        /// <summary>
        /// порт открыт
        /// </summary>
        public bool opened = false;
        /// <summary>
        /// есть достоверное место (статус A)
        /// </summary>
        public bool active = false;
        /// <summary>
        /// широта и долгота в градусах, юг и запад отрицательные
        /// </summary>
        public double latitude;
        public double longitude;
        /// <summary>
        /// скорость, км/ч
        /// </summary>
        public double speed;

        private string portName;

        public GPSWorker(string portName)
        {
            this.portName = portName;
            Thread th = new Thread(Run);
            th.IsBackground = true;
            th.Start();
        }

        private void Run()
        {
            SerialPort port = new SerialPort(portName, 4800);
            try
            {
                port.Open();
            }
            catch
            {
                return;
            }
            opened = true;
            try
            {
                while (true)
                {
                    Parse(port.ReadLine().Trim());
                }
            }
            catch
            {
                opened = false;
                active = false;
            }
        }

        /// <summary>
        /// $GPRMC,время,статус,широта,N/S,долгота,E/W,скорость в узлах,...
        /// </summary>
        private void Parse(string line)
        {
            string[] f = line.Split(',');
            if (f[0] != "$GPRMC" || f.Length < 8)
                return;
            active = f[2] == "A";
            if (!active)
                return;
            latitude = Degrees(f[3]) * (f[4] == "S" ? -1 : 1);
            longitude = Degrees(f[5]) * (f[6] == "W" ? -1 : 1);
            speed = double.Parse(f[7], CultureInfo.InvariantCulture) * 1.852;
        }

        /// <summary>
        /// ddmm.mmmm в градусы
        /// </summary>
        private static double Degrees(string s)
        {
            double v = double.Parse(s, CultureInfo.InvariantCulture);
            double d = Math.Floor(v / 100);
            return d + (v - d * 100) / 60;
        }
    }
}
