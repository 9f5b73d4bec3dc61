/*
 * A Windows Forms user control that edits a bounded integer, with a text box between two rows of
 * step buttons. Buttons, arrow keys, typing and vertical mouse drags on the text box each change
 * the value and then call UpdateThis. UpdateThis clamps the value to Minimum..Maximum, refreshes
 * the text and button states, recomputes the large step and raises ValueChanged. The fields down,
 * cur and mul are shared by the mouse handlers and UpdateThis.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace MainProg.Controls
{
    public delegate void EventPositionHandler(int newposition);

    public class UpDown : UserControl
    {
        private int value;
        public int Maximum { get => maximum;
            set
            {
                maximum = value; UpdateThis();
            }
        }
        private int maximum = 100;
        private int minimum;

        public int Minimum { get => minimum;
            set
            {
                minimum = value; UpdateThis();
            }
        }
        /// <summary>
        /// Last value passed to ValueChanged, so the event fires only when the clamped value
        /// actually differs from the one last reported.
        /// </summary>
        private int oldvalue;
        [Browsable(true)]
        public int Value { get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    UpdateThis();
                }
            }
        }
        /// <summary>
        /// Large step used by button1, button2 and mouse drags; UpdateThis keeps it at least 1.
        /// </summary>
        private int mul = 1;
        /// <summary>
        /// True between MouseDown and MouseUp on the text box; cur holds the last pointer Y during
        /// that time.
        /// </summary>
        private bool down = false;
        private int cur;
        public event EventPositionHandler ValueChanged;

        private Button button1;
        private Button button2;
        private Button button3;
        private Button button4;
        private TextBox textBox1;

        public UpDown()
        {
            InitializeComponent();
            SetControlsSizes();
        }

        private void InitializeComponent()
        {
            button1 = new Button();
            button2 = new Button();
            textBox1 = new TextBox();
            button3 = new Button();
            button4 = new Button();
            SuspendLayout();
            // button1
            button1.Location = new Point(47, 0);
            button1.Name = "button1";
            button1.Size = new Size(125, 45);
            button1.TabIndex = 0;
            button1.Text = "button1";
            button1.Click += new EventHandler(button1_Click);
            // button2
            button2.Location = new Point(47, 82);
            button2.Name = "button2";
            button2.Size = new Size(126, 52);
            button2.TabIndex = 1;
            button2.Text = "button2";
            button2.Click += new EventHandler(button2_Click);
            // textBox1
            textBox1.Location = new Point(8, 54);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(164, 28);
            textBox1.TabIndex = 2;
            textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
            textBox1.MouseMove += new MouseEventHandler(textBox1_MouseMove);
            textBox1.KeyDown += new KeyEventHandler(textBox1_KeyDown);
            textBox1.MouseDown += new MouseEventHandler(textBox1_MouseDown);
            textBox1.MouseUp += new MouseEventHandler(textBox1_MouseUp);
            // button3
            button3.Location = new Point(0, 3);
            button3.Name = "button3";
            button3.Size = new Size(55, 42);
            button3.TabIndex = 3;
            button3.Text = "+1";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click);
            // button4
            button4.Location = new Point(5, 93);
            button4.Name = "button4";
            button4.Size = new Size(42, 40);
            button4.TabIndex = 4;
            button4.Text = "-1";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new EventHandler(button4_Click);
            // UpDown
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(button4);
            Controls.Add(button3);
            Controls.Add(textBox1);
            Controls.Add(button2);
            Controls.Add(button1);
            Name = "UpDown";
            Size = new Size(175, 135);
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            SetControlsSizes();
        }
        /// <summary>
        /// Splits the client area into three rows, each a third of the height. For 175x135, the
        /// rows are 45 high at Y 0, 46 and 92. The text box is 175 wide; the small buttons are 58
        /// wide at X 0, and the large buttons are 116 wide starting at X 58.
        /// </summary>
        private void SetControlsSizes()
        {
            var p = ClientSize;
            p.Height /= 3;
            textBox1.Size = p;
            p.Width = p.Width * 2 / 3;
            button1.Size = p;
            button2.Size = p;
            p.Width /= 2;
            button3.Size = p;
            button4.Size = p;
            var pp = new Point(0, 0);
            button3.Location = pp;
            button1.Location = pp;
            button1.Left = p.Width;
            pp.Y += p.Height + 1;
            textBox1.Location = pp;
            pp.Y += p.Height + 1;
            button4.Location = pp;
            button2.Location = pp;
            button2.Left = p.Width; 
        }
        private void UpdateThis()
        {
            // Maximum is raised to minimum first, so the value clamps below always have a
            // non-empty range.
            if(maximum < minimum)
            {
                maximum = minimum;
            }
            if(value > maximum)
            {
                value = maximum;
            }
            if(value < minimum)
            {
                value = minimum;
            }
            textBox1.Text = value.ToString();
            button1.Enabled = value < maximum;
            button3.Enabled = button1.Enabled;
            button2.Enabled = value > minimum;
            button4.Enabled = button2.Enabled;
            // The step is a hundredth of the value's magnitude: 250 gives 2, 50 gives 1, and -350
            // gives 3. It stays fixed while dragging.
            if (!down)
            {
                mul = value / 100;
            }
            if (mul == 0)
            {
                mul = 1;
            }
            if(mul < 0)
            {
                mul = -mul;
            }
            button1.Text = '+' + mul.ToString();
            button2.Text = '-' + mul.ToString();
            if (oldvalue != value)
            {
                oldvalue = value;
                if (ValueChanged != null)
                {
                    ValueChanged(value);
                }
            }
        }
        private void textBox1_MouseDown(object sender, MouseEventArgs e)
        {
            down = true;
            cur = e.Y;
        }

        private void textBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (!down)
            {
                return;
            }
            // Moving up raises the value: a 5 pixel upward move with mul 3 adds 15 before
            // clamping.
            value += ((cur - e.Y) * mul);
            cur = e.Y;
            UpdateThis();
        }

        private void textBox1_MouseUp(object sender, MouseEventArgs e)
        {
            // UpdateThis runs again so mul can be recomputed now that down is false.
            down = false;
            UpdateThis();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            value += mul;
            UpdateThis();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Value -= mul;
            UpdateThis();
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // An empty box is left alone so the user can clear it and type. Unparsable text keeps
            // the old value, which UpdateThis writes back.
            if(textBox1.Text == "")
            {
                return;
            }
            int v = 0;
            if(int.TryParse(textBox1.Text,out v))
            {
                value = v;
            }
                           
            UpdateThis();
        }
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyData == Keys.Up)
            {
                value++;
                // Marked handled so the text box does not also process the arrow key.
                e.Handled = true;
                UpdateThis();
            }

            if (e.KeyData == Keys.Down)
            {
                value--;
                e.Handled = true;
                UpdateThis();
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            value++;
            UpdateThis();
        }

        private void button4_Click(object sender, EventArgs e)
        {
            value--;
            UpdateThis();
        }
    }
}
