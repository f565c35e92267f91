/*
 * These tests drive the real window by invoking the program's entry point, with a Windows Forms
 * timer that runs each job inside Main's own message loop and then closes the form so Main
 * returns. Clicks that open a file dialog are paired with a second polling timer, which ticks
 * inside the dialog's modal loop, types the file name and presses accept. Slider moves set the
 * value and then raise the protected Scroll handler by reflection. Pictures are written as PNG
 * into a per-test temporary folder, and each comparison uses ARGB pixel arrays.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace SELVODEX.Tests
{
    // Each test drives the window that the program's own Main shows. They stay in one class, as two
    // windows driven at once crash Mono's X11 driver.
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder,
        /// which Dispose removes with everything in it.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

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
                // The job runs on the UI thread, so DoEvents is what lets the form's fade keep
                // ticking; the loop gives up after 30 seconds and leaves the assertion below to
                // fail.
                while (names.Any(name => name.ForeColor.A != 0) && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
                Assert.All(names, name => Assert.Equal(0, name.ForeColor.A));
            });
        }

        [Fact]
        public void LoadShowsThePicture()
        {
            Bitmap picture = TwoPixels();
            string file = Write(picture), other = Write(new Bitmap(1, 1));
            RunWindow(form =>
            {
                PictureBox shown = Find<PictureBox>(form, "pictureBox");
                Assert.True(Answer(file, Find<Button>(form, "btnLoadImage").PerformClick));
                Assert.Equal(Pixels(picture), Pixels(shown.Image));
                // Loading another picture releases the one shown before.
                Image first = shown.Image;
                Answer(other, Find<Button>(form, "btnLoadImage").PerformClick);
                // A disposed GDI+ image throws ArgumentException when its size is read.
                Assert.Throws<ArgumentException>(() => first.Width);
            });
        }

        [Fact]
        public void SliderScalesEachChannelOfTheLoadedPicture()
        {
            // A palette picture, which loads back indexed: its one pixel is entry 0, (200, 100, 50).
            Bitmap picture = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            // Palette hands back a copy, so the edited entries only take effect once it is
            // assigned back.
            ColorPalette palette = picture.Palette;
            palette.Entries[0] = Color.FromArgb(200, 100, 50);
            picture.Palette = palette;
            string file = Write(picture);
            RunWindow(form =>
            {
                Answer(file, Find<Button>(form, "btnLoadImage").PerformClick);
                PictureBox shown = Find<PictureBox>(form, "pictureBox");
                // Expects each channel scaled by 1 + value/100 and capped at 255: 200 becomes 300
                // and is capped at 255, 100 becomes 150, 50 becomes 75.
                Slide(form, 50);
                Assert.Equal(new[] { Color.FromArgb(255, 150, 75).ToArgb() }, Pixels(shown.Image));
                // At -100 the factor is zero, so every channel drops to 0.
                Slide(form, -100);
                Assert.Equal(new[] { Color.Black.ToArgb() }, Pixels(shown.Image));
                Slide(form, 0);
                Assert.Equal(Pixels(picture), Pixels(shown.Image));
            });
        }

        [Fact]
        public void SaveWritesTheAdjustedPictureInTheTypeOfItsName()
        {
            string file = Write(TwoPixels());
            string saved = Path.Combine(folder, "adjusted.png"), jpeg = Path.Combine(folder, "adjusted.jpg");
            RunWindow(form =>
            {
                Answer(file, Find<Button>(form, "btnLoadImage").PerformClick);
                Slide(form, 50);
                Assert.True(Answer(saved, Find<Button>(form, "btnSaveImage").PerformClick));
                // Only the extension differs from the first save, so the assertion after the
                // window closes shows that the format follows the name.
                Answer(jpeg, Find<Button>(form, "btnSaveImage").PerformClick);
            });
            // With the slider at 50, the second pixel (10, 20, 30) becomes (15, 30, 45).
            Assert.Equal(new[] { Color.FromArgb(255, 150, 75).ToArgb(), Color.FromArgb(15, 30, 45).ToArgb() }, Pixels(new Bitmap(saved)));
            Assert.Equal(ImageFormat.Jpeg, new Bitmap(jpeg).RawFormat);
        }

        [Fact]
        public void SliderAndSaveDoNothingBeforeALoad()
        {
            string saved = Path.Combine(folder, "nothing.png");
            RunWindow(form =>
            {
                Slide(form, 50);
                Assert.Null(Find<PictureBox>(form, "pictureBox").Image);
                // No dialog opens before a load, so Answer reports false and no file is written.
                Assert.False(Answer(saved, Find<Button>(form, "btnSaveImage").PerformClick));
            });
            Assert.False(File.Exists(saved));
        }

        // Runs Main, does the job in the window that it shows, then closes the window.
        static void RunWindow(Action<Form1> job)
        {
            // Starts as a failure, so the test still fails if the tick never runs the job.
            Exception fault = new InvalidOperationException("Main showed no window");
            Timer timer = new Timer { Interval = 1 };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Form1 form = Application.OpenForms.OfType<Form1>().Single();
                // Exceptions are caught here rather than left to escape into Main's message loop,
                // and are rethrown once Main has returned.
                try { fault = null; job(form); } catch (Exception caught) { fault = caught; }
                form.Close();
            };
            timer.Start();
            // Runs Main on this thread; the call blocks until the form closes.
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            timer.Dispose();
            if (fault != null)
                ExceptionDispatchInfo.Capture(fault).Throw();
        }

        // Answers the file dialog that the click opens as a user would: types the name into it and
        // presses Enter. Tells whether a dialog opened.
        static bool Answer(string fileName, Action click)
        {
            bool answered = false;
            // The modal dialog runs its own message loop inside click(), so this timer keeps
            // ticking every 50 ms while the click is blocked.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(form => form.AcceptButton != null);
                // Before the dialog appears, the tick does nothing and polling goes on.
                if (dialog == null)
                    return;
                // Stopping first keeps later ticks from typing into the dialog again.
                timer.Stop();
                dialog.ActiveControl.Text = fileName;
                dialog.AcceptButton.PerformClick();
                answered = true;
            };
            timer.Start();
            click();
            // If the click opened no dialog, it returns at once, the timer never ticks and the
            // result stays false.
            timer.Dispose();
            return answered;
        }

        // Moves the slider and raises its Scroll as the control does.
        static void Slide(Form1 form, int value)
        {
            TrackBar slider = Find<TrackBar>(form, "trackBarBrightness");
            slider.Value = value;
            // Setting Value does not raise Scroll, so the protected OnScroll is called by
            // reflection to run the form's Scroll handler.
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { EventArgs.Empty });
        }

        static Bitmap TwoPixels()
        {
            Bitmap picture = new Bitmap(2, 1);
            picture.SetPixel(0, 0, Color.FromArgb(200, 100, 50));
            picture.SetPixel(1, 0, Color.FromArgb(10, 20, 30));
            return picture;
        }

        string Write(Bitmap picture)
        {
            // A random name keeps pictures within one test apart.
            string file = Path.Combine(folder, Path.GetRandomFileName() + ".png");
            picture.Save(file, ImageFormat.Png);
            return file;
        }

        static int[] Pixels(Image image)
        {
            Bitmap bitmap = (Bitmap)image;
            // Row by row, left to right, so the order matches how the expected arrays are written.
            return (from y in Enumerable.Range(0, bitmap.Height)
                    from x in Enumerable.Range(0, bitmap.Width)
                    select bitmap.GetPixel(x, y).ToArgb()).ToArray();
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Looks only at the form's direct children, by control name.
            return (T)form.Controls[name];
        }
    }
}
