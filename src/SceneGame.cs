/*
 * Runs a chopstick training game form. A background thread reads sensor names sent from the
 * chopsticks over Bluetooth serial into a shared string. restart resets the labels and the two
 * questions loaded from questions.json, draws the starting position, then starts an answer thread
 * and a countdown thread. The answer thread checks the latest text against the current step's two
 * expected sensor names and advances the hand and food animation. It counts a success at the last
 * step or a miss when the per-question time reaches zero, alternates between the two questions,
 * and calls uploadResult once the answer count or total time runs out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using System.IO;                        // データを読み書きするのに使用
using System.Diagnostics;               // Process.Startを使用するために必要
using System.Text;                      // ASCII エンコーディングを使用するため
using System.Net;                       // HTTP通信
using InTheHand.Net.Sockets;            // Bluetooth
using InTheHand.Net.Bluetooth;          // Bluetooth
using InTheHand.Net;                    // Bluetooth
using System.Collections;               // ArrayList使用時に必要
using System.Threading;                 // スレッド使用時に必要
using System.Text.RegularExpressions;   // 正規表現を使用する際に必要
using System.Security.Cryptography.X509Certificates;
using System.Reflection.Emit;
using System.Data.Common;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;

namespace chopstickTraining
{
    public partial class SceneGame : Form
	{
		private int limitTimes;       // 終了までの回答数
		private int limitQueTime;     // 1問あたりの時間制限（秒）
		private int limitAllQueTime;  // 全体の時間制限（分）
		/// <summary>
		/// Only indexes 0 and 1 are used; the entry whose answering flag is true is the question
		/// being played.
		/// </summary>
		internal Question[] question; // questions.json の二問
		private Random rnd = new Random();
		private Bitmap[] foodStack = { Properties.Resources.meat };
		private Bitmap[] foodCookedStack = { Properties.Resources.meat_cooked };
		private Bitmap food;
		private Bitmap foodCooked;
		// 大きさ（0:手 1:食べ物）：幅は画像の倍率、高さはpicMovieの高さに対する割合
		private Dictionary<string, double> scale = new Dictionary<string, double> { { "0_width", 1 }, { "0_height", 0.38 }, { "1_width", 1 }, { "1_height", 0.05 } };
		/// <summary>
		/// Written by the Bluetooth thread and read by the answer thread; it holds only the most
		/// recent read, not an accumulated history.
		/// </summary>
		private string answerInput = "";  // 箸から届いた最新のテキスト
		/// <summary>
		/// All three flags start true, so nothing is processed until restart clears them;
		/// answerLoop sets them back to true when the game ends.
		/// </summary>
		private bool bluetoothStop = true;
		private bool timeStop = true;
		private bool answerStop = true;
		private string userId;
		private string token;

		public SceneGame(string userId, string token)
		{
			InitializeComponent();
			EnableDoubleBuffer(picMovie);
			this.userId = userId;
			this.token = token;
			// The file must hold at least two questions, because indexes 0 and 1 are accessed
			// directly.
			question = JsonConvert.DeserializeObject<Question[]>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "questions.json")));
			// The reader starts before any game; while bluetoothStop is true, incoming data is
			// read and discarded.
			new Thread(receiveBluetooth) { IsBackground = true }.Start();
		}

		// 箸から触れているセンサー名（例 "A1 B2"）を受け取る
		private void receiveBluetooth()
		{
			try
			{
				BluetoothClient client = new BluetoothClient();
				client.Connect(new BluetoothEndPoint(BluetoothAddress.Parse(Common.bluetoothAddress), BluetoothService.SerialPort));
				Stream stream = client.GetStream();
				byte[] buffer = new byte[256];
				int length;
				// Read returning 0 means the stream closed and the thread ends; connection or read
				// exceptions are shown in a message box instead.
				while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					// Each chunk replaces the previous text, for example "A1 B2" overwrites "A1".
					if (!bluetoothStop) { answerInput = Encoding.ASCII.GetString(buffer, 0, length); }
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("藍牙連線發生錯誤，請確認筷子已開啟。\n\n錯誤信息:" + ex.Message, "發生錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		// 回答中の問題のステップの答えが押さえられている間、次の位置へ動かす
		private void answerLoop()
		{
			while (!answerStop)
			{
				// Question 1 is current only while its answering flag is set; otherwise question 0
				// is used.
				Question q = question[question[1].answering ? 1 : 0];
				// This is a substring test, so both expected names must appear in the same latest
				// chunk; with answer1 "A1", answer2 "B2" and input "A1 B2", the step advances.
				if (answerInput.Contains((string)q.answer1[q.curQue]) && answerInput.Contains((string)q.answer2[q.curQue]))
				{
					moveStep(q, q.curQue, q.curQue + 1, true);
				}
				// With handX of length 4, the question counts as correct once curQue reaches 3.
				bool correct = q.curQue == q.handX.Length - 1;
				bool finished = correct || labQueTLimit.Text == "0";
				if (finished)
				{
					var count = correct ? labSuccessTimes : labMissing;
					Invoke((MethodInvoker)delegate
					{
						count.Text = (int.Parse(count.Text) + 1).ToString();
						picCorrect.Visible = correct;
						picMiss.Visible = !correct;
					});
					// The background index is the new success count plus one, read after the
					// Invoke above has updated the label.
					if (correct) { loadBackgroundImage(int.Parse(labSuccessTimes.Text) + 1); }
				}
				// The game ends when successes plus misses reach limitTimes or the total clock
				// shows "0:00"; setting all three flags stops this loop and the countdown.
				if (int.Parse(labSuccessTimes.Text) + int.Parse(labMissing.Text) >= limitTimes || labAllTLimit.Text == "0:00")
				{
					bluetoothStop = true;
					timeStop = true;
					answerStop = true;
					uploadResult();
				}
				else if (finished)
				{
					// もう一つの問題へ
					q.answering = false;
					// Reference comparison toggles to the other of the two questions.
					q = question[question[0] == q ? 1 : 0];
					q.answering = true;
					q.curQue = 0;
					Invoke((MethodInvoker)delegate
					{
						labQuestionName.Text = q.name;
						labQuestionStep.Text = q.step;
						labQueTLimit.Text = limitQueTime.ToString();
					});
					// Moving from step 0 to step 0 with keepAnswer false draws the new question's
					// start position.
					moveStep(q, 0, 0, false);
				}
				Thread.Sleep(15);
			}
		}

		// 手と食べ物を位置 from から位置 to へ動かす
		private void moveStep(Question q, int from, int to, bool keepAnswer)
		{
			// Whether the food is drawn cooked depends on the target step's meatCooked flag.
			var img = new List<Bitmap> { Properties.Resources.hand_down, q.meatCooked[to] ? foodCooked : food };
			// In each list, entry 0 is the hand and entry 1 is the food; rotation speed comes from
			// the starting step.
			moveImage(picMovie, new List<int> { 0, 1 }, img,
				new List<double> { q.handX[from], q.meatX[from] }, new List<double> { q.handY[from], q.meatY[from] },
				new List<double> { q.handX[to], q.meatX[to] }, new List<double> { q.handY[to], q.meatY[to] },
				new List<double> { q.handR[from], q.meatR[from] }, new List<double> { q.handR[to], q.meatR[to] },
				new List<double> { q.handRSpeed[from], q.meatRSpeed[from] }, keepAnswer);
		}

		// 1秒ごとに残り時間を減らす
		private void countDown()
		{
			while (!timeStop)
			{
				Thread.Sleep(1000);
				// Rechecking after the sleep avoids one extra tick after the game has stopped.
				if (timeStop) { break; }
				Invoke((MethodInvoker)delegate
				{
					int queTime = int.Parse(labQueTLimit.Text);
					if (queTime > 0) { labQueTLimit.Text = (queTime - 1).ToString(); }
					string[] allTime = labAllTLimit.Text.Split(':');
					// "m:ss" is converted to seconds minus one, so "2:00" becomes 119 and displays
					// as "1:59"; at "0:00" the result is -1 and is skipped.
					int allSeconds = int.Parse(allTime[0]) * 60 + int.Parse(allTime[1]) - 1;
					if (allSeconds >= 0) { labAllTLimit.Text = allSeconds / 60 + ":" + (allSeconds % 60).ToString("00"); }
				});
			}
		}

		/// <summary>
		/// Sets every label before clearing the stop flags, because the threads started at the end
		/// read these labels immediately.
		/// </summary>
		public void restart(int limitTimes, int limitQueTime, int limitAllQueTime){
			loadBackgroundImage(1);

			this.limitTimes = limitTimes;
			this.limitQueTime = limitQueTime;
			this.limitAllQueTime = limitAllQueTime;

			labQueTLimit.Text = limitQueTime.ToString();// 1問あたりの時間制限
			labTotalTimes.Text = limitTimes.ToString();// 終了までの回答数
			labAllTLimit.Text = limitAllQueTime.ToString() + ":00";// 全体の時間制限
			labSuccessTimes.Text = "0";// 現在の正答数
			labMissing.Text = "0";     // 誤答数

			// Question 0 is always the first one answered, so the branch below always shows its
			// texts.
			question[0].answering = true;
			question[0].curQue = 0;
			question[1].answering = false;
			question[1].curQue = 0;

			if (question[0].answering == true)
			{
				labQuestionName.Text = question[0].name;
				labQuestionStep.Text = question[0].step;
			}
			else
			{
				labQuestionName.Text = question[1].name;
				labQuestionStep.Text = question[1].step;
			}

			int answeringIndex = 0;
			if (question[1].answering == true) { answeringIndex = 1; }

			int selectfood = rnd.Next(0,foodStack.Length);
			food = foodStack[0];
			foodCooked = foodCookedStack[0];
			List<Bitmap> img;
			if (question[answeringIndex].meatCooked[question[answeringIndex].curQue] == true)
			{ img = new List<Bitmap> { Properties.Resources.hand_down, foodCooked }; }
			else
			{ img = new List<Bitmap> { Properties.Resources.hand_down, food }; }


			var imgIndex = new List<int> { 0, 1 };

			// 座標・回転のリストを作る（手・食べ物）
			var x1 = new List<double>();
			x1.Add(question[answeringIndex].handX[question[answeringIndex].curQue]);
			x1.Add(question[answeringIndex].meatX[question[answeringIndex].curQue]);

			var y1 = new List<double>();
			y1.Add(question[answeringIndex].handY[question[answeringIndex].curQue]);
			y1.Add(question[answeringIndex].meatY[question[answeringIndex].curQue]);

			var r1 = new List<double>();
			r1.Add(question[answeringIndex].handR[question[answeringIndex].curQue]);
			r1.Add(question[answeringIndex].meatR[question[answeringIndex].curQue]);

			var rSpeed = new List<double>();
			rSpeed.Add(question[answeringIndex].handRSpeed[question[answeringIndex].curQue]);
			rSpeed.Add(question[answeringIndex].meatRSpeed[question[answeringIndex].curQue]);


			// The same lists are passed as start and end, so the hand and food are drawn at step 0
			// without moving.
			moveImage(picMovie, imgIndex, img, x1, y1, x1, y1, r1, r1, rSpeed, false);


			picCorrect.Visible = false;
			picMiss.Visible = false;
			// Flags are cleared before the threads start, because both loops exit at once if their
			// flag is still true.
			bluetoothStop = false;
			timeStop = false;
			answerStop = false;
			new Thread(answerLoop) { IsBackground = true }.Start();
			new Thread(countDown) { IsBackground = true }.Start();
		}
	}
}
