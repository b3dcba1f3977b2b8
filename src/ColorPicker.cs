/*
 * Lets the user pick a colour with alpha from a saturation/lightness area, a hue strip, a
 * transparency value and a hex text field, and exposes the result as the bindable Color dependency
 * property. The working state is an HslColor instance. Mouse handlers and setters change its
 * components, and its PropertyChanged runs hslColor_PropertyChanged, which writes Color and
 * announces every derived property. Writes to Color from outside go the other way through
 * OnColorChanged, which replaces that instance. The isUserUpdate flag tells the two directions
 * apart.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;

namespace CausticsGeneratorGUI
{
    public partial class ColorPicker : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region PropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Two-way binding by default lets a bound source receive picks without an explicit mode,
        /// and OnColorChanged runs when the stored value changes.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color",
                                                                                              typeof(Color),
                                                                                              typeof(ColorPicker),
                                                                                              new FrameworkPropertyMetadata(new Color(),
                                                                                                                            System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                            OnColorChanged));

        public Color Color
        {
            get
            {
                return (Color)GetValue(ColorProperty);

            }
            set
            {
                SetValue(ColorProperty, value);
            }

        }

        bool isUserUpdate = false;
        /// <summary>
        /// The constructor order is hue, saturation, lightness, so this starts at zero lightness,
        /// which ConvertFromHsl renders as black.
        /// </summary>
        private HslColor hslColor = new HslColor(0.6, 0.65, 0);
        /// <summary>
        /// Ranges from 0 for opaque to 1 for fully transparent, and is kept apart from hslColor
        /// because HslColor has no alpha.
        /// </summary>
        private double transparency;

        public HslColor HslColor
        {
            get
            {
                return hslColor;
            }
        }
        
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker cpicker = (ColorPicker)d;
            // This is skipped during internal writes, because converting back to HSL would reset
            // the hue to 0 for any grey and replace the instance being edited.
            if (!cpicker.isUserUpdate)
            {

                Color newColor = (Color)e.NewValue;
                cpicker.hslColor = CausticsGeneratorGUI.HslColor.ConvertToHls(newColor);
                // The handler is attached before Transparency is set. The update that Transparency
                // triggers therefore reaches hslColor_PropertyChanged and writes the round-tripped
                // colour back.
                cpicker.hslColor.PropertyChanged += cpicker.hslColor_PropertyChanged;

                
                // Alpha maps inversely, so A = 255 gives 0 and A = 0 gives 1.
                cpicker.Transparency = 1d - (newColor.A / 255d);


                
            }
        }

        public Color HueColor
        {
            get
            {
                return HslColor.ConvertFromHsl(new HslColor(hslColor.Hue, 1.0, 0.55));
            }
        }

        /// <summary>
        /// Hue 0..1 maps onto 0..128 pixels, less half the cursor height so the cursor is centred;
        /// for example, hue 0.5 puts its middle at 64.
        /// </summary>
        public int HuePosition
        {
            get
            {    
               return (int)((hslColor.Hue * 128) - (LeftHueCursor.Height / 2));
            }
            set
            {  
            }
        }

        public int LightnessPosition
        {
            get
            {
                // Inverts the colour-area mapping, lightness = (1 - y/128)(1 - x/256), where x/256
                // equals saturation/2. For example, saturation 0.5 and lightness 0.5625 give 1 -
                // 0.5625/0.75 = 0.25, so y = 32 before centring.
                return (int)(((1 - ((hslColor.Lightness) / (1 - (hslColor.Saturation / 2)))) * 128) - (ColorCursor.Height / 2));
            }
            set
            {
            }
        }

        public int SaturationPosition
        {
            get 
            {
                return (int)((hslColor.Saturation * 128) - (ColorCursor.Width / 2));
            }
            set
            {
            }
        }

        public double Transparency
        {
            get
            {
                return transparency;
            }
            set
            {
                transparency = value;
                OnPropertyChanged("Transparency");
                // Reassigning the same hue raises HslColor.PropertyChanged, which rebuilds Color
                // with the new alpha.
                hslColor.Hue = hslColor.Hue;
            }
        }

        public string WebColorText
        {
            get
            {
                return string.Format("#{0:X2}{1:X2}{2:X2}", Color.R, Color.G, Color.B);
            }

            set
            {
                string hexDigits = value.TrimStart(new char[] { '#' });

                // Shorter input is ignored, and only the last six digits are read. With
                // "#80FF8000" the leading 80 is dropped, giving red FF, green 80 and blue 00. A
                // non-hex digit makes byte.Parse throw a FormatException.
                if (hexDigits.Length >= 6)
                {
                    byte blue = byte.Parse(hexDigits.Substring(hexDigits.Length - 2, 2), System.Globalization.NumberStyles.HexNumber);
                    byte green = byte.Parse(hexDigits.Substring(hexDigits.Length - 4, 2), System.Globalization.NumberStyles.HexNumber);
                    byte red = byte.Parse(hexDigits.Substring(hexDigits.Length - 6, 2), System.Globalization.NumberStyles.HexNumber);

                    // This write goes through OnColorChanged, which rebuilds hslColor. Because
                    // FromRgb yields full alpha, Transparency resets to 0.
                    Color = Color.FromRgb(red, green, blue);
                    
                    isUserUpdate = true;
                    Color = Color.FromRgb(red, green, blue);
                    isUserUpdate = false;
                }
            }
        }

        /// <summary>
        /// Central update path: converts the HSL state to RGB and adds alpha from transparency, so
        /// transparency 0 gives alpha 255. It writes Color with isUserUpdate set so that hslColor
        /// is kept, then announces every derived property. The arguments are unused, which lets
        /// ColorPicker_Loaded pass null.
        /// </summary>
        private void hslColor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            System.Windows.Media.Color newcolor = CausticsGeneratorGUI.HslColor.ConvertFromHsl(hslColor);
            newcolor.A = (byte)((1d - transparency) * 255);

            isUserUpdate = true;
            Color = newcolor;
            isUserUpdate = false;

            OnPropertyChanged("Color");
            OnPropertyChanged("HueColor");
            OnPropertyChanged("HuePosition");
            OnPropertyChanged("LightnessPosition");
            OnPropertyChanged("SaturationPosition");
            OnPropertyChanged("Transparency");
            OnPropertyChanged("WebColorText");
        }

        void ColorSelector_MouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                int x = (int)e.GetPosition((IInputElement)sender).X;
                int y = (int)e.GetPosition((IInputElement)sender).Y;

                x = Math.Min(128, Math.Max(0, x));
                y = Math.Min(128, Math.Max(0, y));

                // At the right edge x = 128, lightness tops out at 0.5 at full saturation, so the
                // top right is the pure hue, the left edge is a white-to-black grey ramp and the
                // bottom row is black. For example, x = 64, y = 32 gives saturation 0.5 and
                // lightness 0.75 * 0.75 = 0.5625.
                hslColor.Lightness = (1 - (y / 128.0)) * (1 - (x / 256.0));
                hslColor.Saturation = (x) / 128.0;
            }
        }

        void ColorSelector_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int x = (int)e.GetPosition((IInputElement)sender).X;
            int y = (int)e.GetPosition((IInputElement)sender).Y;

            x = Math.Min(128, Math.Max(0, x));
            y = Math.Min(128, Math.Max(0, y));

            hslColor.Lightness = (1 - (y / 128.0)) * (1-(x / 256.0));
            hslColor.Saturation = (x) / 128.0;

            // Capturing the mouse keeps MouseMove and MouseUp arriving while the pointer leaves
            // the area during a drag; the clamping in the move handler then holds values inside
            // 0..128.
            ColorSelector.CaptureMouse();
        }

        void ColorSelector_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ColorSelector.ReleaseMouseCapture();
        }

        void HueCursor_MouseMove(object sender, MouseEventArgs e)
        {
            
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                int y = (int)e.GetPosition((IInputElement)sender).Y;
                y = Math.Min(128, Math.Max(0, y));
                hslColor.Hue = (y / 128.0);
            }
        }

        void HueCursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int y = (int)e.GetPosition((IInputElement)sender).Y;
            y = Math.Min(128, Math.Max(0, y));
            hslColor.Hue = (y / 128.0);

            HueSelector.CaptureMouse();
        }

        void HueSelector_MouseUp(object sender, MouseButtonEventArgs e)
        {
            HueSelector.ReleaseMouseCapture();
        }

        private void ColorPickerRoot_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus bubbles up from inner elements, so the picker hides only once focus has
            // left the whole control.
            if (ColorPickerRoot.IsKeyboardFocusWithin == false)
            {
                this.HideColorPicker();
            }
        }

        public ColorPicker()
        {
            
            InitializeComponent();
            // Bindings inside the root resolve against this control, and PropertyChanged keeps its
            // non-dependency properties in step.
            ColorPickerRoot.DataContext = this;
           
            hslColor.PropertyChanged += hslColor_PropertyChanged;
            this.Loaded += ColorPicker_Loaded;

            PickerGrid.Visibility = System.Windows.Visibility.Collapsed;


            HueSelector.MouseDown += HueCursor_MouseDown;
            HueSelector.MouseUp += HueSelector_MouseUp;
            HueSelector.MouseMove += HueCursor_MouseMove;

            ColorSelector.MouseDown += ColorSelector_MouseDown;
            ColorSelector.MouseUp += ColorSelector_MouseUp;
            ColorSelector.MouseMove += ColorSelector_MouseMove;
        }

        void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Once loaded, pushes the current HSL state into Color and all derived properties.
            hslColor_PropertyChanged(this, null);
        }

        public void HideColorPicker()
        {
            PickerGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ToggleShowButton_Click(object sender, RoutedEventArgs e)
        {
            if (PickerGrid.Visibility != System.Windows.Visibility.Collapsed)
            {
                PickerGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                PickerGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
