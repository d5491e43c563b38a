/*
 * Shows one tip bubble at a time inside the main window's P_TipBorder grid, animates it in and
 * out, and recolours it as an operation progresses. OpenTips stores the control in currentControl,
 * adds it invisible and starts the open animation. UpdateMessage and CloseTips both work on that
 * stored control and do nothing until OpenTips has run. Failure states close the bubble by
 * themselves, while success leaves it open until CloseTips is called. All UI changes are passed
 * through FunctionInvoke.InvokeByMainThread, and CloseTips removes the control from the grid only
 * after a delay and the close animation.
 */
using AndroidTransfer.Utilities;
using AndroidTransfer.View.CustomControl;
using CommonModelLibrary.Utility;
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace AndroidTransfer.Utilities.TipBubbles
{
    /// <summary>
    /// 友好提示工具类
    /// </summary>
    public class TipsManager
    {
        #region 字段

        /// <summary>
        /// Created lazily by GetInstance under lockObject, so concurrent first calls share one
        /// instance.
        /// </summary>
        private static TipsManager tipsManager;


        private static object lockObject = new object();


        /// <summary>
        /// 当前展示的控件
        /// </summary>
        private TipsControl currentControl;


        #endregion 字段


        /// <summary>
        /// 获取单例实例对象
        /// </summary>
        /// <returns></returns>
        public static TipsManager GetInstance()
        {
            lock (lockObject)
            {
                if (tipsManager == null)
                {
                    tipsManager = new TipsManager();
                }
                return tipsManager;
            }
        }

        /// <summary>
        /// 打开友好提示
        /// </summary>
        /// <param name="control"></param>
        public void OpenTips(TipsControl control)
        {
            FunctionInvoke.InvokeByMainThread(() =>
            {

                // Stored before the grid check, so later UpdateMessage and CloseTips calls still
                // act on this control even when the grid is missing and it was never shown.
                currentControl = control;
                Grid mainBorder = ProgramCaches.getInstence().MainWindowObject?.P_TipBorder;
                if (mainBorder == null)
                {
                    return;
                }
                // The opacity animation sets no From, so it starts from the current value; setting
                // 0 here makes the open fade run from 0 to 1.
                currentControl.Opacity = 0;
                mainBorder.Children.Add(currentControl);

                AnimationContrl(currentControl, true);
            });
        }


        /// <summary>
        /// 打开和关闭时候的动画操作
        /// </summary>
        /// <param name="control"></param>
        private void AnimationContrl(TipsControl control, bool isOpen)
        {
            if (control == null)
            {
                return;
            }
            // Opacity fades over 300 ms. Opening moves Y from 50 to 0, so the bubble rises into
            // place. Closing moves Y from 0 to -80, so it drifts upward while fading. Both moves
            // take 400 ms.
            DoubleAnimation opacityAnimation = new DoubleAnimation();

            opacityAnimation.To = isOpen ? 1 : 0;
            opacityAnimation.Duration = TimeSpan.FromMilliseconds(300);

            control.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);

            DoubleAnimation translateYAnimation = new DoubleAnimation();
            translateYAnimation.From = isOpen ? 50 : 0;
            translateYAnimation.To = isOpen ? 0 : -80;

            translateYAnimation.Duration = TimeSpan.FromMilliseconds(400);

            // Removal is attached only when closing, and to the 400 ms translation, so the element
            // stays in the tree until the 300 ms fade has also finished.
            if (!isOpen)
            {
                translateYAnimation.Completed += (a, b) =>
                {
                    // The grid is looked up again when the animation finishes rather than captured
                    // earlier, so nothing is removed if the main window is gone by then.
                    Grid mainBorder = ProgramCaches.getInstence().MainWindowObject?.P_TipBorder;
                    if (mainBorder != null)
                    {
                        mainBorder.Children.Remove(control);
                    }
                };
            }
            control.P_MainGrid_TT.BeginAnimation(TranslateTransform.YProperty, translateYAnimation);
        }


        /// <summary>
        /// 更新信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isError">null进行状态，true：失败，false：成功</param>
        public void UpdateMessage(string message, bool? isError)
        {
            // Checked before dispatching; without a prior OpenTips the message is silently
            // dropped.
            if (currentControl == null)
            {
                return;
            }

            FunctionInvoke.InvokeByMainThread(() =>
            {
                currentControl.P_Text.Text = message;
              
                // true means failure: the image animation stops, the bubble turns red and a
                // delayed close is scheduled. false means success: it turns green and shows the
                // success image but stays open. null means in progress: the image animation runs
                // and the colour is green.
                if (isError == true)
                {
                    currentControl.AnimationImage(false);
                    currentControl.P_Text.Foreground = Brushes.Red;
                    currentControl.P_Effect.Color = Colors.Red;
                    // CloseTips dispatches again itself, so the two-second delay starts only after
                    // this recolouring.
                    CloseTips();
                }
                else if (isError == false)
                {
                    currentControl.AnimationImage(false);
                    currentControl.P_Text.Foreground = Brushes.Green;
                    currentControl.P_Effect.Color = Colors.Green;
                    currentControl.P_IMG.Source = LanguageResManager.GetImageSourceValue("Preview_Success");
                }
                else
                {
                    currentControl.AnimationImage(true);
                    currentControl.P_Text.Foreground = Brushes.Green;
                    currentControl.P_Effect.Color = Colors.Green;
                }
              
            });
        }

       

        /// <summary>
        /// 关闭友好提示控件
        /// </summary>
        public void CloseTips()
        {
            if (currentControl == null)
            {
                return;
            }

            FunctionInvoke.InvokeByMainThread(() =>
            {
                // Captured locally so the timer closes the control that was current when closing
                // was requested, even if OpenTips replaces currentControl during the delay.
                TipsControl control = currentControl;

                Grid mainBorder = ProgramCaches.getInstence().MainWindowObject?.P_TipBorder;
                // Without the grid, no timer is started and the control is never animated out.
                if (mainBorder == null)
                {
                    return;
                }
                // The tip stays visible for 2000 ms before the close animation begins. The timer
                // stops on its first tick, so it fires only once.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(2000);
                timer.Tick += (a, b) =>
                {
                    timer.Stop();
                    AnimationContrl(control, false);
                };
                timer.Start();
            });
        }
    }
}
