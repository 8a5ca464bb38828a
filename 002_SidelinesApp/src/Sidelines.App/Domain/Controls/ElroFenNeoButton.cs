/*
 * A tappable framed label used as a button. Taps run ClickAsync, which ignores taps while the
 * button is disabled or cooling down. Otherwise it starts an optional cooldown, flashes the
 * border, nudges the label margin for 5 ms, and then invokes the action and reports it through
 * Toolkit.Tele. Fluent methods adjust colors, fonts, margins and the cooldown after construction.
 * BaseTextColor is the color that returns whenever the button becomes enabled again. Color and
 * text changes are passed to Toolkit.Uif. Two bindable properties let bindings drive the text and
 * the text color.
 */
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sidelines.App.Domain.Controls
{
    public class ElroFenNeoButton : Frame
    {
        private readonly Action _onClickAction;
        private readonly string _text;
        /// <summary>
        /// The border returns to this color after each flash. SetBorderColor updates it.
        /// </summary>
        private Color _baseBorderColor;
        private string _fontFamily;
        private double _fontSize;
        private readonly Label _label;
        private readonly Color _flashColor;
        /// <summary>
        /// These margins set the label's starting Thickness, and SetTextMarginTop uses the vertical
        /// one as its base.
        /// </summary>
        private int _baseTextVerticalMargin = 10;
        private int _baseTextHorizontalMargin = 15;
        /// <summary>
        /// 0 means no cooldown. ShortClickCooldown sets 250 and NoClickCooldown sets 0. Either
        /// affects only later clicks.
        /// </summary>
        private int _clickCooldownMs;
        /// <summary>
        /// Starts at DateTime's default (MinValue), so the first tap always passes the cooldown
        /// check.
        /// </summary>
        private DateTime _isOnCooldownUntilUtc;

        private App App => AndroidHooks.App;
        public Color BaseTextColor { get; set; }
        private Toolkit Toolkit => App.Toolkit;

        public ElroFenNeoButton(string text, Action onClickAction, int clickCooldownMs)
        {
            _text = text;
            _fontFamily = "fontbold";
            BaseTextColor = Styling.LinkColor;
            _clickCooldownMs = clickCooldownMs;
            _onClickAction = onClickAction;
            _flashColor = Styling.ColorGreen;
            _fontSize = 13;
            _baseBorderColor = Styling.ColorEvenLessLightGray;

            _label = new Label
            {
                Text = _text,
                FontSize = _fontSize,
                FontFamily = _fontFamily,
                TextTransform = TextTransform.Uppercase,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = BaseTextColor = onClickAction != null ? Styling.LinkColor : Styling.ColorVeryLightGray,
                Margin = new Thickness(_baseTextHorizontalMargin, _baseTextVerticalMargin,
                    _baseTextHorizontalMargin, _baseTextVerticalMargin)
            }.HorizCenter();

            CornerRadius = 3.0f;
            BorderColor = _baseBorderColor;
            Padding = new Thickness(0);
            Margin = new Thickness(0);
            // Color.FromHex reads eight digits as alpha followed by RGB, so this background is
            // partly transparent.
            BackgroundColor = Color.FromHex("#930c0c0c");
            
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(ClickAsync)
            });
            
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = _label;
        }

        public async void ClickAsync()
        {
            // With no action, or while disabled, a tap does nothing at all: no flash, no vibration
            // and no telemetry.
            if (_onClickAction != null && IsEnabled)
            {
                // don't allow multiple clicks durnig cooldown
                if (_isOnCooldownUntilUtc >= DateTime.UtcNow)
                    return;
                
                Toolkit.DelayWork();
                
                // start click cooldown, and update colors to notify button was clicked (by flashing)
                if (_clickCooldownMs > 0)
                    StartCooldownMs(_clickCooldownMs);
                FlashOnClicked();
                    
                // vibrate to notify button was pressed (for mobile)
                Toolkit.VibrateRequestReceived();
                
                // teensy bit of class on click to show the user something happened
                var marginAdjustment = _clickCooldownMs > 0 ? 0.4 : 0.2;
                _label.Margin = new Thickness(
                    _label.Margin.Left, _label.Margin.Top + marginAdjustment, 
                    _label.Margin.Right, _label.Margin.Bottom + marginAdjustment);
                await Task.Delay(5);
                _label.Margin = new Thickness(
                    _label.Margin.Left, _label.Margin.Top - marginAdjustment, 
                    _label.Margin.Right, _label.Margin.Bottom - marginAdjustment);
                
                // invoke the action
                try
                {
                    // Telemetry for the click is sent only if the action returns without throwing.
                    _onClickAction.Invoke();
                    App.Toolkit.Tele($"Clicked neo button '{_text}'");            
                }
                catch (Exception e)
                {
                    App.Toolkit.Tele($"ElroFenNeoButton with text = {_text} was clicked and gave exception {e.Message}");            
                    // The exception is reported through Tele first and then rethrown from this
                    // async void method.
                    throw;
                }
            }
        }
        
        /// <summary>
        /// The flash length depends on the cooldown setting: 200 ms with a cooldown and 15 ms
        /// without. Both branches restore _baseBorderColor.
        /// </summary>
        private void FlashOnClicked()
        {
            Toolkit.Uif(async () =>
            {
                // if cooldown, flash for 200ms and put back the original
                if (_clickCooldownMs > 0)
                {
                    BorderColor = _flashColor;
                    await Task.Delay(200);
                    BorderColor = _baseBorderColor;
                }
                // else, just flash quickly
                else
                {
                    BorderColor = _flashColor;
                    await Task.Delay(15);
                    BorderColor = _baseBorderColor;
                }
            });
        }

        public ElroFenNeoButton NoClickCooldown()
        {
            _clickCooldownMs = 0;
            return this;
        }
        
        public ElroFenNeoButton ShortClickCooldown()
        {
            _clickCooldownMs = 250;
            return this;
        }

        /// <summary>
        /// Sets the deadline and the gray text color, and then waits out the delay. The loop
        /// re-checks the deadline every 5 ms because a later call can push it back. For example, a
        /// 250 ms call at t=0 and another at t=100 keep the first one waiting until t=350. The
        /// enabled color is restored only if the button is still enabled.
        /// </summary>
        public async void StartCooldownMs(int numMilliSec)
        {
            // begin cooldown period
            _isOnCooldownUntilUtc = DateTime.UtcNow.AddMilliseconds(numMilliSec);
            // old color to designate 'not possible/inactive'
            SetDisabledColor();
            // wait for cooldown to finish
            await Task.Delay(numMilliSec);
            // wait until the cooldown has passed, then reset the color
            while (DateTime.UtcNow < _isOnCooldownUntilUtc)
            {
                await Task.Delay(5);
            }

            if (IsEnabled)
            {
                SetEnabledColor();
            }
        }

        public void StartCooldownSec(int numSeconds)
        {
            // Converts seconds to milliseconds, so 3 seconds becomes 3000 ms.
            StartCooldownMs(1000 * numSeconds);
        }

        public ElroFenNeoButton EnableWhen(bool condition)
        {
            if (!condition)
            {
                return Disable();
            }

            return Enable();
        }

        public ElroFenNeoButton Disable()
        {
            // Setting IsEnabled also triggers OnPropertyChanged, which applies the same disabled
            // color again.
            IsEnabled = false;
            SetDisabledColor();
            return this;
        }

        public ElroFenNeoButton Enable()
        {
            IsEnabled = true;
            SetEnabledColor();
            return this;
        }

        private void SetEnabledColor()
        {
            Toolkit.Uif(() =>
            {
                // Uses BaseTextColor, so a color chosen through SetTextColor, Red or Green
                // survives disable and enable cycles.
                _label.TextColor = BaseTextColor;    
            });
        }
        
        private void SetDisabledColor()
        {
            Toolkit.Uif(() =>
            {
                _label.TextColor = Styling.ColorVeryLightGray;
            });
        }

        /// <summary>
        /// The getter reads the label directly. The setter passes the new text to Toolkit.Uif.
        /// </summary>
        public string Text
        {
            get => _label?.Text;
            set
            {
                if (_label != null)
                {
                    Toolkit.Uif(() =>
                    {
                        _label.Text = value;
                    });
                }
            }
        }

        public ElroFenNeoButton SetTextColor(Color color)
        {
            Toolkit.Uif(() =>
            {
                // Updates both the label and BaseTextColor. On a disabled button this also
                // replaces the gray text until the next disable.
                _label.TextColor = BaseTextColor = color;    
            });
            return this;
        }
        
        public ElroFenNeoButton Red()
        {
            return SetTextColor(Styling.ColorRed);
        }

        public ElroFenNeoButton Green()
        {
            return SetTextColor(Styling.ColorGreen);
        }

        public ElroFenNeoButton SetTextMarginTop(double margin)
        {
            Toolkit.Uif(() =>
            {
                // The offset is added to the base vertical margin, so an argument of 5 gives a top
                // margin of 15.
                _label.MarginTop(_baseTextVerticalMargin + margin);
            });
            return this;
        }

        public ElroFenNeoButton FontFamily(string fontFamily)
        {
            Toolkit.Uif(() =>
            {
                _label.FontFamily = _fontFamily = fontFamily;
            });

            return this;
        }

        public ElroFenNeoButton FontSize(double fontSize)
        {
            Toolkit.Uif(() =>
            {
                _label.FontSize = _fontSize = fontSize;
            });
            return this;
        }

        public ElroFenNeoButton SetBorderColor(Color color)
        {
            Toolkit.Uif(() =>
            {
                // Updating _baseBorderColor too makes later flashes return to this new color.
                BorderColor = _baseBorderColor = color;
            });
            return this;
        }
        
        public ElroFenNeoButton SetBackgroundColor(Color color)
        {
            Toolkit.Uif(() =>
            {
                BackgroundColor = color;
            });
            return this;
        }
        
        /// <summary>
        /// Keeps the text color in step with IsEnabled however it changes, including through
        /// bindings.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "IsEnabled")
            {
                if (IsEnabled)
                {
                    SetEnabledColor();
                }
                else
                {
                    SetDisabledColor();
                }
            }
        }

        #region Some Data Bindings
        
        /// <summary>
        /// A bound string reaches the button through CustomTextChanged, which sets Text. The
        /// CustomTextProp auto-property holds a separate value of its own.
        /// </summary>
        public static readonly BindableProperty CustomTextProperty = BindableProperty.Create(
            "CustomTextProp", 
            typeof(string), 
            typeof(ElroFenNeoButton),
            null,
            BindingMode.OneWay,
            propertyChanged:CustomTextChanged);
        
        public string CustomTextProp { get; set; }
        
        private static void CustomTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenNeoButton view)
            {
                view.Text = (string) newvalue;
            }
        }

        /// <summary>
        /// Registered under the name "BaseTextColor". A bound color is applied through
        /// SetTextColor, which also becomes the color restored on enable.
        /// </summary>
        public static readonly BindableProperty CustomTextColorProperty = BindableProperty.Create(
            "BaseTextColor",
            typeof(Color),
            typeof(ElroFenNeoButton),
            null,
            BindingMode.OneWay,
            propertyChanged: CustomTextColorPropChanged);
        
        
        private static void CustomTextColorPropChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ElroFenNeoButton view)
            {
                view.SetTextColor((Color) newvalue);
            }
        }
        
        #endregion
    }
}
