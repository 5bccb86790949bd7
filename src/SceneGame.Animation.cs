/*
 * Animates a set of bitmaps inside a PictureBox, sliding and stretching each one from a start
 * placement to an end placement. Placements are given as ratios of the box size, and scale is read
 * per bitmap index. All frame positions are computed up front with an easing step, and then each
 * frame is composited and pushed to the UI thread. When keepAnswer is set, the answer state in
 * question and answerInput can stop the playback, rewind it, or advance the current question.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace chopstickTraining
{
    public partial class SceneGame : Form
    {
        private void moveImage(PictureBox pic, List<int> queId, List<Bitmap> bit, List<double> startXRatio, List<double> startYRatio, List<double> endXRatio, List<double> endYRatio, List<double> startRotateY, List<double> endRotateY, List<double> rotateIncreaseH, bool keepAnswer)
        {
            // Per-bitmap frame tracks, indexed the same as bit; all the ratio lists and
            // rotateIncreaseH must have at least bit.Count entries.
            List<List<int>> allFrameX = new List<List<int>>();
            List<List<int>> allFrameY = new List<List<int>>();
            List<List<int>> allFrameH = new List<List<int>>();

            int totalFrames = 0;
            for (int i = 0; i < bit.Count; i++) {
                int startX = (int)(pic.Width * startXRatio[i]);
                int startY = (int)(pic.Height * startYRatio[i]);
                // Height comes from the box height times the per-index "_height" scale times the
                // rotate factor, so a factor between 0 and 1 squashes the image vertically.
                int startH = (int)(pic.Height * scale[i + "_height"] * startRotateY[i]);
                int endX = (int)(pic.Width * endXRatio[i]);
                int endY = (int)(pic.Height * endYRatio[i]);
                int endH = (int)(pic.Height * scale[i + "_height"] * endRotateY[i]);

                List<int> frameX = new List<int>();
                List<int> frameY = new List<int>();
                List<int> frameH = new List<int>();

                // Every track begins with the start placement, so each track has at least one
                // frame even when start equals end.
                frameX.Add(startX);
                frameY.Add(startY);
                frameH.Add(startH);

                while (startX != endX || startY != endY || startH != endH) {
                    // 高度按比例小幅增長
                    if (startH != endH) {
                        // The step is 15% of the remaining gap, never below rotateIncreaseH[i],
                        // and it is clamped so it never overshoots. For example, 200 toward 100
                        // with a minimum of 3 gives 185, then 173 (85×0.15 is 12.75, truncated to
                        // 12).
                        int increaseH = (int)Math.Abs((Math.Abs(startH) - Math.Abs(endH)) * 0.15);
                        if (increaseH <= rotateIncreaseH[i]) {
                            increaseH = (int)rotateIncreaseH[i];
                        }
                        if (startH >= endH) {
                            startH -= increaseH;
                            if (startH < endH) {
                                startH = endH;
                            }
                        }
                        else {
                            if (increaseH == 0) {
                                increaseH = 1;
                            }
                            startH += increaseH;
                            if (startH > endH) {
                                startH = endH;
                            }
                        }
                    }

                    // 水平方向逐步移動
                    if (startX != endX) {
                        // The step is 14% of the remaining gap with a floor of 5 pixels, which
                        // gives an ease-out. For example, 0 toward 100 gives 14, then 26 (86×0.14
                        // is 12.04, truncated to 12), and the last steps are 5-pixel moves clamped
                        // at 100.
                        int moveX = (int)Math.Abs((Math.Abs(startX) - Math.Abs(endX)) * 0.14);
                        if (moveX <= 5) { moveX = 5; }
                        if (startX >= endX) {
                            startX -= moveX;
                            if (startX < endX) {
                                startX = endX;
                            }
                        }
                        else {
                            if (moveX == 0) {
                                moveX = 1;
                            }
                            startX += moveX;
                            if (startX > endX) {
                                startX = endX;
                            }
                        }
                    }

                    // 垂直方向逐步移動
                    if (startY != endY) {
                        // Vertical easing is slower, at 8% with the same 5-pixel floor, so a
                        // vertical move usually needs more frames than a horizontal one.
                        int moveY = (int)Math.Abs((Math.Abs(startY) - Math.Abs(endY)) * 0.08);
                        if (moveY <= 5) { moveY = 5; }
                        if (startY >= endY) {
                            startY -= moveY;
                            if (startY < endY) {
                                startY = endY;
                            }
                        }
                        else {
                            startY += moveY;
                            if (startY > endY) {
                                startY = endY;
                            }
                        }
                    }

                    // 儲存每個影格的位置
                    frameX.Add(startX);
                    frameY.Add(startY);
                    frameH.Add(startH);
                }

                allFrameX.Add(frameX);
                allFrameY.Add(frameY);
                allFrameH.Add(frameH);

                // 取所有動畫中最長的影格數
                totalFrames = Math.Max(totalFrames, frameX.Count);
            }

            for (int curFrame = 0; curFrame < totalFrames; curFrame++) {
                // A new bitmap is built for every frame. Width is a fixed scaled width, while
                // height follows the eased track.
                var frame = new Bitmap(pic.Width, pic.Height);
                using (Graphics g = Graphics.FromImage(frame)) {
                    g.InterpolationMode = InterpolationMode.Low;
                    g.SmoothingMode = SmoothingMode.None;

                    for (int i = 0; i < bit.Count; i++) {
                        Bitmap overlay = bit[i];

                        // 計算縮放後的尺寸
                        if (curFrame < allFrameX[i].Count) {
                            g.DrawImage(overlay,
                            allFrameX[i][curFrame],
                            allFrameY[i][curFrame],
                            (int)(overlay.Width * scale[i + "_width"]),
                            allFrameH[i][curFrame]
                            );
                        }
                        else {
                            int lastCurFrame = allFrameX[i].Count - 1;
                            g.DrawImage(overlay,
                            allFrameX[i][lastCurFrame],
                            allFrameY[i][lastCurFrame],
                            (int)(overlay.Width * scale[i + "_width"]),
                            allFrameH[i][lastCurFrame]
                            );
                        }
                    }
                }

                // 強制在 UI 執行緒上更新畫面
                Invoke((MethodInvoker)delegate {
                    pic.Image = frame;
                    pic.Refresh();
                });

                // Roughly 15 ms per frame, on top of drawing time.
                Thread.Sleep(15);

                // 將錯誤答案留下
                if (keepAnswer == true) {
                    string ans1;
                    string ans2;
                    // The expected pair is taken from whichever question set is currently
                    // answering; question[1] is used when question[0] is not.
                    if (question[0].answering == true) {
                        ans1 = (string)question[0].answer1[question[0].curQue];
                        ans2 = (string)question[0].answer2[question[0].curQue];
                    }
                    else {
                        ans1 = (string)question[1].answer1[question[1].curQue];
                        ans2 = (string)question[1].answer2[question[1].curQue];
                    }

                    if (answerInput.Contains(ans1) && answerInput.Contains(ans2)) {
                        // Only on the final frame does the answering set move on to its next
                        // question, so the question advances once per completed animation.
                        if (curFrame >= totalFrames - 1) {
                            int ans = (question[1].answering == true) ? 1 : 0;
                            question[ans].curQue++;
                        }
                    }
                    else {
                        if (curFrame <= 0) {
                            break;
                        }
                        // Subtracting 2 and then letting the loop add 1 steps back one frame.
                        // While answerInput lacks either answer, the animation plays backward
                        // until frame 0 is drawn, and then the loop exits. Starting from frame 0
                        // in this state, it stops after the first frame.
                        curFrame -= 2;
                    }
                }
            }
        }
    }
}
