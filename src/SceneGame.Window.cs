/*
 * Draws the game window's backdrop and sends the finished session's results to the server. The
 * backdrop is a wooden table, a hot plate and a grid of small plates drawn once into a bitmap that
 * becomes picMovie's background. The upload works out the time used from the remaining-time label
 * and posts it with the question limits and the finish and miss counts. The window also blocks
 * moving, minimizing, restoring and title-bar dragging, keeps itself maximized inside the screen's
 * working area, and only hides on close, after releasing picMovie's images.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Web;
using System.Net;
using Newtonsoft.Json;

using chopstickTraining.Properties;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Newtonsoft.Json.Linq;

namespace chopstickTraining
{
    public partial class SceneGame : Form
    {
        private Bitmap SetAlpha(Bitmap bmpIn, int alpha)
        {
            // Returns a new bitmap of the same size that the caller owns; bmpIn is only read.
            Bitmap bmpOut = new Bitmap(bmpIn.Width, bmpIn.Height);
            // The alpha value is scaled to 0..1 for the matrix, so 128 gives about 0.502 and every
            // pixel's opacity is roughly halved.
            float a = alpha / 255f;
            Rectangle r = new Rectangle(0, 0, bmpIn.Width, bmpIn.Height);

            //ColorMatrix is a 5x5 matrix:
            //
            //    RED   GREEN  BLUE  ALPHA  W
            // | 1,      0,    0,    0,     0 |  RED
            // | 0,      1,    0,    0,     0 |  GREEN
            // | 0,      0,    1,    0,     0 |  BLUE
            // | 0,      0,    0,    a,     0 |  ALPHA
            // | 0,      0,    0,    0,     1 |  W
            //
            // each row represents a filter effect ... 
            // row 1 is red, row 2 is green, row 3 is blue, row 4 is alpha and the fifth row is the translate row. 

            ColorMatrix matrix = new ColorMatrix(new float[][]{
                    new float[]{1, 0, 0, 0, 0},
                    new float[]{0, 1, 0, 0, 0},
                    new float[]{0, 0, 1, 0, 0},
                    new float[]{0, 0, 0, a, 0},
                    new float[]{0, 0, 0, 0, 1}});

            ImageAttributes attr = new ImageAttributes();
            // Applying the matrix through ImageAttributes during DrawImage changes alpha for the
            // whole image in one pass instead of pixel by pixel.
            attr.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            using (Graphics gfx = Graphics.FromImage(bmpOut))
               gfx.DrawImage(bmpIn, r, r.X, r.Y, r.Width, r.Height, GraphicsUnit.Pixel, attr);
            return bmpOut;
        }
        
        private void loadBackgroundImage(int noOfPlate)
        {
            //清除原先背景
            Bitmap bg = new Bitmap(picMovie.Width, picMovie.Height);
            
            // All drawing goes into the off-screen bitmap bg, so the control gets the finished
            // picture only once, at the end.
            using (System.Drawing.Graphics g = Graphics.FromImage(bg))
            {
                g.InterpolationMode = InterpolationMode.Low;
                
                //載入木桌
                Bitmap wood = global::chopstickTraining.Properties.Resources.table2;
                
                //載入飯堡
                Bitmap hot_plate = global::chopstickTraining.Properties.Resources.hot_plate;
                
                //載入碟
                Bitmap littlePlate = global::chopstickTraining.Properties.Resources.plate;
                
                //畫木桌
                g.DrawImage(wood,
                        (int)(bg.Width * 0),
                        (int)(bg.Height * 0.73),
                        (int)(wood.Width * 1.9),
                        (int)(wood.Height * 1.5));

                //畫飯堡
                g.DrawImage(hot_plate,
                        (int)(bg.Width * 0.25),
                        (int)(bg.Height * 0.73),
                        (int)(hot_plate.Width * 1.3),
                        (int)(hot_plate.Height * 1.4));

                //碟的初始排列
                double[] arrange = { 0.55, 0.68, 0.81 };

                // z is declared outside the loop because from i = 30 on it carries over between
                // iterations and only steps up every third plate.
                double x;
                int z = 0;
                
                // Each block of ten plates fills one column, moving up by z: plates 0-9 go in the
                // middle column (0.68), 10-19 on the right (0.81) and 20-29 on the left (0.55).
                for(int i = 0; i < noOfPlate; i++)
                {
                    if(i < 10)
                    {
                        x = arrange[1];
                        z = i;
                    }else if (i < 20)
                    {
                        x = arrange[2];
                        z = i % 10;
                    }
                    else if (i < 30)
                    {
                        x = arrange[0];
                        z = i % 20;
                    }
                    else 
                    {
                        // From the 31st plate on, plates go across all three columns in turn,
                        // left, middle, right, and start one level above the tallest column. For
                        // example, i = 30, 31 and 32 all use z = 10, and i = 33 begins z = 11 in
                        // the left column.
                        if(i == 30)
                        {
                            z = 10;
                        }else if(i % 3 == 0)
                        {
                            z++;
                        }
                        x = arrange[i % 3];
                    }

                    //畫碟
                    g.DrawImage(littlePlate,
                            (int)(bg.Width * x),
                            (int)(bg.Height * (0.82 - (z * 0.015))),
                            (int)(littlePlate.Width * 0.72),
                            (int)(littlePlate.Height * 0.75));
                }
            }
            
        
            // Invoke runs the assignment on the thread that owns picMovie, so this method can be
            // called from another thread.
            Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
            {
                picMovie.BackgroundImage = bg;
            }));
        }
        
        private void uploadResult()
        {
            string responseStr = "";
            
            try
            {
                //獲取用的總時間
                TimeSpan timeOfAll = new TimeSpan(0, limitAllQueTime, 0);
                // The label is read as "minutes:seconds". For example, with limitAllQueTime = 5
                // and the label at "03:20", exerciseTime is 5:00 - 3:20 = 100 seconds. A label in
                // any other format throws inside the try and ends in the error box.
                string[] remainingTimeStrs = labAllTLimit.Text.Split(':');
                
                int min = int.Parse(remainingTimeStrs[0]);
                int sec = int.Parse(remainingTimeStrs[1]);
                TimeSpan remainingTime = new TimeSpan(0, min, sec);
                
                //計算練習時間
                TimeSpan exerciseTime = timeOfAll - remainingTime;
                
                
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Common.apiUrl.ToLower() + "ews_chopstick/application");

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;charset=utf8";

                // ParseQueryString(string.Empty) gives a collection whose ToString builds the
                // URL-encoded "key=value&..." body that the form content type above expects.
                NameValueCollection nvc = HttpUtility.ParseQueryString(string.Empty);
                nvc.Add("method", "addExercise");
                nvc.Add("userId", userId);
                nvc.Add("totalQuestion", limitTimes.ToString());
                nvc.Add("totalSecond", (limitAllQueTime * 60).ToString()); //限制的總時間
                nvc.Add("everySecond", limitQueTime.ToString()); //每題做的時間
                nvc.Add("finish", labSuccessTimes.Text); //練習次數
                nvc.Add("miss", labMissing.Text);
                nvc.Add("duration", exerciseTime.TotalSeconds.ToString()); //練習的總時間
                nvc.Add("token", token);

                // The request is sent without reading back how much was written, so a null userId
                // or token is just added as an empty value.
                byte[] requestByte = Encoding.UTF8.GetBytes(nvc.ToString());

                using (Stream reqStream = request.GetRequestStream()) { reqStream.Write(requestByte, 0, requestByte.Length); }

                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) { responseStr = sr.ReadToEnd(); }
                }

                var reJSON = (JObject)JsonConvert.DeserializeObject(responseStr);

                // The response must be a JSON object. If the "status" key is missing,
                // Convert.ToBoolean(null) is false, so the upload is still reported as failed.
                bool status = Convert.ToBoolean(reJSON["status"]);
                if (!status) {  throw new Exception("addExercise, status is false"); }
            }
            catch (Exception ex)
            {
                // The raw response text is shown with the message, so a server reply that is not
                // JSON can be seen in the dialog.
                MessageBox.Show("網絡存取資料發生錯誤，請稍後再試。 \n\n錯誤碼:PR410\n錯誤信息:" + ex.Message + "\n variable:responseStr:" + responseStr, "發生錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }
        
        private void SceneGame_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Setting the three stop flags before hiding lets any code that checks them stop its
            // work while the form stays alive.
            bluetoothStop = true;
            timeStop = true;
            answerStop = true;

            Debug.Flush();
            
            Bitmap oldMovieImg = picMovie.Image as Bitmap;
            Image oldBG = picMovie.BackgroundImage;
            
            // The images are detached from picMovie before they are disposed, so the control never
            // paints a disposed bitmap.
            picMovie.Image = null;
            picMovie.BackgroundImage = null;
            
            if (oldMovieImg != null)
            {
                oldMovieImg.Dispose();
            }
            if (oldBG != null)
            {
                oldBG.Dispose();
            }
            // Cancelling the close keeps the form object, so it is only hidden and can be shown
            // again. picMovie's images have to be set again before it is shown, because they are
            // disposed here.
            e.Cancel = true;
            Visible = false;
        }

        protected override void WndProc(ref Message m)
        {
            //WM_SYSCOMMAND windows消息的一種，系統位置為	0x112
            //SC_MOVE ：移動
            //SC_MINIMIZE ：最小化
            //SC_RESTORE ：還原
            if (m.Msg == 0x112)      // WM_SYSCOMMAND
            {
                // The low four bits of a system command's wParam are masked off before it is
                // compared with SC_* values.
                int uMsg = m.WParam.ToInt32() & 0xFFF0;
                
                if (uMsg == 0xF010 //SC_MOVE 移動
                    || uMsg == 0xF020//SC_MINIMIZE 最小化 
                    || uMsg == 0xF120) //SC_RESTORE 還原
                {
                    // Swallowing these commands keeps the window fixed and maximized.
                    return;
                }
            }

            //WM_NCLBUTTONDOWN 於標題列按下 / WM_NCLBUTTONDBLCLK 標題列雙擊
            if (m.Msg == 0x00a1 && m.WParam.ToInt32() == 2 || m.Msg == 0x00a3)
            {
                return;
            }
            
            // All other messages, including closing, go to normal handling.
            base.WndProc(ref m);
        }


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // MaximizedBounds is set after base.OnLoad because it needs the form's Handle to find
            // its screen. Using WorkingArea keeps the maximized window from covering the taskbar.
            MaximizedBounds = Screen.FromHandle(this.Handle).WorkingArea;
            WindowState = FormWindowState.Maximized;
        }

        //雙倍緩衝
        private static void EnableDoubleBuffer(Control c)
        {
            // DoubleBuffered is protected on Control, so it is set through reflection. If the
            // property is not found, ?. makes this do nothing.
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(c, true, null);
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing is true, and base.Dispose always
            // runs.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
