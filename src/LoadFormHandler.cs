using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// Shows LoadingForm modally on its own thread so the wizard thread can keep working;
    /// StartThread and StopThread share the static fields, so only one loader at a time is
    /// supported.
    /// </summary>
    public class LoadFormHandler
    {
        public static ThreadStart threadStartDelegate;
        public static Thread loadingFormThread;
        public static LoadingForm loadForm;

        public static void StartThread()
        {
            threadStartDelegate = new ThreadStart(formLoadStarted);
            loadingFormThread = new Thread(threadStartDelegate);
            // A loading window that is left open does not keep the process alive.
            loadingFormThread.IsBackground = true;
            // The form's thread must be STA; an attribute on the thread method is not enough.
            loadingFormThread.SetApartmentState(ApartmentState.STA);
            // The form is created on the calling thread before the new thread starts, so
            // formLoadStarted never sees a null loadForm.
            loadForm = new LoadingForm();
            loadingFormThread.Start();
        }

        public static void StopThread()
        {
            try
            {
                // The form is closed on its own thread through BeginInvoke; SendMessage with
                // WM_CLOSE closes nothing under Mono. A form that is still being shown is waited
                // for, as a close before it is shown would be lost, and so is the end of the
                // thread, so that no run ends while the window is being closed.
                while (loadingFormThread.IsAlive && !loadForm.Visible) Thread.Sleep(10);
                loadForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(loadForm.Close));
                loadingFormThread.Join();
            }
            catch
            {
                // Any failure to reach the window, such as a handle that is not created yet or a
                // null form, falls back to aborting the thread.
                HardThreadKill();
            }
        }

        private static void HardThreadKill()
        {
            try
            {
                if (loadingFormThread != null)
                {
                    if (loadingFormThread.IsAlive)
                    {
                        // Abort is the last resort here; exceptions it raises are swallowed so
                        // stopping the loader never fails the caller.
                        loadingFormThread.Abort();
                    }
                }
            }
            catch
            {

            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern System.IntPtr SendMessage(System.IntPtr hWnd, uint Msg, int Wparam, int Lparam);
        static uint WM_CLOSE = 0x0010; // close Windows
        [STAThread]
        public static void formLoadStarted()
        {

            loadForm.ShowDialog();
        }

    }
}
