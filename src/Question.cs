/*
 * Plain data holder with public fields and no logic; the hand and meat arrays run in parallel, one
 * entry per position.
 */
using System.Collections;

namespace chopstickTraining
{
    // 問題：位置ごとに手と肉の座標（picMovieの大きさに対する割合）・高さの倍率（1 正, -1 反転）・その最小変化量、
    // ステップごとに次の位置へ進むために押さえるセンサー二つ（answer1, answer2）
    public class Question
    {
        public string name;
        public string step;
        public bool answering;
        public int curQue;
        public bool[] meatCooked;
        public double[] handX;
        public double[] handY;
        public double[] handR;
        public double[] handRSpeed;
        public double[] meatX;
        public double[] meatY;
        public double[] meatR;
        public double[] meatRSpeed;
        /// <summary>
        /// Untyped lists, so each item must be cast when it is read.
        /// </summary>
        public ArrayList answer1;
        public ArrayList answer2;
    }
}
