/*
 * A Windows Forms window loads a picture from disk, shows it, lets a slider scale its brightness,
 * and saves the result. originalImage holds the loaded picture unchanged. Each slider move
 * disposes the previous modifiedImage and rebuilds it from originalImage, so changes never stack.
 * Saving writes modifiedImage, which right after a load is a plain clone of the original. At
 * construction, two labels start fade animations that run alongside the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace SELVODEX
{
    public class Form1 : Form
    {
        private Bitmap originalImage;
        private Bitmap modifiedImage;
        private IContainer components;
        private Button btnLoadImage;
        private PictureBox pictureBox;
        private TrackBar trackBarBrightness;
        private Button btnSaveImage;
        private Label label1;
        private Label label2;

        public Form1()
        {
            // Must run first, because the fade calls and slider setup below use controls it
            // creates.
            InitializeComponent();
            // Each fade returns at its first await, so the constructor goes on while both
            // animations run interleaved.
            FadeLabel1();
            FadeLabel2();
            // The range -100..100 becomes a factor of 0 to 2 in the scroll handler.
            trackBarBrightness.Minimum = -100;
            trackBarBrightness.Maximum = 100;
            trackBarBrightness.Value = 0;
            trackBarBrightness.TickFrequency = 10;
        }

        private void btnLoadImage_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Reads the file into memory, so it is not held open and can be saved over.
                Bitmap loaded = new Bitmap(new MemoryStream(File.ReadAllBytes(openFileDialog.FileName)));
                // The previous pair is released before the new bitmap takes its place.
                originalImage?.Dispose();
                modifiedImage?.Dispose();
                originalImage = loaded;
                pictureBox.Image = originalImage;
                // A clone gives the save button something to write before the slider is ever
                // moved.
                modifiedImage = (Bitmap)originalImage.Clone();
            }
        }

        private void trackBarBrightness_Scroll(object sender, EventArgs e)
        {
            if (originalImage == null)
                return;

            // For example, a value of 50 gives 0.5, so each channel is multiplied by 1.5. A value
            // of -100 gives 0, which makes the picture black.
            float brightness = trackBarBrightness.Value / 100.0f;
            modifiedImage?.Dispose();
            modifiedImage = AdjustBrightness(originalImage, brightness);
            pictureBox.Image = modifiedImage;
        }

        private Bitmap AdjustBrightness(Bitmap image, float brightness)
        {
            // Works on a 32-bit copy, which SetPixel takes even when the source is a palette picture,
            // so the source bitmap stays unchanged for later slider moves.
            Bitmap tempBitmap = new Bitmap(image);

            // GetPixel and SetPixel are called once per pixel, so each slider move costs time in
            // proportion to the picture's area.
            for (int x = 0; x < tempBitmap.Width; x++)
            {
                for (int y = 0; y < tempBitmap.Height; y++)
                {
                    Color originalColor = tempBitmap.GetPixel(x, y);
                    // The cast truncates, then the result is clamped to 0..255. With R=200 and
                    // brightness 0.5 the product is 300, stored as 255. With brightness -0.5 it is
                    // 100.
                    int r = Math.Min(Math.Max((int)(originalColor.R * (1 + brightness)), 0), 255);
                    int g = Math.Min(Math.Max((int)(originalColor.G * (1 + brightness)), 0), 255);
                    int b = Math.Min(Math.Max((int)(originalColor.B * (1 + brightness)), 0), 255);

                    // The three-argument FromArgb sets alpha to 255, so any transparency in the
                    // source becomes opaque.
                    tempBitmap.SetPixel(x, y, Color.FromArgb(r, g, b));
                }
            }

            return tempBitmap;
        }

        private void btnSaveImage_Click(object sender, EventArgs e)
        {
            if (modifiedImage == null)
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "JPEG Image|*.jpg|PNG Image|*.png|Bitmap Image|*.bmp";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Writes the format that the name's extension says: .png PNG, .bmp BMP, else JPEG.
                string extension = Path.GetExtension(saveFileDialog.FileName).ToLowerInvariant();
                ImageFormat format = extension == ".png" ? ImageFormat.Png : extension == ".bmp" ? ImageFormat.Bmp : ImageFormat.Jpeg;
                modifiedImage.Save(saveFileDialog.FileName, format);
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }


        /// <summary>
        /// The label starts fully transparent. It then steps from (240,240,240) down to (1,1,1),
        /// 240 steps that end with the byte at 0. After a second's pause it climbs back through 241
        /// steps. Finally it is made transparent again.
        /// </summary>
        private async void FadeLabel1()
        {
            label1.ForeColor = Color.FromArgb(0, 240, 240, 240);
            label1.Text = "HALVORSEN";
            byte r1 = 240;
            byte g1 = 240;
            byte b1 = 240;
            while (r1 >= 1 & g1 >= 1 & b1 >= 1)
            {
                label1.ForeColor = Color.FromArgb(r1, g1, b1);
                r1--;
                g1--;
                b1--;
                await Task.Delay(1);
            }
            await Task.Delay(1000);
            b1 = 0;
            g1 = 0;
            r1 = 0;
            // The loop stops when the bytes reach 241, so they never wrap past 255.
            while (b1 <= 240 & g1 <= 240 & r1 <= 240)
            {
                // All three channels are equal, so the swapped argument order has no effect.
                label1.ForeColor = Color.FromArgb(b1, g1, r1);
                b1++;
                g1++;
                r1++;
                await Task.Delay(1);
            }
            label1.ForeColor = Color.FromArgb(0, 240, 240, 240);
        }


        /// <summary>
        /// Same animation as FadeLabel1, applied to label2 with its own text.
        /// </summary>
        private async void FadeLabel2()
        {
            label2.ForeColor = Color.FromArgb(0, 240, 240, 240);
            label2.Text = "TOMAS";
            byte r1 = 240;
            byte g1 = 240;
            byte b1 = 240;
            while (r1 >= 1 & g1 >= 1 & b1 >= 1)
            {
                label2.ForeColor = Color.FromArgb(r1, g1, b1);
                r1--;
                g1--;
                b1--;
                await Task.Delay(1);
            }
            await Task.Delay(1000);
            b1 = 0;
            g1 = 0;
            r1 = 0;
            while (b1 <= 240 & g1 <= 240 & r1 <= 240)
            {
                label2.ForeColor = Color.FromArgb(b1, g1, r1);
                b1++;
                g1++;
                r1++;
                await Task.Delay(1);
            }
            label2.ForeColor = Color.FromArgb(0, 240, 240, 240);
        }

        /// <summary>
        /// Wires the Click and Scroll handlers and lays out the fixed-size window.
        /// </summary>
        private void InitializeComponent()
        {
            btnLoadImage = new Button();
            pictureBox = new PictureBox();
            trackBarBrightness = new TrackBar();
            btnSaveImage = new Button();
            label1 = new Label();
            label2 = new Label();
            ((ISupportInitialize)pictureBox).BeginInit();
            ((ISupportInitialize)trackBarBrightness).BeginInit();
            SuspendLayout();
            // 
            // btnLoadImage
            // 
            btnLoadImage.BackColor = SystemColors.ControlLight;
            btnLoadImage.Cursor = Cursors.Hand;
            btnLoadImage.FlatAppearance.BorderSize = 0;
            btnLoadImage.FlatStyle = FlatStyle.Flat;
            btnLoadImage.Location = new Point(12, 326);
            btnLoadImage.Name = "btnLoadImage";
            btnLoadImage.Size = new Size(75, 23);
            btnLoadImage.TabIndex = 0;
            btnLoadImage.Text = "Загрузить";
            btnLoadImage.UseVisualStyleBackColor = false;
            btnLoadImage.Click += btnLoadImage_Click;
            // 
            // pictureBox
            // 
            pictureBox.Location = new Point(12, 12);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size(760, 286);
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox.TabIndex = 1;
            pictureBox.TabStop = false;
            // 
            // trackBarBrightness
            // 
            trackBarBrightness.Cursor = Cursors.Arrow;
            trackBarBrightness.Location = new Point(93, 304);
            trackBarBrightness.Name = "trackBarBrightness";
            trackBarBrightness.Size = new Size(598, 45);
            trackBarBrightness.TabIndex = 2;
            trackBarBrightness.Scroll += trackBarBrightness_Scroll;
            // 
            // btnSaveImage
            // 
            btnSaveImage.BackColor = SystemColors.ControlLight;
            btnSaveImage.Cursor = Cursors.Hand;
            btnSaveImage.FlatAppearance.BorderSize = 0;
            btnSaveImage.FlatStyle = FlatStyle.Flat;
            btnSaveImage.Location = new Point(697, 326);
            btnSaveImage.Name = "btnSaveImage";
            btnSaveImage.Size = new Size(75, 23);
            btnSaveImage.TabIndex = 3;
            btnSaveImage.Text = "Сохранить";
            btnSaveImage.UseVisualStyleBackColor = false;
            btnSaveImage.Click += btnSaveImage_Click;
            // 
            // label1
            // 
            label1.Cursor = Cursors.Arrow;
            label1.Location = new Point(12, 304);
            label1.Name = "label1";
            label1.Size = new Size(80, 13);
            label1.TabIndex = 4;
            // 
            // label2
            // 
            label2.Cursor = Cursors.Arrow;
            label2.Location = new Point(704, 304);
            label2.Name = "label2";
            label2.Size = new Size(59, 13);
            label2.TabIndex = 5;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 361);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(btnSaveImage);
            Controls.Add(trackBarBrightness);
            Controls.Add(pictureBox);
            Controls.Add(btnLoadImage);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Обработчик цифровых изображений";
            ((ISupportInitialize)pictureBox).EndInit();
            ((ISupportInitialize)trackBarBrightness).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
