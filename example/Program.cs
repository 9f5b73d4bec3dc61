/*
 * Runs a demo window that hands a panel to VideoWorker, lets an UpDown choose between the mixer
 * and single cameras, and toggles recording with a button. The panel's screen rectangle is passed
 * to the worker whenever the form is shown, activated or moved, or the panel is resized. The
 * worker is shut down when the form closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CamWorker;
using MainProg.Controls;

namespace Example
{
    /// <summary>
    /// The main program's part: a picture panel, an UpDown choosing what it shows and a record button
    /// </summary>
    class MainForm : Form
    {
        private Panel panel = new Panel();
        private UpDown output = new UpDown();
        private Button record = new Button();
        private VideoWorker worker;
        private bool recording = false;

        public MainForm(string port)
        {
            Text = "CamWorker example";
            ClientSize = new Size(830, 490);
            panel.SetBounds(5, 5, 640, 480);
            panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            output.SetBounds(650, 5, 175, 135);
            output.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            record.SetBounds(650, 150, 175, 40);
            record.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            record.Text = "Record";
            Controls.Add(panel);
            Controls.Add(output);
            Controls.Add(record);

            // The ini file is read from the folder of the executable.
            Configurer cfg = new Configurer(Path.Combine(Application.StartupPath, "Example.ini"));
            worker = new VideoWorker(cfg, panel, "Cam", new GPSWorker(port));
            // When no camera starts, the controls are disabled and no events are wired, so not
            // even ShutDown is called on closing.
            if (!worker.isactivecam)
            {
                Text = "CamWorker example: no camera could be started";
                output.Enabled = false;
                record.Enabled = false;
                return;
            }

            // -1 shows the mixer, 0.. one camera
            output.Minimum = -1;
            // With two cameras the range is -1 to 1.
            output.Maximum = worker.GetCamLen() - 1;
            output.Value = -1;
            output.ValueChanged += worker.SetMixer;

            record.Click += Record_Click;
            Shown += (s, e) => UpdateRect();
            Activated += (s, e) => UpdateRect();
            Move += (s, e) => UpdateRect();
            panel.Resize += (s, e) => UpdateRect();
            FormClosing += (s, e) => worker.ShutDown();
        }

        private void UpdateRect()
        {
            // Screen coordinates change whenever the form moves, which is why every move and
            // resize sends the rectangle again.
            worker.SetRect(panel.RectangleToScreen(panel.ClientRectangle));
        }

        private void Record_Click(object sender, EventArgs e)
        {
            if (recording)
                worker.StopWriteWait();
            else
                worker.StartWrite();
            // The flag flips after the call, so StopWriteWait runs only while recording is on.
            recording = !recording;
            record.Text = recording ? "Stop" : "Record";
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The first argument names the GPS serial port, COM1 by default.
            Application.Run(new MainForm(args.Length > 0 ? args[0] : "COM1"));
        }
    }
}
