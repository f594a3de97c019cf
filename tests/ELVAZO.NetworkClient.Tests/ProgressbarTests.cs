/*
 * Checks ucProgressbar through its public properties and the ProgressBar it holds as its first
 * child. The tests cover the switch between marquee and block style on Maximum, range checking on
 * Value, and how the preferred height and title font respond to resizing.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ELVAZO.NetworkClient.WindowsFormsView.Progressbar;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class ProgressbarTests
    {
        private readonly ucProgressbar control = new ucProgressbar { Message = "Bitte warten" };

        private ProgressBar Bar
        {
            // The inner ProgressBar is expected to be the control's first child.
            get { return (ProgressBar)control.Controls[0]; }
        }

        [Fact]
        public void Maximum_ZeroSwitchesToMarqueeAndNonzeroBackToBlocks()
        {
            control.Maximum = 0;
            Assert.Equal(ProgressBarStyle.Marquee, Bar.Style);

            control.Maximum = 10;
            Assert.Equal(ProgressBarStyle.Blocks, Bar.Style);
            Assert.Equal(10, Bar.Maximum);
        }

        [Fact]
        public void Value_OutsideRangeThrowsAndKeepsOldValue()
        {
            control.Maximum = 10;
            control.Value = 5;

            // Values above Maximum and below zero are both rejected, and neither rejection changes
            // the stored or displayed value.
            Assert.Throws<ArgumentOutOfRangeException>(() => control.Value = 11);
            Assert.Throws<ArgumentOutOfRangeException>(() => control.Value = -1);
            Assert.Equal(5, control.Value);
            Assert.Equal(5, Bar.Value);
        }

        [Fact]
        public void PreferredHeight_GrowsOnceTheControlIsSized()
        {
            // Measured before any size is set, as the baseline.
            int unsized = control.GetPreferredControlHeight();

            control.Size = new Size(300, 150);

            Assert.True(control.GetPreferredControlHeight() > unsized);

            // A further resize frees the title font that the last one made.
            var titleFont = (Font)typeof(ucProgressbar).GetField("titleFont", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            control.Size = new Size(400, 150);
            // A disposed GDI+ font throws ArgumentException from GetHeight, which is how the
            // release of the earlier font is detected.
            Assert.Throws<ArgumentException>(() => titleFont.GetHeight());
        }
    }
}
