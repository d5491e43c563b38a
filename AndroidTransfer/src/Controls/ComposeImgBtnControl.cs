/*
 * Extends Button with dependency properties for an icon string, a caption, its visibility and
 * thickness, and caption, border and background brushes for each of the normal, hover, pressed and
 * disabled states. The class holds no logic of its own: each value is a registered dependency
 * property with a CLR wrapper, and the control's look comes from the style the static constructor
 * ties to this type. Each property is registered with AffectsRender, so a change from code, a
 * binding or a style invalidates the control's rendering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AndroidTransfer.Controls
{
    internal class ComposeImgBtnControl:Button
    {
        /// <summary>
        /// Each registered name must match its wrapper property name below, because XAML and
        /// bindings find a dependency property by that string. The icon defaults to an empty
        /// string, not null.
        /// </summary>
        public static readonly DependencyProperty NormalIConProperty =
            DependencyProperty.Register("NormalICon", typeof(string),
                 typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(""
                    , FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Caption text, empty by default.
        /// </summary>
        public static readonly DependencyProperty BtnTextContentProperty =
          DependencyProperty.Register("BtnTextContent", typeof(string),
               typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(""
                  , FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Caption visibility defaults to Visible, so the caption shows unless Collapsed or Hidden
        /// is set.
        /// </summary>
        public static readonly DependencyProperty BtnTextVisibilityProperty =
           DependencyProperty.Register("BtnTextVisibility", typeof(Visibility),
                typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(Visibility.Visible
                   , FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Caption thickness is zero on all four sides by default.
        /// </summary>
        public static readonly DependencyProperty BtnTextThicknessProperty =
         DependencyProperty.Register("BtnTextThickness", typeof(Thickness),
              typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new Thickness(0)
                 , FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Caption brushes, one per button state. All four default to white, so a state looks the
        /// same as normal until its own brush is set.
        /// </summary>
        public static readonly DependencyProperty BtnTextNormalColorProperty =
        DependencyProperty.Register("BtnTextNormalColor", typeof(Brush),
             typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White)
                , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextHoverColorProperty =
       DependencyProperty.Register("BtnTextHoverColor", typeof(Brush),
            typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White)
               , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextPressedColorProperty =
     DependencyProperty.Register("BtnTextPressedColor", typeof(Brush),
          typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White)
             , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextDisabledColorProperty =
    DependencyProperty.Register("BtnTextDisabledColor", typeof(Brush),
         typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White)
            , FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Border brushes per state, all black by default.
        /// </summary>
        public static readonly DependencyProperty BtnTextNormalBorderBrushProperty =
         DependencyProperty.Register("BtnTextNormalBorderBrush", typeof(Brush),
              typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
                 , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextHoverBorderBrushProperty =
       DependencyProperty.Register("BtnTextHoverBorderBrush", typeof(Brush),
            typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
               , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextPressedBorderBrushProperty =
     DependencyProperty.Register("BtnTextPressedBorderBrush", typeof(Brush),
          typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
             , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextDisabledBorderBrushProperty =
    DependencyProperty.Register("BtnTextDisabledBorderBrush", typeof(Brush),
         typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
            , FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Background brushes per state, also all black by default, so with no overrides the
        /// caption is white on black.
        /// </summary>
        public static readonly DependencyProperty BtnTextNormalBackgroundProperty =
       DependencyProperty.Register("BtnTextNormalBackground", typeof(Brush),
            typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
               , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextHoverBackgroundProperty =
        DependencyProperty.Register("BtnTextHoverBackground", typeof(Brush),
             typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
                , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextPressedBackgroundProperty =
       DependencyProperty.Register("BtnTextPressedBackground", typeof(Brush),
            typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
               , FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BtnTextDisabledBackgroundProperty =
      DependencyProperty.Register("BtnTextDisabledBackground", typeof(Brush),
           typeof(ComposeImgBtnControl), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)
              , FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Overriding DefaultStyleKey makes WPF apply a style keyed by ComposeImgBtnControl from
        /// the theme resources instead of the Button style.
        /// </summary>
        static ComposeImgBtnControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComposeImgBtnControl),
                new FrameworkPropertyMetadata(typeof(ComposeImgBtnControl)));
        }

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue. XAML, bindings and styles set the
        /// dependency property directly and bypass the setter, so logic added to a wrapper would
        /// not run for them.
        /// </summary>
        public string NormalICon
        {
            get { return (string)GetValue(NormalIConProperty); }
            set { SetValue(NormalIConProperty, value); }
        }
        public string BtnTextContent
        {
            get { return (string)GetValue(BtnTextContentProperty); }
            set { SetValue(BtnTextContentProperty, value); }
        }
        /// <summary>
        /// Visibility is an enum, so the cast from GetValue cannot fail; it returns whatever was
        /// set, or Visible if nothing was.
        /// </summary>
        public Visibility BtnTextVisibility
        {
            get { return (Visibility)GetValue(BtnTextVisibilityProperty); }
            set { SetValue(BtnTextVisibilityProperty, value); }
        }
        /// <summary>
        /// Thickness is a struct, so the getter returns a copy; changing one side means passing a
        /// new Thickness to the setter.
        /// </summary>
        public Thickness BtnTextThickness
        {
            get { return (Thickness)GetValue(BtnTextThicknessProperty); }
            set { SetValue(BtnTextThicknessProperty, value); }
        }
        /// <summary>
        /// The brush getters return whatever is stored, null included if null was set; they do not
        /// fall back to the default brush.
        /// </summary>
        public Brush BtnTextNormalColor
        {
            get { return (Brush)GetValue(BtnTextNormalColorProperty); }
            set { SetValue(BtnTextNormalColorProperty, value); }
        }
        public Brush BtnTextHoverColor
        {
            get { return (Brush)GetValue(BtnTextHoverColorProperty); }
            set { SetValue(BtnTextHoverColorProperty, value); }
        }
        public Brush BtnTextPressedColor
        {
            get { return (Brush)GetValue(BtnTextPressedColorProperty); }
            set { SetValue(BtnTextPressedColorProperty, value); }
        }
        public Brush BtnTextDisabledColor
        {
            get { return (Brush)GetValue(BtnTextDisabledColorProperty); }
            set { SetValue(BtnTextDisabledColorProperty, value); }
        }


        /// <summary>
        /// Border brush wrappers, in the same normal, hover, pressed, disabled order as the caption
        /// brushes.
        /// </summary>
        public Brush BtnTextNormalBorderBrush
        {
            get { return (Brush)GetValue(BtnTextNormalBorderBrushProperty); }
            set { SetValue(BtnTextNormalBorderBrushProperty, value); }
        }
        public Brush BtnTextHoverBorderBrush
        {
            get { return (Brush)GetValue(BtnTextHoverBorderBrushProperty); }
            set { SetValue(BtnTextHoverBorderBrushProperty, value); }
        }
        public Brush BtnTextPressedBorderBrush
        {
            get { return (Brush)GetValue(BtnTextPressedBorderBrushProperty); }
            set { SetValue(BtnTextPressedBorderBrushProperty, value); }
        }
        public Brush BtnTextDisabledBorderBrush
        {
            get { return (Brush)GetValue(BtnTextDisabledBorderBrushProperty); }
            set { SetValue(BtnTextDisabledBorderBrushProperty, value); }
        }

        /// <summary>
        /// Background brush wrappers; these values are kept apart from the inherited
        /// Button.Background property.
        /// </summary>
        public Brush BtnTextNormalBackground
        {
            get { return (Brush)GetValue(BtnTextNormalBackgroundProperty); }
            set { SetValue(BtnTextNormalBackgroundProperty, value); }
        }
        public Brush BtnTextHoverBackground
        {
            get { return (Brush)GetValue(BtnTextHoverBackgroundProperty); }
            set { SetValue(BtnTextHoverBackgroundProperty, value); }
        }
        public Brush BtnTextPressedBackground
        {
            get { return (Brush)GetValue(BtnTextPressedBackgroundProperty); }
            set { SetValue(BtnTextPressedBackgroundProperty, value); }
        }
        public Brush BtnTextDisabledBackground
        {
            get { return (Brush)GetValue(BtnTextDisabledBackgroundProperty); }
            set { SetValue(BtnTextDisabledBackgroundProperty, value); }
        }

    }
}
