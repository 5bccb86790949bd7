using System.Windows.Forms;
using Xunit;

namespace chopstickTraining.Tests
{
    public class SceneGameTests
    {
        private static SceneGame start(int times, int queSeconds)
        {
            var form = new SceneGame("user7", "token7");
            form.Show();
            form.restart(times, queSeconds, 1);
            return form;
        }

        private static Control find(Form form, string name) { return form.Controls.Find(name, true)[0]; }

        private static void close(Form form)
        {
            form.Close();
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
    }
}
