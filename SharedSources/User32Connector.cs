using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace SharedSources
{
    /// <summary>
    /// Инкапсулирует вызовы из user32.dll
    /// </summary>
    public class User32Connector
    {
        /// <summary>
        /// Импортируемая функция установки окна на передний план
        /// </summary>
        /// <param name="hWnd">хэндл окна</param>
        /// <returns>true - если удалось. false - иначе</returns>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Установливает окно установщика на передний план
        /// </summary>
        public static void SetForegroundWindow()
        {
            try
            {
                // MainWindowHandle is zero when the process has no main window, so the call below
                // then does nothing useful.
                System.Diagnostics.Process myProcess = System.Diagnostics.Process.GetCurrentProcess();

                // The result is ignored. Windows may refuse to change the foreground window.
                SetForegroundWindow(myProcess.MainWindowHandle);
            }            
            catch(Exception e)
            {
                // Failures are only logged, so callers never see an exception.
                Logger.Error(e);
            }
            return;
        }        
    }
}
