/*
 * Holds process-wide static helpers: a cached check on the executing assembly's name, switching
 * the host main window's input on or off through the Win32 EnableWindow call, and keeping width,
 * height and ratio boxes in step. The size code shares one reentrancy flag and reads
 * Double2IntIndex on every conversion, so that index should be set before sizes are edited.
 * ChangeSoftUIStatus does nothing until SoftMainWnd has been assigned.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using GARLEZO.RenderConfig.Commons.Themes;

namespace GARLEZO.RenderConfig.Commons.Services
{
    public static class CommonFunctions
    {
        #region --- IsKxPictureApp --- props

        private static bool? isKxPicApp;

        /// <summary>
        /// 判断当前程序集名字含pictures说明是KXPicApp应用程序，兼容兼布文件夹与引用程序的方式
        /// </summary>
        public static bool IsKxPictureApp
        {
            get
            {
                // Worked out on the first read and cached after that. The name is lowercased
                // first, so the match ignores case.
                if (isKxPicApp == null)
                {
                    if (Assembly.GetExecutingAssembly().FullName.ToLower().Contains("kx.pictures"))
                    {
                        isKxPicApp = true;
                    }
                    else
                    {
                        isKxPicApp = false;
                    }
                }
                return isKxPicApp.Value;
            }
        }

        #endregion



        #region --- 模式窗口动态阻断 --- props

        /// <summary>
        /// 框架主窗口句柄对象
        /// </summary>
        public static IntPtr SoftMainWnd { get; set; }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEndble);

        public static bool NoLockSoftUI { get; set; }

        /// <summary>
        /// 设置被动窗体是否非模式阻塞软件主窗口UI（独立进程时也不能阻塞）
        /// </summary>
        /// <param name="enabled"></param>
        public static void ChangeSoftUIStatus(bool enabled)
        {
            // While this flag is set, these helpers never disable or re-enable the main window.
            if (NoLockSoftUI)
            {
                return;
            }

            if (SoftMainWnd != IntPtr.Zero)
            {
                EnableWindow(SoftMainWnd, enabled);
            }
        }

        #endregion




        #region --- OnSizeChanged --- methods

        private static bool isSizeChanging;

        /// <summary>
        /// 宽、高或比例的值改变时，调用此方法，同步其余输入框并输出宽高。
        /// </summary>
        /// <param name="txtChanged">最先被改变的值/框</param>
        /// <param name="locked">锁定与否</param>
        /// <param name="txtWidth">宽度的输入框</param>
        /// <param name="txtHeight">高度的输入框</param>
        /// <param name="txtPro">比例的框</param>
        /// <param name="width">输出的宽度</param>
        /// <param name="height">输出的高度</param>
        public static void OnSizeChanged(IntTextBox txtChanged, bool locked, IntTextBox txtWidth, IntTextBox txtHeight, IntTextBox txtPro, ref int width, ref int height)
        {
            // If updating a box through ChangeValue leads back into this method before it
            // finishes, the nested call returns at once, so the boxes cannot keep rewriting each
            // other.
            if (isSizeChanging)
            {
                return;
            }
            isSizeChanging = true;

            if (locked)
            {
                var pro = txtPro.Value;

                // With the ratio locked, a change to the width or the ratio sets the height. For
                // example, width 1920 and ratio 1.6 give height 1200, which is written into the
                // height box.
                if (txtChanged == txtWidth || txtChanged == txtPro)
                {
                    height = DoubleToInt(txtWidth.Value / pro);
                    width = DoubleToInt(txtWidth.Value);

                    txtHeight.ChangeValue(height);//因为是绑定，不用max，只用value即可
                }
                else if (txtChanged == txtHeight)
                {
                    // A height change sets the width instead: height 1080 and ratio 1.5 give width
                    // 1620.
                    width = DoubleToInt(txtHeight.Value * pro);
                    height = DoubleToInt(txtHeight.Value);//支持小数

                    txtWidth.ChangeValue(width);
                }
            }
            else
            {
                // With the ratio unlocked, a new ratio only recomputes the height from the current
                // width, and the width output is left as the caller passed it.
                if (txtChanged == txtPro)
                {
                    //只用触发高度，宽度绑定
                    height = DoubleToInt(txtWidth.Value / txtPro.Value);

                    txtHeight.ChangeValue(height);
                }
                else
                {
                    // With the ratio unlocked, a width or height edit keeps both values as typed
                    // and works out the ratio from them.
                    txtPro.ChangeValue(txtWidth.Value / txtHeight.Value);

                    width = DoubleToInt(txtWidth.Value);
                    height = DoubleToInt(txtHeight.Value);
                }
            }

            isSizeChanging = false;
        }

        /// <summary>
        /// 支持配置转换方式
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private static int DoubleToInt(double size)
        {
            // For 2.6 the modes 0 to 3 give 2, 3, 3 and 2. For -2.6 the plain cast gives -2 while
            // the floor gives -3. Any index outside 0 to 3 falls back to the plain cast.
            switch (Double2IntIndex)
            {
                case 0://强转
                    return (int)size;

                case 1://结果兼容的方式
                    return (int)Math.Round(size);//采用4舍5入方式

                case 2://向上兼容
                    return (int)Math.Ceiling(size);

                case 3://向下兼容
                    return (int)Math.Floor(size);

                default:
                    return (int)size;
            }
        }

        /// <summary>
        /// 配置中dobule转int的方式从0开始
        /// </summary>
        public static int Double2IntIndex { get; set; }

        #endregion
    }
}
