/*
 * Builds the game form from the first two arguments, restarts it with the other three once it is
 * shown, and exits when it is hidden.
 */
using System;
using System.Windows.Forms;

namespace chopstickTraining
{
    static class Program
    {
        // chopstickTraining.exe USERID TOKEN TIMES QUESECONDS ALLMINUTES
        // 使用者與 token 由呼叫者交給本程式（登入不屬於本程式）
        [STAThread]
        static void Main(string[] args)
        {
            // Too few arguments throw here, while non-numeric counts throw only when Shown fires.
            SceneGame form = new SceneGame(args[0], args[1]);
            form.Shown += delegate { form.restart(int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4])); };
            // SceneGame_FormClosing は閉じずに隠すので、隠れたら終わる
            form.VisibleChanged += delegate { if (!form.Visible) { Environment.Exit(0); } };
            Application.Run(form);
        }
    }
}
