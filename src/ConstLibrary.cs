/*
 * Holds the canvas layout sizes for the timeline bar, a lookup from WPF color names to Color
 * values, shared error and info message boxes, and PBKDF2 password hashing. HashPassword writes a
 * "salt:hash" string that VerifyPassword splits and recomputes with the same iteration count and
 * SHA-256, so both methods rely on PASSWORD_ITERATIONS and that format staying the same.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;

namespace RoomReservationSystemForOracle
{
    /// <summary>
    /// 定数を定義する静的クラス
    /// </summary>
    public static class ConstLibrary
    {
        /// <summary>
        /// Layout sizes in pixels; BAR_WIDTH / 24 gives 30 pixels per hour on the timeline.
        /// </summary>
        public const double BAR_WIDTH = 720;
        public const double BAR_HEIGHT = 50;
        public const double LEFT_RECTANGLE = 70;
        public const double TOP_RECTANGLE = 50;
        public const double HEIGHT_LINE = 80;
        public const double GAP_LINE = 30;
        public const double HOUR_LABEL_ADJUST = 10;
        public const double TOTAL_BAR_HEIGHT = 100;
        public const double LEFT_ROOM_NAME = -25;
        /// <summary>
        /// Stored hashes carry no iteration count, so changing this value makes every existing hash
        /// fail verification.
        /// </summary>
        public const int PASSWORD_ITERATIONS = 100000;
        /// <summary>
        /// Filled once, when the class is first used, by reflection over the properties of Colors.
        /// </summary>
        static private Dictionary<string, Color> _dicBrushes = initColors();
        /// <summary>
        /// Keys are the Colors property names, matched case-sensitively because the dictionary uses
        /// the default comparer; an unknown name throws KeyNotFoundException.
        /// </summary>
        public static Color GetColor(string c)
        {
            return _dicBrushes[c];
        }
        /// <summary>
        /// 使用可能なカラーを取得します。
        /// </summary>
        /// <returns></returns>
        static Dictionary<string, Color> initColors()
        {
            Dictionary<string, Color> colors = new Dictionary<string, Color>();
            try
            {
                PropertyInfo[] info = typeof(Colors).GetProperties();
                foreach (PropertyInfo pi in info)
                {
                    colors[pi.Name] = (Color)pi.GetValue(null, null);
                }
            }
            catch (Exception ex)
            {
                // On failure the colors read so far are still returned.
                ConstLibrary.ShowErrorMessage(ex.Message, "");
            }

            return colors;
        }
        /// <summary>
        /// 共通のエラーメッセージ枠
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="caption"></param>
        public static void ShowErrorMessage(string msg, string caption)
        {
            if (caption.Length == 0)
            {
                caption = "エラー";
            }
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        /// <summary>
        /// 共通の情報ウインドウ
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="caption"></param>
        public static void ShowInfoMessage(string msg, string caption)
        {
            if (caption.Length == 0)
            {
                caption = "情報";
            }
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// パスワードをソルト付きでハッシュ化します（"ソルト:ハッシュ"のBase64）。
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string HashPassword(string password)
        {
            // A new random 16-byte salt is made on each call, so hashing the same password twice
            // gives different strings.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, 16, PASSWORD_ITERATIONS, HashAlgorithmName.SHA256))
            {
                // 32 bytes of derived key follow the salt; both parts are Base64, which never
                // contains a colon, so the separator is unambiguous.
                return Convert.ToBase64String(pbkdf2.Salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }
        /// <summary>
        /// パスワードがHashPasswordで保存した値と一致するか調べます。
        /// </summary>
        /// <param name="password"></param>
        /// <param name="hashed"></param>
        /// <returns></returns>
        public static bool VerifyPassword(string password, string hashed)
        {
            string[] parts = hashed.Split(':');
            // Anything without exactly one colon is rejected without hashing.
            if (parts.Length != 2)
            {
                return false;
            }
            byte[] expected = Convert.FromBase64String(parts[1]);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[0]), PASSWORD_ITERATIONS, HashAlgorithmName.SHA256))
            {
                // The key is derived with the stored salt to the stored hash's length, so a hash
                // written by HashPassword is recreated byte for byte when the password matches.
                byte[] actual = pbkdf2.GetBytes(expected.Length);
                int diff = 0;
                for (int i = 0; i < expected.Length; i++)
                {
                    // Every byte is compared and the differences are OR-ed together, so the loop
                    // takes the same number of steps wherever the first mismatch lies.
                    diff |= expected[i] ^ actual[i];
                }
                return diff == 0;
            }
        }

    }
}
