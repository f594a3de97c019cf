/*
 * Shows a progress bar filling a window and lets a WinForms timer raise its Value by one every 100
 * ms. After 50 ticks, about five seconds, the timer stops and the message changes. Application.Run
 * keeps the form open until the user closes it.
 */
using System;
using System.Windows.Forms;
using ELVAZO.NetworkClient.WindowsFormsView.Progressbar;

namespace ELVAZO.NetworkClient.Examples
{
    /// <summary>
    /// Zeigt ucProgressbar in einem Fenster; ein Timer führt den Wert bis zum Maximum.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ucProgressbar progressbar = new ucProgressbar
            {
                Title = "Datenübernahme",
                Message = "Die Artikel werden übertragen...",
                Maximum = 50,
                Dock = DockStyle.Fill
            };
            Form form = new Form { Text = "ucProgressbar", Width = 420, Height = 200 };
            form.Controls.Add(progressbar);

            // This Timer raises Tick on the UI thread, so the handler may change the control
            // directly.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (progressbar.Value < progressbar.Maximum)
                {
                    progressbar.Value++;
                }
                else
                {
                    timer.Stop();
                    progressbar.Message = "Alle Artikel wurden übertragen.";
                }
            };
            timer.Start();

            Application.Run(form);
        }
    }
}
