using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace SELVODEX.Tests
{
    // Each test drives the window that the program's own Main shows. They stay in one class, as two
    // windows driven at once crash Mono's X11 driver.
    public class WindowTests
    {
        [Fact]
        public void StartShowsTheSliderAndFadesBothNames()
        {
            RunWindow(form =>
            {
                TrackBar slider = Find<TrackBar>(form, "trackBarBrightness");
                Label[] names = { Find<Label>(form, "label1"), Find<Label>(form, "label2") };
                Assert.True(form.Visible);
                Assert.Equal(new[] { -100, 100, 0 }, new[] { slider.Minimum, slider.Maximum, slider.Value });
                Assert.Equal(new[] { "HALVORSEN", "TOMAS" }, names.Select(name => name.Text));
                Assert.All(names, name => Assert.Equal(255, name.ForeColor.A));
                Stopwatch clock = Stopwatch.StartNew();
                while (names.Any(name => name.ForeColor.A != 0) && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
                Assert.All(names, name => Assert.Equal(0, name.ForeColor.A));
            });
        }

        // Runs Main, does the job in the window that it shows, then closes the window.
        static void RunWindow(Action<Form1> job)
        {
            Exception fault = new InvalidOperationException("Main showed no window");
            Timer timer = new Timer { Interval = 1 };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Form1 form = Application.OpenForms.OfType<Form1>().Single();
                try { fault = null; job(form); } catch (Exception caught) { fault = caught; }
                form.Close();
            };
            timer.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            timer.Dispose();
            if (fault != null)
                ExceptionDispatchInfo.Capture(fault).Throw();
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls[name];
        }
    }
}
