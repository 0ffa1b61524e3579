/*
 * A login gate that passes when a hardware dongle answers for either of two product IDs, or else
 * when a password is accepted by a native library. Each native function comes in two imported
 * forms, and the process bitness picks which one is called. The constructor fills in the user name
 * from the library and the password from the registry. Once a dongle check succeeds, a 60-second
 * timer re-checks the dongle. One missed check raises TimeoutUSBKey, and a second miss in a row
 * ends the process.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using PriroNex.Class;

namespace PriroNex.Controls
{
    /// <summary>
    /// CheckPassword.xaml 的互動邏輯
    /// </summary>
    public partial class CheckPasswordGT : UserControl
    {
        /// <summary>
        /// Raised when access is granted, whether by the dongle or by a password that was accepted
        /// and saved.
        /// </summary>
        public delegate void PasswordCorrectHandler(object sender, EventArgs e);
        public event PasswordCorrectHandler PasswordCorrect;

        /// <summary>
        /// Raised on the first failed periodic dongle check only. A second consecutive failure
        /// exits instead.
        /// </summary>
        public delegate void TimeoutUSBKeyHandler(object sender, EventArgs e);
        public event TimeoutUSBKeyHandler TimeoutUSBKey;

        [DllImport("Passwordx86.dll")]
        static extern IntPtr GetUser();
        [DllImport("Passwordx86.dll")]
        static extern bool CheckPassword(IntPtr pwd);
        [DllImport("Passwordx86.dll")]
        static extern bool CheckDongle(int productId);

        /// <summary>
        /// The 64-bit imports differ from the 32-bit ones: CheckDongleA returns an int, so callers
        /// treat any nonzero value as success.
        /// </summary>
        [DllImport("Passwordx64.dll")]
        static extern IntPtr GetUserA();
        [DllImport("Passwordx64.dll")]
        static extern bool CheckPasswordA(IntPtr pwd);
        [DllImport("Passwordx64.dll")]
        static extern int CheckDongleA(int productId);
        /// <summary>
        /// This is a System.Timers.Timer, so Elapsed, and therefore TimeoutUSBKey, fires on a
        /// thread-pool thread rather than the WPF UI thread.
        /// </summary>
        System.Timers.Timer timerUSBKey = new System.Timers.Timer();
        public CheckPasswordGT()
        {
            InitializeComponent();
            this.textBoxPassword.Text = PriroNexConfig.Instance.GetRegistryValue<string>("Pwd");
            this.timerUSBKey.Interval = 60000;
            this.timerUSBKey.Elapsed += TimerUSBKey_Elapsed;
            try
            {
                IntPtr buffer;
                if (Environment.Is64BitProcess)
                {
                    buffer = GetUserA();
                }
                else
                {
                    buffer = GetUser();
                }
                // The returned pointer is read as an ANSI string and then released with
                // FreeCoTaskMem, so the library's buffer is expected to be CoTaskMem-allocated.
                user = Marshal.PtrToStringAnsi(buffer);
                this.textBoxUser.Text = user;
                Marshal.FreeCoTaskMem(buffer);

                // The saved password is passed to the library here, but its result is not used, so
                // a wrong saved password does not block construction.
                buffer = Marshal.StringToCoTaskMemAnsi(this.textBoxPassword.Text);
                if (Environment.Is64BitProcess)
                {
                    CheckPasswordA(buffer);
                }
                else
                {
                    CheckPassword(buffer);
                }
                
                Marshal.FreeCoTaskMem(buffer);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        string user;
        const int productId_1 = 4;
        const int productId_2 = 5;
        /// <summary>
        /// Set after one missed dongle check and cleared on any successful check, so only two
        /// misses in a row exit.
        /// </summary>
        bool firstCheckUsbKeyActivation = false;
        private void TimerUSBKey_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool ret;
            if (Environment.Is64BitProcess)
            {
                // The || short-circuits, so product 5 is queried only when product 4 is absent.
                ret = CheckDongleA(productId_1) != 0 || CheckDongleA(productId_2) != 0;
            }
            else
            {
                ret = CheckDongle(productId_1) || CheckDongle(productId_2);
            }
            
            if(!ret)
            {
                // Example: the dongle is pulled at 0 s. The tick at 60 s raises TimeoutUSBKey. If
                // the dongle is still missing at the tick at 120 s, the app exits, but reinserting
                // it before then resets the flag.
                if (!firstCheckUsbKeyActivation)
                {
                    firstCheckUsbKeyActivation = true;
                    OnTimeoutUSBKey();
                }
                else
                {
                    Environment.Exit(0);
                }
            }
            else
            {
                firstCheckUsbKeyActivation = false;
            }
        }

        /// <summary>
        /// A non-interactive version of the confirm logic. It checks the dongle first and falls
        /// back to the saved registry password, but unlike the button it shows no message and saves
        /// nothing.
        /// </summary>
        public bool IsPasswordCorrect()
        {
            bool ret;

            if(Environment.Is64BitProcess)
            {
                ret = CheckDongleA(productId_1) != 0 || CheckDongleA(productId_2) != 0;
            }
            else
            {
                ret = CheckDongle(productId_1) || CheckDongle(productId_2);
            }
            if (ret)
            {
                // The periodic check starts only on the dongle path. Password-only access is never
                // re-checked.
                this.timerUSBKey.Start();
                return true;
            }
            bool bRet;
            IntPtr buffer = Marshal.StringToCoTaskMemAnsi(PriroNexConfig.Instance.GetRegistryValue<string>("Pwd"));
            if (Environment.Is64BitProcess)
            {
                bRet = CheckPasswordA(buffer);
            }
            else
            {
                bRet = CheckPassword(buffer);
            }
             
            Marshal.FreeCoTaskMem(buffer);
            return bRet;
        }
        /// <summary>
        /// Tries the dongle first. Otherwise it checks the trimmed typed password, and only on
        /// success does it persist that password before raising PasswordCorrect.
        /// </summary>
        private void buttonConfirm_Click(object sender, RoutedEventArgs e)
        {
            bool ret;
            
            if(Environment.Is64BitProcess)
            {
                ret = CheckDongleA(productId_1) != 0 || CheckDongleA(productId_2) != 0;
            }
            else
            {
                ret = CheckDongle(productId_1) || CheckDongle(productId_2);
            }
            
            if (ret)
            {
                this.timerUSBKey.Start();
                OnPasswordCorrect();
                return;
            }
            bool bRet;
            IntPtr buffer = Marshal.StringToCoTaskMemAnsi(this.textBoxPassword.Text.Trim());
            if (Environment.Is64BitProcess)
            {
                bRet = CheckPasswordA(buffer);
            }
            else
            {
                bRet = CheckPassword(buffer);
            }
             
            Marshal.FreeCoTaskMem(buffer);
            if (!bRet)
            {
                MessageBox.Show(MultiLang.ml.ml_string(164, "Password error"));
                return;
            }
            MessageBox.Show(MultiLang.ml.ml_string(165, "Password is correct"));
            // The trimmed text is stored, so later checks from the registry see the same value
            // that passed here.
            PriroNexConfig.Instance.SetRegistryValue<string>("Pwd", this.textBoxPassword.Text.Trim());
            PriroNexConfig.Instance.SaveRegistryValue();
            OnPasswordCorrect();
        }

        protected virtual void OnPasswordCorrect()
        {
            PasswordCorrect?.Invoke(this, new EventArgs());
        }
        protected virtual void OnTimeoutUSBKey()
        {
            TimeoutUSBKey?.Invoke(this, new EventArgs());
        }

        public void CheckPassword_Closed(object sender, EventArgs e)
        {

        }
    }
}
