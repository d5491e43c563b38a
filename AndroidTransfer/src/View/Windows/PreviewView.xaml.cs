/*
 * Shows one phone photo full screen and lets the user pan, zoom, rotate and step through a list of
 * photos. The constructor stores the chosen photo, the list and the connected phone. On load the
 * window finds the photo's index in the list, and LoadPhotoOrgImg opens the file from the phone on
 * a worker thread, then decodes it into originalImage on the UI dispatcher and paints it as
 * previewImage's background brush. Panning and zooming all act on one TransformGroup resource,
 * "ImageTransformResource" under MainGrid, whose child 0 must be a ScaleTransform and child 1 a
 * TranslateTransform. Rotation redraws from originalImage at the angle held in LeftAngle, and
 * previous/next move _currImgIndex through the list and reload.
 */
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ViewControlViewModel.MenuDetailViewModel;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ToolsHelper.MessageBox;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace AndroidTransfer.View.Windows
{
    /// <summary>
    /// PreviewView.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewView : Window
    {

        /// <summary>
        /// Set on mouse down and cleared on mouse up; while it is true, mouse moves over
        /// MasterImage pan the image.
        /// </summary>
        private bool m_IsMouseLeftButtonDown;//鼠标左键是否按下对图像进行移动
        /// <summary>
        /// Last pointer position in MasterImage coordinates; each move adds the offset from it to
        /// the translation and then replaces it, so panning is incremental.
        /// </summary>
        private Point m_PreviousMousePoint;

        /// <summary>
        /// Mirrors the ScaleTransform's scale and is kept in step by the zoom handlers.
        /// zoomBtn_Click steps from this value rather than from the transform, and narrowBtn_Click
        /// tests it against the 0.2 floor.
        /// </summary>
        private double scalex = 1;
        private double scaley = 1;

        private IPhoneConnector.IPhone _iphone;//当前连接手机对象

        /// <summary>
        /// Decides how SetImageSizeAndArea fits each newly loaded photo. It starts at Default, is
        /// switched by the original-size and fit-window buttons, and carries over to later photos.
        /// </summary>
        private PictureShowType _prictureType = PictureShowType.Default;//图片查看类型

        /// <summary>
        /// The constructor sets this to false; when true, the previous/next buttons only move the
        /// index and button states and load no image.
        /// </summary>
        private bool _isBackupPhoto;//判断是否ios备份照片,ios当前解析不开断点访问

        /// <summary>
        /// Position of _currPhoto in _photoList, matched by PhotoID on load and moved by one on
        /// previous/next; FindIndex leaves it at -1 when the photo is not in the list.
        /// </summary>
        private int _currImgIndex;

        /// <summary>
        /// Absolute angle handed to the rotation. Left steps 0, 90, 180, 270, 360, then back to 0.
        /// Right goes from 0 to 270 and otherwise subtracts 90, so 360 goes to 270.
        /// </summary>
        private int LeftAngle = 0;//图片左旋角度最高360

        /// <summary>
        /// Decoded GDI+ bitmap of the shown photo, owned by this window. ReadIosOriginalImage
        /// disposes the old one before replacing it, and every rotation is computed from this
        /// image, not from the last rotated result.
        /// </summary>
        private System.Drawing.Image originalImage;//原始图片

        /// <summary>
        /// Last rotated copy; it is disposed before each new rotation replaces it.
        /// </summary>
        private Bitmap revolveimg;//旋转图片

        /// <summary>
        /// Shown instead of the photo when its path no longer exists on the phone; its URI comes
        /// from a language resource.
        /// </summary>
        private BitmapImage CoverBitmapImg;//默认图片

        private PhotoItemViewModel _currPhoto;//当前照片

        /// <summary>
        /// The constructor stores the caller's list reference, so Window_Closing's Clear empties
        /// that same list object.
        /// </summary>
        private List<PhotoItemViewModel> _photoList;

        /// <summary>
        /// 当前图片往前查看集合
        /// </summary>
        public List<PhotoItemViewModel> PhotoList
        {
            get { return _photoList; }
            set { _photoList = value; }
        }

        public PreviewView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent must run before SetWindowSize, which touches the named elements
        /// perViewer and MasterImage. The photo itself is loaded only in Window_Loaded, once layout
        /// sizes exist.
        /// </summary>
        public PreviewView(PhotoItemViewModel photoItem, List<PhotoItemViewModel> photoItems, IPhone iphone)
        {
            this._isBackupPhoto = false;
            _currPhoto = photoItem;
            _photoList = photoItems;
            _iphone = iphone;
            InitializeComponent();
            SetWindowSize();
            CoverBitmapImg = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("PhotoViewDefualtPhoto")));
        }

        /// <summary>
        /// Releases the capture taken on mouse down and ends panning.
        /// </summary>
        private void MasterImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)//左键抬起
        {
            ContentControl rectangle = sender as ContentControl;
            if (rectangle == null) return;

            rectangle.ReleaseMouseCapture();
            m_IsMouseLeftButtonDown = false;

        }

        private void MasterImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)//左键按下
        {
            ContentControl rectangle = sender as ContentControl;
            if (rectangle == null) return;
            // Capturing keeps move and up events coming to MasterImage while the pointer is
            // dragged outside it, so the release still ends the pan.
            rectangle.CaptureMouse();

            m_IsMouseLeftButtonDown = true;
            m_PreviousMousePoint = e.GetPosition(rectangle);
        }

        private void MasterImage_MouseMove(object sender, MouseEventArgs e)
        {
            ContentControl rectangle = sender as ContentControl;
            if (rectangle == null)
            {
                return;
            }

            if (m_IsMouseLeftButtonDown)
            {
                DoImageMove(rectangle, e);
            }
        }

        /// <summary>
        /// Adds the pointer's movement since the last event to the TranslateTransform (child 1).
        /// Example: previous (100,50), now (110,45) gives X += 10 and Y -= 5. The button state is
        /// checked again here because the flag alone is only cleared by a mouse up on MasterImage.
        /// </summary>
        private void DoImageMove(ContentControl rectangle, MouseEventArgs e)
        {

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            TranslateTransform imageTt = (MainGrid.FindResource("ImageTransformResource") as TransformGroup).Children[1] as TranslateTransform;

            var pt = e.GetPosition(rectangle);
            imageTt.X += (pt.X - m_PreviousMousePoint.X);
            imageTt.Y += (pt.Y - m_PreviousMousePoint.Y);
            m_PreviousMousePoint = pt;
        }

        /// <summary>
        /// Zooms about the pointer. m is the pointer in MasterImage coordinates, and n is the same
        /// point before the transform, found through the inverse. With scale applied before
        /// translation, a point maps to n*s + t, so setting t = m - n*s keeps n under the pointer.
        /// Example: scale 1, no pan, pointer (200,100), one wheel notch of 120: scale becomes 1.12,
        /// X = 200 - 224 = -24, Y = 100 - 112 = -12.
        /// </summary>
        private void MasterImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ContentControl rectangle = sender as ContentControl;

            TransformGroup transGroup = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
            // Transform.Inverse is null when the group cannot be inverted, for example at zero
            // scale; the wheel then does nothing.
            if (transGroup.Inverse != null)
            {

                Point m = new Point();
                Point n = new Point();

                ScaleTransform scaleTt = (transGroup.Children[0] as ScaleTransform);

                TranslateTransform imageTt = (transGroup.Children[1] as TranslateTransform);//平移


                m = e.GetPosition(rectangle);//以image为基准系的m
                n = transGroup.Inverse.Transform(m);//e是点m在父级系的坐标


                double delta = e.Delta * 0.001;//每滚动一次
                // A step that would drop below 0.2 clamps both axes to exactly 0.2. There is no
                // upper limit.
                if (scaleTt.ScaleX + delta < 0.2)
                {
                    scaleTt.ScaleX = 0.2;
                    scalex = scaleTt.ScaleX;
                    scaleTt.ScaleY = 0.2;
                    scaley = scaleTt.ScaleY;
                }
                else
                {

                    scaleTt.ScaleX += e.Delta * 0.001;//按比例缩
                    scalex = scaleTt.ScaleX;
                    scaleTt.ScaleY += e.Delta * 0.001;
                    scaley = scaleTt.ScaleY;
                }
                imageTt.Y = (-1 * ((n.Y * scaleTt.ScaleY) - m.Y));
                imageTt.X = (-1 * ((n.X * scaleTt.ScaleX) - m.X));
            }
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        /// <summary>
        /// Sizes perViewer to the primary screen's bounds as reported by Windows Forms; any failure
        /// is only logged.
        /// </summary>
        private void SetWindowSize()
        {
            try
            {
                perViewer.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                perViewer.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                MasterImage.Width = Width;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);

            }
        }

        /// <summary>
        /// Runs after layout, so perViewer's actual size is known when the loader fits the image.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _currImgIndex = _photoList.FindIndex(p => p.PhotoID == _currPhoto.PhotoID);//初始化图片索引
            LoadPhotoOrgImg(_currPhoto.FilePath);//加载照片
        }

        private void SetBackupImageSizeAndArea(bool IsInit)
        {
            MainGrid.FindResource("ImageTransformResource");
        }

        //图片以原始大小查看==> 备份图片
        private void MinBackupPictureArea(TransformGroup group, double perviewH)
        {
            double picH = 0;
            picH = 300;//获取备份图片的大小
            if (picH == 0)
            {
                ScaleTranslateImage(1, 0, 0);
                return;
            }

            double virtualScale = Math.Round(picH / perviewH, 2);//计算缩放最小值
            ScaleTransform scaleTt = (group.Children[0] as ScaleTransform);
            scaleTt.ScaleX = virtualScale;
            scaleTt.ScaleY = virtualScale;
            scalex = scaleTt.ScaleX;
            scaley = scaleTt.ScaleY;
            TranslateTransform imageTt = (group.Children[1] as TranslateTransform);//平移

            imageTt.X = perViewer.ActualWidth / 2 - perViewer.ActualWidth * scalex / 2;
            imageTt.Y = perViewer.ActualHeight / 2 - picH / 2;

        }

        /// <summary>
        /// Read and ReadWrite both open the phone file for reading; any other mode opens it as a
        /// new file for writing. The loader passes ReadWrite, so it reads.
        /// </summary>
        private Stream OpenFile(IPhone iphone, string path, FileAccess mode)
        {

            if (mode == FileAccess.Read || mode == FileAccess.ReadWrite)
            {
                return new IPhoneFile(iphone, path, OpenMode.Read);
            }
            else
            {
                return new IPhoneFile(iphone, path, OpenMode.WriteNew);
            }
        }

        //从手机原始路径加载图片
        private void LoadPhotoOrgImg(string PhotoPath)
        {
            LoadBorder.Visibility = Visibility.Visible;
            Thread loadimg = new Thread(new ThreadStart(() =>
            {
              try
              {
                if (_iphone.ItemExists(PhotoPath))
                {
                    Stream fs = OpenFile(_iphone, PhotoPath, FileAccess.ReadWrite);
                    if (fs != null)
                    {
                        try
                        {
                            // Application.Current can be null while the app shuts down; the worker
                            // then exits without touching the UI.
                            if (Application.Current == null) return;
                            Application.Current.Dispatcher.Invoke(() =>
                            {

                                var currPhotoImgSource = ReadIosOriginalImage(fs);
                                if (currPhotoImgSource != null)
                                {
                                    // Fitting runs before the new brush is set, resetting zoom and
                                    // pan for this photo according to _prictureType.
                                    SetImageSizeAndArea(true);
                                    ImageBrush imgb = new ImageBrush(currPhotoImgSource);
                                    // Uniform keeps the aspect ratio and fits the whole image
                                    // inside previewImage.
                                    imgb.Stretch = System.Windows.Media.Stretch.Uniform;
                                    previewImage.Background = imgb;
                                }

                                // Hidden even when decoding returned null; the previous background
                                // then stays visible.
                                LoadBorder.Visibility = Visibility.Hidden;



                            });
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);

                        }
                    }
                    fs.Close();

                    return;
                }
                else
                {
                    // The path is gone from the phone, so the cover image is fitted and shown
                    // instead.
                    if (Application.Current == null) return;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            if (CoverBitmapImg != null)
                            {
                                SetImageSizeAndArea(true);
                                ImageBrush imgb = new ImageBrush(CoverBitmapImg);
                                imgb.Stretch = System.Windows.Media.Stretch.Uniform;
                                this.previewImage.Background = imgb;
                            }
                            LoadBorder.Visibility = Visibility.Hidden;
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);

                        }
                    });
                }
              }
              catch (Exception ex)
              {
                  ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
              }

            }));

            loadimg.Start();
        }

        /// <summary>
        /// Copies the whole phone stream into a MemoryStream in chunks of fileLength bytes. It
        /// stops when Position reaches Length or a read returns nothing, then closes fs. A failed
        /// read discards the buffer and returns null. Otherwise it decodes with System.Drawing into
        /// originalImage, copies that into a second Bitmap, and converts the copy to a WPF source
        /// through ImageHelper. It returns null for an empty stream or an undecodable image, and
        /// originalImage is then null too, so rotation does nothing.
        /// </summary>
        public ImageSource ReadIosOriginalImage(Stream fs)
        {
            ImageSource objectStream = null;
            int fileLength = 3670182;
            MemoryStream mstream = new MemoryStream();
            try
            {

                while (fs.Position != fs.Length)
                {
                    byte[] br = new byte[fileLength];
                    int readLength = fs.Read(br, 0, br.Length);
                    if (readLength <= 0)
                    {
                        break;
                    }
                    fs.Seek((int)fs.Position, SeekOrigin.Begin);
                    mstream.Write(br, 0, readLength);
                    mstream.Seek((int)mstream.Position, SeekOrigin.Begin);
                    br = null;
                }
                fs.Close();
            }
            catch (Exception ex)
            {
                mstream = null;
            }
            if (mstream != null)
            {
                if (mstream.Length > 0)
                {
                    // The previous photo's bitmap is released only when there are new bytes to
                    // decode.
                    if (this.originalImage != null)
                    {
                        this.originalImage.Dispose();
                        this.originalImage = null;
                    }
                    Bitmap bit = null;
                    try
                    {

                        this.originalImage = new Bitmap(mstream);
                        // The copy is what gets converted for display; originalImage is kept for
                        // rotations.
                        bit = new Bitmap(this.originalImage);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);

                        this.originalImage = null;
                        bit = null;
                    }

                    if (bit != null)
                        objectStream = ImageHelper.ConvertBitmapToBitmapSource(bit);
                }
            }
            else
            {
                objectStream = null;
            }
            return objectStream;
        }

        //公共代码旋转bitmap
        private bool CommonRevolveMethod(int Angle)
        {
            bool isRotated = true;

            if (this.originalImage != null)
            {
                if (this.revolveimg != null)
                {
                    this.revolveimg.Dispose();
                    this.revolveimg = null;
                }
                try
                {

                    this.revolveimg = ImageHelper.RotateImage(this.originalImage, Angle);
                    if (this.revolveimg != null)
                    {
                        ImageBrush imageB = new ImageBrush(ImageHelper.TransFormBitmapSourceNoDispose(this.revolveimg));
                        imageB.Stretch = System.Windows.Media.Stretch.Uniform;
                        this.previewImage.Background = imageB;
                    }


                }
                catch (Exception ex)
                {
                    isRotated = false;
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);

                }

            }

            return isRotated;
        }

        /// <summary>
        /// Linear search by PhotoID. The index is unchanged when the list is null or empty, photovm
        /// is null, or no item matches.
        /// </summary>
        public void UpdateCurrImgIndex(PhotoItemViewModel photovm)
        {
            if (this.PhotoList != null && this.PhotoList.Count() > 0 && photovm != null)
            {
                int i = 0;
                foreach (var pvm in this.PhotoList)
                {
                    if (pvm.PhotoID == photovm.PhotoID)
                    {
                        _currImgIndex = i;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Steps back one and reloads. Button states change only on the press that reaches the end.
        /// Example: from index 1, a press loads index 0 and leaves both buttons enabled. The next
        /// press computes -1, loads nothing and disables perBtn.
        /// </summary>
        public void PrePhotosImage()
        {
            var currIndex = _currImgIndex - 1;
            if (currIndex >= 0)
            {
                _currImgIndex = currIndex;
                _currPhoto = _photoList[currIndex];
                LoadPhotoOrgImg(_currPhoto.FilePath);
                perBtn.IsEnabled = true;
                nextBtn.IsEnabled = true;
            }
            else
            {
                perBtn.IsEnabled = false;
                nextBtn.IsEnabled = true;
                return;
            }
        }

        /// <summary>
        /// Mirror of PrePhotosImage: from the last index a press loads nothing and disables
        /// nextBtn.
        /// </summary>
        public void NextPhotosImage()
        {
            var currIndex = _currImgIndex + 1;
            if (currIndex < _photoList.Count)
            {
                _currImgIndex = currIndex;
                _currPhoto = _photoList[currIndex];
                LoadPhotoOrgImg(_currPhoto.FilePath);
                perBtn.IsEnabled = true;
                nextBtn.IsEnabled = true;
            }
            else
            {
                perBtn.IsEnabled = true;
                nextBtn.IsEnabled = false;
                return;
            }
        }

        /// <summary>
        /// Picks the fit for a new photo. Default uses the original-size scale when the photo is
        /// shorter than the viewer, and otherwise the identity transform, which shows the Uniform
        /// brush filling the window. OriginalSize and SuitWindow always use their own fit. With no
        /// invertible transform or no current photo it only logs.
        /// </summary>
        private void SetImageSizeAndArea(bool IsInit)
        {
            var imageTransformResource = MainGrid.FindResource("ImageTransformResource");
            var transGroup = imageTransformResource as TransformGroup;
            if (transGroup.Inverse != null && _currPhoto != null)
            {
                double perviewH = perViewer.ActualHeight;
                if (_prictureType == PictureShowType.Default)
                {
                    if (_currPhoto.OriginalHeigth < perviewH)
                    {
                        //图片以原始大小查看
                        MinPictureArea(transGroup, perviewH);
                    }
                    else
                    {
                        //图片适合窗口大小查看
                        ScaleTranslateImage(1, 0, 0);
                    }

                }
                else if (_prictureType == PictureShowType.OriginalSize)
                {
                    //图片以原始大小查看
                    MinPictureArea(transGroup, perviewH);
                }
                else if (_prictureType == PictureShowType.SuitWindow)
                {
                    //图片适合窗口大小查看
                    ScaleTranslateImage(1, 0, 0);
                }

            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Current Show Image ViewModel Is Null! Code Method Name:SyncPhotoUI.View.PhotosView.MinPictureArea.");
            }
        }

        //图片以原始大小查看
        private void ScaloriginalSize(TransformGroup group)
        {
            ContentControl rectangle = MasterImage;
            ScaleTranslateImage(1, 0, 0);
            TranslateTransform imageTt = (group.Children[1] as TranslateTransform);//平移
            Point m = new Point(rectangle.ActualWidth / 2, rectangle.ActualHeight / 2);
            Point n = group.Inverse.Transform(m);//e是点m在父级系的坐标
            double fangdaVal = (_currPhoto.OriginalWidth / 120) * 0.12 + 1;//方大倍数
            ScaleTransform scaleTt = (group.Children[0] as ScaleTransform);
            scaleTt.ScaleX = fangdaVal;
            scalex = scaleTt.ScaleX;
            scaleTt.ScaleY = fangdaVal;
            scaley = scaleTt.ScaleY;
            imageTt.X = (-1 * ((n.X * scaleTt.ScaleX) - m.X));
            imageTt.Y = (-1 * ((n.Y * scaleTt.ScaleY) - m.Y));
        }

        //图片以原始大小查看
        private void MinPictureArea(TransformGroup group, double perviewH)
        {
            double picH = 0;
            if (_currPhoto != null)
            {
                picH = _currPhoto.OriginalHeigth;
            }
            else
            {
                picH = 124;//获取备份图片的大小
            }

            if (picH == 0)
            {
                ScaleTranslateImage(1, 0, 0);
                return;
            }
            double virtualScale = Math.Round(picH / perviewH, 2);//计算缩放最小值
            ScaleTransform scaleTt = (group.Children[0] as ScaleTransform);
            scaleTt.ScaleX = virtualScale;
            scaleTt.ScaleY = virtualScale;
            scalex = scaleTt.ScaleX;
            scaley = scaleTt.ScaleY;
            TranslateTransform imageTt = (group.Children[1] as TranslateTransform);//平移
            imageTt.X = perViewer.ActualWidth / 2 - perViewer.ActualWidth * scalex / 2;
            imageTt.Y = perViewer.ActualHeight / 2 - picH / 2;
        }

        /// <summary>
        /// The chosen mode also applies to photos loaded later.
        /// </summary>
        private void originalImg_Click(object sender, RoutedEventArgs e)
        {
            if (_currPhoto == null)
            {
                return;
            }

            _prictureType = PictureShowType.OriginalSize;
            SetImageSizeAndArea(false);

        }

        /// <summary>
        /// Resets to the identity transform and brings the mirrored scale back to 1 to match.
        /// </summary>
        private void suitWindowImg_Click(object sender, RoutedEventArgs e)
        {
            _prictureType = PictureShowType.SuitWindow;
            ScaleTranslateImage(1, 0, 0);
            scalex = 1;
            scaley = 1;
        }

        /// <summary>
        /// Zooms in by 0.1 about the centre of MasterImage. n is taken from the current transform
        /// before the reset, and the new translation keeps it at the centre. Example: no pan, scale
        /// 1, MasterImage 800x600: m = n = (400,300), scale 1.1, X = 400 - 440 = -40, Y = 300 - 330
        /// = -30. There is no upper limit.
        /// </summary>
        private void zoomBtn_Click(object sender, RoutedEventArgs e)
        {
            TransformGroup transGroup = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
            ContentControl rectangle = MasterImage;
            Point m = new Point(rectangle.ActualWidth / 2, rectangle.ActualHeight / 2);
            Point n = transGroup.Inverse.Transform(m);//以image为基准系的m
            ScaleTranslateImage(1, 0, 0);
            scalex += 0.1;
            scaley += 0.1;
            double x = (-1 * ((n.X * scalex) - m.X));
            double y = (-1 * ((n.Y * scaley) - m.Y));
            ScaleTranslateImage(scalex, x, y);
        }

        private void narrowBtn_Click(object sender, RoutedEventArgs e)
        {
            // At or below the floor, further presses do nothing.
            if (scalex <= 0.2 || scaley <= 0.2)
            {
                return;
            }

            TransformGroup transGroup = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
            if (transGroup == null || transGroup.Inverse == null)
            {
                return;
            }
            ContentControl rectangle = MasterImage;
            Point m = new Point(rectangle.ActualWidth / 2, rectangle.ActualHeight / 2);
            Point n = transGroup.Inverse.Transform(m);//以image为基准系的m
            ScaleTransform scaleTt = (transGroup.Children[0] as ScaleTransform);//缩放
            double fLargeRatio = scaleTt.ScaleX;

            // The floor test reads the transform's own scale, but the step subtracts from the
            // mirrored scalex. Example: 0.25 - 0.1 = 0.15 is below 0.2, so both scales become 0.2.
            if (fLargeRatio - 0.1 < 0.2)
            {
                scalex = 0.2;
                scaley = 0.2;
                scaleTt.ScaleX = scalex;
                scaleTt.ScaleY = scaley;
            }
            else
            {
                scalex -= 0.1;
                scaley -= 0.1;
                scaleTt.ScaleX = scalex;
                scaleTt.ScaleY = scaley;
            }
            TranslateTransform imageTt = transGroup.Children[1] as TranslateTransform;//平移
            // Same centre-keeping translation as zoomBtn_Click, computed with the new scale.
            imageTt.X = (-1 * ((n.X * scaleTt.ScaleX) - m.X));//   -1乘是因为y轴和屏幕xy相反
            imageTt.Y = (-1 * ((n.Y * scaleTt.ScaleY) - m.Y));
        }

        /// <summary>
        /// Sets a uniform scale and a translation in one step. It does not touch scalex or scaley,
        /// so callers must keep those in step themselves.
        /// </summary>
        private void ScaleTranslateImage(double scanleValue, double transx, double transy)
        {
            TransformGroup transGroup = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
            if (transGroup != null && transGroup.Inverse != null)
            {
                ScaleTransform scaleTt = (transGroup.Children[0] as ScaleTransform);
                scaleTt.ScaleX = scanleValue;
                scaleTt.ScaleY = scanleValue;
                TranslateTransform imageTt = (transGroup.Children[1] as TranslateTransform);//平移
                imageTt.X = transx;
                imageTt.Y = transy;
            }
        }

        private void leftwhirlBtn_Click(object sender, RoutedEventArgs e)
        {
            if (LeftAngle < 360)
            {
                LeftAngle = LeftAngle + 90;
            }
            else
            {
                LeftAngle = 0;
            }

            // Each press re-rotates originalImage to the new absolute angle rather than adding 90
            // to the shown image.
            CommonRevolveMethod(LeftAngle);
        }

        private void rightwhirlBtn_Click(object sender, RoutedEventArgs e)
        {
            if (LeftAngle == 0)
            {
                LeftAngle = 270;
            }
            else
            {
                LeftAngle = LeftAngle - 90;
            }
            CommonRevolveMethod(LeftAngle);
        }

        /// <summary>
        /// Empties the shared photo list and drops the current photo before forcing a collection.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PhotoList.Clear();//清理当前播放图片集
            _currPhoto = null;
            GC.Collect();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking every key down handled during tunnelling keeps focused buttons and other
            // children from acting on key presses.
            e.Handled = true;
        }

        /// <summary>
        /// Left and Right call the photo stepping methods directly, without the _isBackupPhoto
        /// check the buttons apply. Setting Handled also stops normally registered bubbling KeyUp
        /// handlers from seeing the key.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                PrePhotosImage();
            }
            else if (e.Key == Key.Right)
            {
                NextPhotosImage();
            }
            else if (e.Key == Key.Escape)
            {
                Close();
            }
            e.Handled = true;
        }

        /// <summary>
        /// For backup photos this only moves the index and updates the buttons, with no image load.
        /// Otherwise it defers to PrePhotosImage.
        /// </summary>
        private void perBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this._isBackupPhoto)
            {
                int currIndex = _currImgIndex - 1;
                if (currIndex >= 0)
                {
                    _currImgIndex = currIndex;
                    perBtn.IsEnabled = true;
                    nextBtn.IsEnabled = true;
                }
                else
                {
                    perBtn.IsEnabled = false;
                    nextBtn.IsEnabled = true;
                    return;
                }
            }
            else
            {
                this.PrePhotosImage();
                return;
            }
        }

        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            // For backup photos next only disables itself; otherwise it defers to NextPhotosImage.
            if (this._isBackupPhoto)//是否备份照片
            {
                perBtn.IsEnabled = true;
                nextBtn.IsEnabled = false;
                return;
            }
            else
            {
                this.NextPhotosImage();
                return;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Arrow keys go through the button handlers, so the _isBackupPhoto rule applies here as
        /// well.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            if (e.Key == Key.Left)
            {
                this.perBtn_Click(sender, e);
            }
            if (e.Key == Key.Right)
            {
                this.nextBtn_Click(sender, e);
            }
        }
    }
}
