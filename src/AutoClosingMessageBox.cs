using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace DBackup
{
    /// <summary>
    /// Správa <see cref="MessageBox"/>, ktorá sa sama zatvorí, keď na ňu nikto neodpovie
    /// </summary>
    public static class AutoClosingMessageBox
    {
        private const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Zobrazí správu ako <see cref="MessageBox.Show(string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, MessageBoxOptions)"/> a po uplynutí času ju zatvorí
        /// </summary>
        /// <param name="messageBoxText">Text správy</param>
        /// <param name="caption">Nadpis správy</param>
        /// <param name="timeout">Čas v milisekundách, po ktorom sa správa zatvorí</param>
        /// <param name="button">Tlačidlá správy</param>
        /// <param name="icon">Ikona správy</param>
        /// <param name="defaultResult">Predvolená odpoveď</param>
        /// <param name="options">Možnosti správy</param>
        /// <returns>Odpoveď na správu</returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, int timeout, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // The timer fires once after timeout milliseconds, because its period is Infinite, and
            // passes the caption to Close. Disposing it when Show returns stops a pending tick
            // once the user has answered.
            using (new Timer(Close, caption, timeout, Timeout.Infinite))
                return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
        }

        private static void Close(object caption)
        {
            // The box is looked up only by dialog class and caption, so the caption has to
            // identify this message box.
            IntPtr window = FindWindow("#32770", (string)caption); // trieda okna MessageBoxu

            // Zero means no such window exists any more, for example because the user already
            // closed it, and then nothing is sent.
            if (window != IntPtr.Zero)
                SendMessage(window, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
