/*
 * Drives the UpDown control through its child controls, found by name in a shown form, by setting
 * properties, clicking buttons, setting the box's text and raising keyboard and mouse events.
 * Every ValueChanged report is collected in changes, so tests check both the value and how often
 * it was reported. xUnit builds a new instance of the class for each test, so the form, control
 * and list start fresh and are disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using MainProg.Controls;
using Xunit;

namespace CamWorker.Tests
{
    public class UpDownTests : IDisposable
    {
        Form form = new Form();
        UpDown ud = new UpDown();
        List<int> changes = new List<int>();

        public UpDownTests()
        {
            form.Controls.Add(ud);
            form.Show();
            // Subscribed after Show, so only changes a test makes are collected.
            ud.ValueChanged += changes.Add;
        }

        public void Dispose()
        {
            form.Dispose();
        }

        Control Part(string name)
        {
            return ud.Controls[name];
        }

        void Click(string button)
        {
            ((Button)Part(button)).PerformClick();
        }

        // raises an event of the box as the control itself would
        void Raise(string method, EventArgs e)
        {
            // GetMethod on Control finds the protected On method, and Invoke dispatches virtually,
            // so the box's own overrides and handlers run.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Part("textBox1"), new object[] { e });
        }

        [Fact]
        public void ValueIsKeptWithinLimitsAndReportedOncePerChange()
        {
            // 150 is above the default maximum of 100, so it is clamped to 100 and reported once;
            // setting 100 again reports nothing.
            ud.Value = 150;
            Assert.Equal(100, ud.Value);
            ud.Value = 100;
            ud.Minimum = 20;
            ud.Value = -5;
            Assert.Equal(20, ud.Value);
            Assert.Equal(new[] { 100, 20 }, changes);

            // crossing limits: the minimum wins
            ud.Maximum = 10;
            // With Minimum 20, asking for Maximum 10 raises it to 20, and the value, already 20,
            // is not reported again.
            Assert.Equal(20, ud.Maximum);
            Assert.Equal(20, ud.Value);
            Assert.False(Part("button1").Enabled);
            Assert.False(Part("button4").Enabled);
        }

        [Fact]
        public void ButtonsStepByOneAndByAHundredthOfTheValue()
        {
            ud.Maximum = 1000;
            ud.Minimum = -1000;
            // From 0, button3 adds one and button4 takes one away, so 0 + 1 - 1 - 1 = -1.
            Click("button3");
            Assert.Equal(1, ud.Value);
            Click("button4");
            Click("button4");
            Assert.Equal(-1, ud.Value);

            ud.Value = 250;
            // At 250 a hundredth is 2.5, shown as "+2", and a click gives 252; at 50 a hundredth
            // is below one and button2 still moves by one, to 49.
            Assert.Equal("+2", Part("button1").Text);
            Click("button1");
            Assert.Equal(252, ud.Value);
            ud.Value = 50;
            Click("button2");
            Assert.Equal(49, ud.Value);
            // For negative values the step follows the size of the number: at -250 button2 shows
            // "-2" and moves to -252.
            ud.Value = -250;
            Assert.Equal("-2", Part("button2").Text);
            Click("button2");
            Assert.Equal(-252, ud.Value);
        }

        [Fact]
        public void TypingKeysAndDraggingChangeTheValue()
        {
            Part("textBox1").Text = "42";
            Assert.Equal(42, ud.Value);
            // An empty box is left empty and the value stays 42; text that is not a number is
            // replaced by the value's text, and neither adds to changes.
            Part("textBox1").Text = "";
            Assert.Equal(42, ud.Value);
            Assert.Equal("", Part("textBox1").Text);
            Part("textBox1").Text = "abc";
            Assert.Equal("42", Part("textBox1").Text);

            Raise("OnKeyDown", new KeyEventArgs(Keys.Up));
            Assert.Equal(43, ud.Value);
            Raise("OnKeyDown", new KeyEventArgs(Keys.Down));
            Raise("OnKeyDown", new KeyEventArgs(Keys.Down));
            Assert.Equal(41, ud.Value);

            // dragging up 3 pixels with a step of 1
            Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 50, 0));
            // Moving from y 50 to y 47 is 3 pixels up, so with a step of 1 the value goes from 41
            // to 44, reported once as 44.
            Raise("OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 47, 0));
            Raise("OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 47, 0));
            Assert.Equal(44, ud.Value);
            Assert.Equal(new[] { 42, 43, 42, 41, 44 }, changes);
        }

        [Fact]
        public void ResizeLaysButtonsOutInThreeRows()
        {
            // At 300 by 90 each row is 30 high, placed at 0, 31 and 62 with a one-pixel gap; the
            // small step buttons take the left third and the hundredth buttons the other two
            // thirds.
            ud.Size = new Size(300, 90);
            Assert.Equal(new Rectangle(0, 0, 100, 30), Part("button3").Bounds);
            Assert.Equal(new Rectangle(100, 0, 200, 30), Part("button1").Bounds);
            Assert.Equal(new Rectangle(0, 31, 300, 30), Part("textBox1").Bounds);
            Assert.Equal(new Rectangle(0, 62, 100, 30), Part("button4").Bounds);
            Assert.Equal(new Rectangle(100, 62, 200, 30), Part("button2").Bounds);
        }
    }
}
