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
		internal Question[] question; // questions.json の二問
		private Random rnd = new Random();
		private Bitmap[] foodStack = { Properties.Resources.meat };
		private Bitmap[] foodCookedStack = { Properties.Resources.meat_cooked };
		private Bitmap food;
		private Bitmap foodCooked;
		// 大きさ（0:手 1:食べ物）：幅は画像の倍率、高さはpicMovieの高さに対する割合
		private Dictionary<string, double> scale = new Dictionary<string, double> { { "0_width", 1 }, { "0_height", 0.38 }, { "1_width", 1 }, { "1_height", 0.05 } };
		private string answerInput = "";  // 箸から届いた最新のテキスト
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
			question = JsonConvert.DeserializeObject<Question[]>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "questions.json")));
		}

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

			int correctAnswer = 0;
			if (question[1].answering == true) { correctAnswer = 1; }

			int selectfood = rnd.Next(0,foodStack.Length);
			food = foodStack[0];
			foodCooked = foodCookedStack[0];
			var img = new List<Bitmap>();
			if (question[correctAnswer].meatCooked[question[correctAnswer].curQue] == true)
			{ img = new List<Bitmap> { Properties.Resources.hand_down, foodCooked }; }
			else
			{ img = new List<Bitmap> { Properties.Resources.hand_down, food }; }


			var imgIndex = new List<int> { 0, 1 };

			// 座標・回転のリストを作る（手・食べ物）
			var x1 = new List<double>();
			x1.Add(question[correctAnswer].handX[question[correctAnswer].curQue]);
			x1.Add(question[correctAnswer].meatX[question[correctAnswer].curQue]);

			var y1 = new List<double>();
			y1.Add(question[correctAnswer].handY[question[correctAnswer].curQue]);
			y1.Add(question[correctAnswer].meatY[question[correctAnswer].curQue]);

			var r1 = new List<double>();
			r1.Add(question[correctAnswer].handR[question[correctAnswer].curQue]);
			r1.Add(question[correctAnswer].meatR[question[correctAnswer].curQue]);

			var rSpeed = new List<double>();
			rSpeed.Add(question[correctAnswer].handRSpeed[question[correctAnswer].curQue]);
			rSpeed.Add(question[correctAnswer].meatRSpeed[question[correctAnswer].curQue]);


			moveImage(picMovie, imgIndex, img, x1, y1, x1, y1, r1, r1, rSpeed, false);


			picCorrect.Visible = false;
			picMiss.Visible = false;
			bluetoothStop = false;
			timeStop = false;
			answerStop = false;
		}
	}
}
