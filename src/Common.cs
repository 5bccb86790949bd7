/*
 * Loads both settings from the assembly's own config file the first time the class is used.
 */
using System.Configuration;

namespace chopstickTraining
{
    public static class Common
    {
        // App.config (chopstickTraining.exe.config) の appSettings
        private static readonly KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(typeof(Common).Assembly.Location).AppSettings.Settings;

        /// <summary>
        /// Writable, so tests can point it at a local listener.
        /// </summary>
        public static string apiUrl = settings["apiUrl"].Value;                     // 訓練サーバー（/ で終わる）
        public static string bluetoothAddress = settings["bluetoothAddress"].Value; // 箸のBluetoothアドレス
    }
}
