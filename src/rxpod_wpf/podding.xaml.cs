/*
 * Signature page for the current delivery session. Clear wipes the ink, and Cancel drops the
 * session through backend.goHome without touching the database. Submit records delivery for every
 * script in backend.scripts: a drawn signature is rendered to a PNG and stored as base64 in the
 * pod column, and when a signature is optional and none is drawn, NOPOD is stored. The
 * POD/Required and POD/Complexity settings decide whether a signature is needed and how many
 * points it must have.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.IO;
using MySql.Data.MySqlClient;

namespace rxpod_wpf
{
    /// <summary>
    /// Interaction logic for podding.xaml
    /// </summary>
    public partial class podding : Page
    {
        public podding()
        {
            InitializeComponent();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            inkPOD.Strokes.Clear();
        }
        /// <summary>
        /// Total stylus points over all strokes, used as the signature's complexity: strokes of 30
        /// and 45 points give 75.
        /// </summary>
        private int pointCount(StrokeCollection strokes){
            int count = 0;
            if (strokes.Count > 0)
            {
                for (int i = 0; i < strokes.Count; i++)
                {
                    count += strokes[i].StylusPoints.Count;
                }
            }
            return count;
        }
        
        private void inkPOD_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            backend.goHome();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Find out if the POD process is mandatory or optional
            XMLsettings.Settings settings = new XMLsettings.Settings();
            // Required mode needs more points than POD/Complexity, which defaults to 1, so a
            // single dot is refused; optional mode accepts any ink or none.
            if (settings.GetSetting("POD/Required", "") == "Yes")
            {
                if (pointCount(inkPOD.Strokes) > Convert.ToInt32(settings.GetSetting("POD/Complexity", "1")))
                {
                    // Measures the canvas at the window's size and renders it into a bitmap of the
                    // window's width and height at 96 DPI.
                    Size size = new Size(backend.mwref.Width, backend.mwref.Height);
                    inkPOD.Measure(size);
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)backend.mwref.Width, (int)backend.mwref.Height, 96.0, 96.0, PixelFormats.Pbgra32);
                    bmp.Render(inkPOD);
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bmp));
                    // The PNG bytes are copied out of the memory stream and base64-encoded so the
                    // image can go into the text of the update statement.
                    MemoryStream ms = new MemoryStream();
                    encoder.Save(ms);
                    byte[] arrImg = new byte[ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(arrImg, 0, Convert.ToInt32(ms.Length));
                    ms.Close();
                    string base64 = Convert.ToBase64String(arrImg);
                    // Each script gets binid 7 and a delivery time; outstanding then reads the
                    // patient before goHome clears it.
                    foreach (int script in backend.scripts)
                    {
                        base_functions.runQuery(string.Format(@"UPDATE `scriptList` SET `binid` = '7', `date_delivered` = NOW(), `pod` = '{0}' WHERE `script_id` = '{1}'", base64, script), backend.zone);
                    }
                    backend.outstanding();
                    backend.goHome();
                }
                else
                {
                    // A signature that fails the complexity check leaves the page and session as
                    // they are, so the customer can sign again.
                    backend.errorBox("Signature does not meet requirements", 4);
                }
            }
            else
            {
                if (pointCount(inkPOD.Strokes) > 0)
                {
                    Size size = new Size(backend.mwref.Width, backend.mwref.Height);
                    inkPOD.Measure(size);
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)backend.mwref.Width, (int)backend.mwref.Height, 96.0, 96.0, PixelFormats.Pbgra32);
                    bmp.Render(inkPOD);
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bmp));
                    MemoryStream ms = new MemoryStream();
                    encoder.Save(ms);
                    byte[] arrImg = new byte[ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(arrImg, 0, Convert.ToInt32(ms.Length));
                    ms.Close();
                    string base64 = Convert.ToBase64String(arrImg);
                    foreach (int script in backend.scripts)
                    {
                        base_functions.runQuery(string.Format(@"UPDATE `scriptList` SET `binid` = '7', `date_delivered` = NOW(), `pod` = '{0}' WHERE `script_id` = '{1}'", base64, script), backend.zone);
                    }
                    backend.outstanding();
                    backend.goHome();
                }
                else
                {
                    // With no ink in optional mode, NOPOD is recorded instead of an image.
                    foreach (int script in backend.scripts)
                    {
                        base_functions.runQuery(string.Format(@"UPDATE `scriptList` SET `binid` = '7', `date_delivered` = NOW(), `pod` = 'NOPOD' WHERE `script_id` = '{0}'", script), backend.zone);
                    }
                    backend.outstanding();
                    backend.goHome();
                }
            }
        }
    }
}
