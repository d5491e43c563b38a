/*
 * Shows a transfer animation: a source and a target device image slide into place, then small
 * block images glide one after another from the left edge toward the target. The constructors pick
 * which images are shown through _exportType and _sourceType, whose roles swap when _isAddContent
 * is true. Loaded sets the images and starts the slide-in. The slide-in's completion starts the
 * glide loop, in which a DispatcherTimer calls StartGlideAnimation every 0.4 s until
 * IsStopAnimation is set. Each glide's storyboard completion removes the oldest grid child, so
 * only the blocks still in flight stay in AnimationGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ToolsHelper;
using ToolsHelper.SysLog;
using AndroidTransfer.Utilities;
using System.Windows.Threading;

namespace AndroidTransfer.View.CustomControl.Animation
{
    /// <summary>
    /// AllToPCAnimationControl.xaml 的交互逻辑
    /// </summary>
    /// 

    public partial class AllToPCAnimationControl : UserControl
    {
        /// <summary>
        /// Defaults of 1 apply to any constructor that does not set them; the (sourceType,
        /// isAddContent) constructor keeps _exportType at 1.
        /// </summary>
        int _exportType = 1;
        int _sourceType = 1;
        public AllToPCAnimationControl()
        {
            InitializeComponent();
        }
        public AllToPCAnimationControl(int exportType,int sourceType)
        {
            _exportType = exportType;
            _sourceType = sourceType;
            // Assigned before InitializeComponent, but the flag is only read later in Loaded, so
            // the order does not matter.
            _isAddContent = false;
            InitializeComponent();
        }

        public AllToPCAnimationControl(int exportType, int sourceType,bool isAddContent)
        {
            _exportType = exportType;
            _sourceType = sourceType;
            _isAddContent = isAddContent;
            InitializeComponent();
        }
        public AllToPCAnimationControl(int sourceType, bool isAddContent)
        {
            _sourceType = sourceType;
            _isAddContent = isAddContent;
            InitializeComponent();
        }
        private Storyboard leftImageStoryboard ;
        private Storyboard rightImageStoryboard;
        private Storyboard opacitImageStoryboard;
        private List<string> GlideImgList;
        /// <summary>
        /// Top-margin offsets in pixels (-60, 0, 60), paired by index with GlideImgList so each
        /// block image keeps its own lane.
        /// </summary>
        private List<int> _randomList;
        /// <summary>
        /// Shared index into both lists; it runs 0, 1, 2 and wraps back to 0 on the next call.
        /// </summary>
        private int _randomNumber;

        private bool _isAddContent;

        DispatcherTimer _timer;

        /// <summary>
        /// Once true, StartGlideAnimation no longer restarts the timer, so the glide loop ends
        /// after the block already being created.
        /// </summary>
        public bool IsStopAnimation = false;

        /// <summary>
        /// The device images must be set before they are animated. Every Loaded adds another
        /// theme-switch subscription.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CreateAnimationElement();
            AnimationSourceAndTargetIMG();

            RadioNotification.getInstence().SwitchThemeEvent += new RadioNotification.SwitchThemeHandler(radioNotification_SwitchThemeEvent);
        }

        /// <summary>
        /// Re-reads the image resources so the pictures follow the new theme; the slide-in and
        /// glide loop keep running.
        /// </summary>
        void radioNotification_SwitchThemeEvent()
        {
            CreateAnimationElement();
        }


        private void CreateAnimationElement()
        {
            // When false, _sourceType chooses the source image and _exportType the target; when
            // true, _exportType chooses the source and _sourceType the target. A value with no
            // matching branch leaves that image unchanged.
            if(!_isAddContent)
            {
                if (_exportType == 1)//iCloud/iTunes/...->  Mac
                {
                    // Only export types 1 and 2 resize the first column; other types keep its
                    // current width.
                    P_Colum1.Width = new GridLength(140);
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MacbookImg")));
                }
                else if (_exportType == 2)//iCloud/iTunes/...->  iTunes
                {
                    P_Colum1.Width = new GridLength(160);
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("iTunesImg")));
                }
                else if (_exportType == 4)//iCloud/iTunes/...->  iCloud
                {
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TransferiCloudImg")));
                }

                if (_sourceType == 0)//iPhone X->硬件设备
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                }
                else if (_sourceType == 1)//iPhone->硬件设备
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                }
                else if (_sourceType == 2)//iPad->硬件设备
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                }
                else if (_sourceType == 3)//iPod->硬件设备
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
                }
                else if (_sourceType == 4)//iCloud->硬件设备
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TransferiCloudImg")));
                }
                else if (_sourceType == 5)//克隆->硬件设备
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("CloneProcessiPhone2Img")));
                }
            }
            else//添加内容的图片
            {

                if (_exportType == 1)//iPhone->Mac
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MacbookImg")));
                }
                else if (_exportType == 2)//iPhone->iTunes
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("iTunesImg")));
                }
                else if (_exportType == 4)//iPhone->iCloud
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TransferiCloudImg")));
                }
                else if (_exportType == 5)//iTunes Backup->iPhone
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TransferiTunesBackupImg")));
                }
                else if(_exportType == 6)//iCloud 备份->iPhone
                {
                    SourceDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TransferiCloudBackupImg")));
                }

                if (_sourceType == 0)//iPhone X->硬件设备
                {
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHonexImg")));
                }
                else if (_sourceType == 1)//iPhone->硬件设备
                {
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPHoneImg")));
                }
                else if (_sourceType == 2)//iPad->硬件设备
                {
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPadImg")));
                }
                else if (_sourceType == 3)//iPod->硬件设备
                {
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("IPodImg")));
                }
                else if (_sourceType == 4)//iCloud->硬件设备
                {
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("TransferiCloudImg")));
                }
                else if (_sourceType == 5)//克隆->硬件设备
                {
                    TargetDeviceImg.Source = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("CloneProcessiPhone2Img")));
                }
            }

            
        }

        /// <summary>
        /// Runs once, from the slide-in completion. It fills the image and offset lists in matching
        /// order, resets the index and starts the first glide.
        /// </summary>
        private void CreateBlockAnimation()
        {
            GlideImgList = new List<string>();
            GlideImgList.Add(LanguageResManager.GetResourceValue("TransferBlockImage1"));
            GlideImgList.Add(LanguageResManager.GetResourceValue("TransferBlockImage2"));
            GlideImgList.Add(LanguageResManager.GetResourceValue("TransferBlockImage3"));

            _randomList = new List<int>();
            _randomList.Add(-60);
            _randomList.Add(0);
            _randomList.Add(60);

            _randomNumber = 0;
            StartGlideAnimation();
        }


        private void StartGlideAnimation()
        {
            // Guards against the timer firing before CreateBlockAnimation has filled the lists.
            if (GlideImgList == null)
            {
                return;
            }
            // The index wraps at 3, so the block images are used in the order 1, 2, 3, 1, 2, 3,
            // and so on.
            if (_randomNumber == GlideImgList.Count)
            {
                _randomNumber = 0;
                _randomList.Reverse(0, 1);
            }

            int randomNumber = _randomList[_randomNumber];

            string imgName = GlideImgList[_randomNumber];
            _randomNumber++;

            // The block is sized to the bitmap's pixel size and, with left alignment and a
            // negative left margin equal to its width, starts just outside the left edge.
            BitmapImage bmi = new BitmapImage(new Uri(imgName));
            Image glideImg = new Image();
            glideImg.Opacity = 0;
            glideImg.Source = bmi;
            glideImg.Width = bmi.PixelWidth;
            glideImg.Height = bmi.PixelHeight;
            glideImg.HorizontalAlignment = HorizontalAlignment.Left;
            glideImg.VerticalAlignment = VerticalAlignment.Center;
            // Example for the first call: index 0 gives offset -60 and TransferBlockImage1, so the
            // margin goes from (-width, -60) to (200, -60) over 2 s while opacity reaches 1 after
            // 0.5 s.
            glideImg.Margin = new Thickness(-glideImg.Width, randomNumber, 0, 0);
            AnimationGrid.Children.Add(glideImg);
            Storyboard glideStoryboard = new Storyboard();
            DoubleAnimationUsingKeyFrames doubleKeyFrame = new DoubleAnimationUsingKeyFrames();
            EasingDoubleKeyFrame kfdouble = new EasingDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5)),
                Value = 1,
                EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 }
            };
            doubleKeyFrame.KeyFrames.Add(kfdouble);
            Storyboard.SetTarget(doubleKeyFrame, glideImg);
            Storyboard.SetTargetProperty(doubleKeyFrame, new PropertyPath(UIElement.OpacityProperty));
            glideStoryboard.Children.Add(doubleKeyFrame);

            ThicknessAnimationUsingKeyFrames xaxis = new ThicknessAnimationUsingKeyFrames();
            EasingThicknessKeyFrame kfxa = new EasingThicknessKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2)),
                Value = new Thickness(200, randomNumber, 0, 0),
                EasingFunction = new SineEase() { EasingMode = EasingMode.EaseOut }
            };
            xaxis.KeyFrames.Add(kfxa);
            Storyboard.SetTarget(xaxis, glideImg);
            Storyboard.SetTargetProperty(xaxis, new PropertyPath(FrameworkElement.MarginProperty));
            glideStoryboard.Children.Add(xaxis);
            // Each block's storyboard lasts 2 s and blocks start every 0.4 s, so about five are in
            // flight at once; completions arrive in start order, which is why the handler removes
            // index 0.
            glideStoryboard.Completed += new EventHandler(glideStoryboard_Completed);
            // isControllable is true so the completion handler can call Stop and Remove on this
            // storyboard for the image.
            glideImg.BeginStoryboard(glideStoryboard, HandoffBehavior.SnapshotAndReplace, true);

            if (!IsStopAnimation)
            {
                // A single timer is created and reused; its Tick stops it, and this method starts
                // it again. This gives one block per interval with no overlap of ticks.
                if (_timer == null)
                {
                    _timer = new System.Windows.Threading.DispatcherTimer();
                    _timer.Tick += OnWaitBlockTime;
                    _timer.Interval = TimeSpan.FromSeconds(0.4);
                }
                _timer.Start();
            }
        }

        /// <summary>
        /// Removes the first child of AnimationGrid, relying on blocks finishing in the same order
        /// they were added. A non-Image first child is left in place.
        /// </summary>
        private void glideStoryboard_Completed(object sender, EventArgs e)
        {
            if (AnimationGrid.Children != null && AnimationGrid.Children.Count > 0)
            {
                Storyboard storyboard = sender as Storyboard;

                if (AnimationGrid.Children[0] is Image)
                {
                    Image image = AnimationGrid.Children[0] as Image;
                    if (storyboard != null)
                    {
                        storyboard.Stop();
                        storyboard.Remove(image);
                        storyboard = null;
                    }
                    AnimationGrid.Children.RemoveAt(0);
                }
            }
        }

        private void OnWaitBlockTime(object sender, EventArgs e)
        {
            //停止定时数
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();

            StartGlideAnimation();
        }

        #region 设备图片做动画
        /// <summary>
        /// Slides the source image in from 100 px to its right and the target from 100 px to its
        /// left, both over 500 ms. Only the source animation's completion starts the block loop.
        /// </summary>
        public void AnimationSourceAndTargetIMG()
        {

            Storyboard _animationSBIMG = new Storyboard();

            TranslateTransform _translateTransformIMG = new TranslateTransform();
            TranslateTransform _translateTransformIMG2 = new TranslateTransform();
            SourceDeviceImg.RenderTransform = _translateTransformIMG;
            TargetDeviceImg.RenderTransform = _translateTransformIMG2;

            DoubleAnimation daleftIMG = new DoubleAnimation();
            daleftIMG.From = 100;
            daleftIMG.To = 0;
            daleftIMG.Duration = TimeSpan.FromMilliseconds(500);
            daleftIMG.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };

            DoubleAnimation darightIMG = new DoubleAnimation();
            darightIMG.From = -100;
            darightIMG.To = 0;
            darightIMG.Duration = TimeSpan.FromMilliseconds(500);
            darightIMG.EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut };
            


            // Starts the glide loop only after the source device has settled.
            daleftIMG.Completed += (a, b) =>
            {
                CreateBlockAnimation();
            };
            _translateTransformIMG.BeginAnimation(TranslateTransform.XProperty, daleftIMG);
            _translateTransformIMG2.BeginAnimation(TranslateTransform.XProperty, darightIMG);
        }
        #endregion

        /// <summary>
        /// Sets the stop flag without removing blocks; those already in flight finish their 2 s
        /// glide and are removed by glideStoryboard_Completed.
        /// </summary>
        public void TransitionToCompleted()
        {
            IsStopAnimation = true;
        }
    }
}
