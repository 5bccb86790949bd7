/*
 * Each test opens a loopback listener on a free port for the Bluetooth client, writes sensor lines
 * as the device, pumps the message loop until SceneGame's labels or question fields change, then
 * closes the form; the upload test also plays the server at Common.apiUrl.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Xunit;

namespace chopstickTraining.Tests
{
    // The test plays the chopsticks: the Bluetooth stand-in connects to a TcpListener named in BLUETOOTH_STANDIN_PORT.
    public class SceneGameTests
    {
        /// <summary>
        /// The socket accepted in start; send writes to it and close shuts it, so start must run
        /// first.
        /// </summary>
        private TcpClient device;

        private SceneGame start(int times, int queSeconds)
        {
            // Port 0 lets the OS pick a free port, which is published in the environment variable
            // before the form is built.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            var form = new SceneGame("user7", "token7");
            // This blocks until the form has connected, which must happen without Show or any
            // message pumping.
            device = listener.AcceptTcpClient();
            listener.Stop();
            form.Show();
            // The last argument is the total minutes: 1 gives the 1:00 checked in the first test.
            form.restart(times, queSeconds, 1);
            return form;
        }

        /// <summary>
        /// Searches nested controls by Name; a name with no match throws IndexOutOfRangeException.
        /// </summary>
        private static Control find(Form form, string name) { return form.Controls.Find(name, true)[0]; }

        private void send(string sensors)
        {
            // One newline-ended ASCII line per reading, such as A1 B2.
            byte[] bytes = Encoding.ASCII.GetBytes(sensors + "\n");
            device.GetStream().Write(bytes, 0, bytes.Length);
        }

        private static void waitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            // DoEvents lets the form's timers and handlers run on this thread, and the final
            // assert fails the test after ten seconds.
            while (!condition() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
            Assert.True(condition());
        }

        private void close(Form form)
        {
            // The first test shows that this hides the form rather than disposing it.
            form.Close();
            device.Close();
        }

        [Fact]
        public void RestartShowsTheFirstQuestionAndClosingHidesTheForm()
        {
            SceneGame form = start(5, 20);
            Assert.Equal("翻肉", find(form, "labQuestionName").Text);
            Assert.Contains("A1", find(form, "labQuestionStep").Text);
            Assert.Equal("20", find(form, "labQueTLimit").Text);
            Assert.Equal("5", find(form, "labTotalTimes").Text);
            Assert.Equal("1:00", find(form, "labAllTLimit").Text);
            Assert.Equal("0", find(form, "labSuccessTimes").Text);
            Assert.Equal("0", find(form, "labMissing").Text);
            var picMovie = (PictureBox)find(form, "picMovie");
            Assert.NotNull(picMovie.Image);
            Assert.NotNull(picMovie.BackgroundImage);
            Assert.False(find(form, "picCorrect").Visible);

            close(form);
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
        }

        [Fact]
        public void WrongPairDoesNothingAndRightPairsAnswerTheQuestion()
        {
            SceneGame form = start(5, 20);
            send("A1 B3");
            // 800 ms gives the wrong pair time to be handled before checking that nothing
            // advanced.
            DateTime later = DateTime.Now.AddMilliseconds(800);
            waitFor(() => DateTime.Now > later);
            Assert.Equal(0, form.question[0].curQue);

            send("A1 B2");
            // A1 B2 moves step 0 to curQue 1, then A3 B4 completes the question, scoring one
            // success and presenting the second question with a fresh 20 s limit.
            waitFor(() => form.question[0].curQue == 1);
            send("A3 B4");
            waitFor(() => find(form, "labQuestionName").Text == "夾肉到碟");
            Assert.Equal("1", find(form, "labSuccessTimes").Text);
            Assert.Equal("0", find(form, "labMissing").Text);
            Assert.True(find(form, "picCorrect").Visible);
            Assert.True(form.question[1].answering);
            Assert.False(form.question[0].answering);
            Assert.Equal(0, form.question[1].curQue);
            Assert.Equal("20", find(form, "labQueTLimit").Text);
            close(form);
        }

        [Fact]
        public void QuestionLeftAloneIsMissedAndTheOtherComes()
        {
            // With a one-second limit and no input, the first question times out and counts one
            // miss before the second appears.
            SceneGame form = start(5, 1);
            waitFor(() => find(form, "labQuestionName").Text == "夾肉到碟");
            Assert.Equal("1", find(form, "labMissing").Text);
            Assert.Equal("0", find(form, "labSuccessTimes").Text);
            Assert.True(find(form, "picMiss").Visible);
            Assert.False(find(form, "picCorrect").Visible);
            close(form);
        }

        [Fact]
        public async Task FinishedSessionIsPostedToTheServer()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Common.apiUrl = "http://127.0.0.1:" + port + "/";
            // The request is pending before the session starts, so the upload is caught whenever
            // it arrives.
            var request = server.GetContextAsync();

            // With one question, answering it ends the session and triggers the upload.
            SceneGame form = start(1, 20);
            send("A1 B2");
            waitFor(() => form.question[0].curQue == 1);
            send("A3 B4");
            waitFor(() => request.IsCompleted);

            HttpListenerContext context = await request;
            Assert.Equal("/ews_chopstick/application", context.Request.Url.AbsolutePath);
            var posted = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            byte[] answer = Encoding.UTF8.GetBytes("{\"status\":true}");
            // Replies with status true before stopping the listener.
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
            server.Stop();

            Assert.Equal("addExercise", posted["method"]);
            Assert.Equal("user7", posted["userId"]);
            Assert.Equal("token7", posted["token"]);
            Assert.Equal("1", posted["totalQuestion"]);
            Assert.Equal("1", posted["finish"]);
            Assert.Equal("0", posted["miss"]);
            // After the upload, the name label is back on the first question.
            Assert.Equal("翻肉", find(form, "labQuestionName").Text);
            close(form);
        }
    }
}
