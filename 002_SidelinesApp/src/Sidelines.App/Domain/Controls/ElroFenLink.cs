/*
 * Clickable label configured through chained setters that each return the same instance. A tap
 * runs ClickAsync, which checks for an action and an enabled link, starts a timed disable,
 * optionally flashes a color, then runs the action and logs it through the app toolkit. Enabled
 * state and text color move together between BaseColor and the gray disabled color. A
 * permanent-disable flag overrides every timed re-enable and color restore.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sidelines.App.Domain.Controls
{
    public class ElroFenLink : ElroFenLabel
    {
        private System.Action _onClickAction = null;
        private bool _shouldFlashOnClick = false;
        private Color _flashColor;
        private int _clickDisableDurationMs;
        private bool _shouldUseDisabledColor = true;
        private bool _isPermanentlyDisabled = false;
        /// <summary>
        /// Set by each Disable call and cleared by Enable and at the start of DisableForAWhile, so
        /// a true value after the wait means something disabled the link meanwhile.
        /// </summary>
        private bool _disabledDuringCooldown = false;

        private App App => Service.AndroidHooks.App;
        private Service.Toolkit Toolkit => App.Toolkit;

        public ElroFenLink(
            string text,
            System.Action onClickAction = null,
            bool shouldFlashOnClick = true,
            FormattedString formattedText = null,
            bool bold = false,
            int clickDisableDurationMs = 1000,
            Color? customColor = null)
        {
            this.Text = text;
            this.FormattedText = formattedText;
            this.FontSize = Styling.StandardFontSize;
            this.FontFamily = bold ? Styling.FontBold : Styling.FontStandard;
            this._clickDisableDurationMs = clickDisableDurationMs;
            this._onClickAction = onClickAction;
            this._shouldFlashOnClick = shouldFlashOnClick;
            this._flashColor = Styling.ColorGreen;

            // customColor wins; otherwise no action gives gray and an action gives LinkColor, and
            // the choice is kept in BaseColor for later restores.
            var color = customColor ?? (onClickAction == null ? Styling.ColorVeryLightGray : Styling.LinkColor);
            BaseColor = color;
            this.TextColor = color;
            this.HorizontalOptions = LayoutOptions.Start;
            this.VerticalOptions = LayoutOptions.Center;
            this.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(ClickAsync)
            });
        }

        public ElroFenLink RedLink()
        {
            this.TextColor = BaseColor = Styling.ColorRed;
            return this;
        }

        public ElroFenLink LinkColor()
        {
            this.TextColor = BaseColor = Styling.LinkColor;
            return this;
        }

        public ElroFenLink GrayLink()
        {
            this.TextColor = BaseColor = Styling.ColorVeryLightGray;
            return this;
        }

        public ElroFenLink GreenLink()
        {
            this.TextColor = BaseColor = Styling.ColorGreen;
            return this;
        }

        public ElroFenLink Color(Color color)
        {
            this.TextColor = BaseColor = color;
            return this;
        }

        public ElroFenLink SetHeight(int height)
        {
            this.HeightRequest = height;
            return this;
        }

        public ElroFenLink HorizCenter()
        {
            this.HorizontalOptions = LayoutOptions.Center;
            this.HorizontalTextAlignment = TextAlignment.Center;
            return this;
        }

        public ElroFenLink HorizEnd()
        {
            this.HorizontalOptions = LayoutOptions.End;
            this.HorizontalTextAlignment = TextAlignment.End;
            return this;
        }

        /// <summary>
        /// Overrides any earlier color, including a custom constructor color.
        /// </summary>
        public ElroFenLink MakeClickable(System.Action onClickAction)
        {
            _onClickAction = onClickAction;
            this.TextColor = BaseColor = onClickAction != null ? Styling.LinkColor : Styling.ColorVeryLightGray;
            return this;
        }

        /// <summary>
        /// The flag is set first so pending cooldown re-enables and flash restores are skipped;
        /// clearing the recognizers stops taps from reaching ClickAsync.
        /// </summary>
        public void PermanentlyDisable()
        {
            _isPermanentlyDisabled = true;
            Disable();
            _onClickAction = () => { };
            GestureRecognizers.Clear();
            this.TextColor = BaseColor = Styling.ColorVeryLightGray;
        }

        /// <summary>
        /// Adds the view to this link's parent, not to the link, and does nothing unless that
        /// parent is a Layout&lt;View&gt;.
        /// </summary>
        public ElroFenLink AddToContainer(View view)
        {
            (Parent as Layout<View>)?.Children.Add(view);
            return this;
        }

        public ElroFenLink FlashColor(Color color)
        {
            _flashColor = color;
            return this;
        }

        public ElroFenLink DontGrayOnDisable()
        {
            _shouldUseDisabledColor = false;
            return this;
        }

        public ElroFenLink DontRecolorOnClick()
        {
            _shouldUseDisabledColor = false;
            _shouldFlashOnClick = false;
            return this;
        }

        public async void ClickAsync()
        {
            // Taps are ignored when there is no action, while IsEnabled is false from a cooldown
            // or Disable, or after PermanentlyDisable.
            if (_onClickAction != null && IsEnabled && !_isPermanentlyDisabled)
            {
                Toolkit.DelayWork();
                Toolkit.VibrateRequestReceived();
                var oldColor = BaseColor;
                // Disabling first makes a second tap during the cooldown fail the check above.
                // NoClickCooldown gives Task.Delay(0), which completes at once, so Enable runs
                // before the action does.
                DisableForAWhile(_clickDisableDurationMs);

                if (_shouldFlashOnClick)
                {
                    FlashInDifferentColor(oldColor);

                    //ensure the delay happens asynchronously so the above happens before the onclick
                    await Task.Delay(1);
                }

                // A throwing action is logged with its message and rethrown; from this async void
                // method the exception reaches the synchronization context, not a caller.
                try
                {
                    _onClickAction();
                    App.Toolkit.Tele($"Clicked link '{this.Text}'");
                }
                catch (Exception e)
                {
                    App.Toolkit.Tele($"ElroFenLink with text = {this.Text} was clicked and gave exception {e.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// Cooldown presets: 0 ms re-enables at once, and 250 ms shortens the default 1000 ms
        /// lockout.
        /// </summary>
        public ElroFenLink NoClickCooldown()
        {
            _clickDisableDurationMs = 0;
            return this;
        }

        public ElroFenLink ShortClickCooldown()
        {
            _clickDisableDurationMs = 250;
            return this;
        }
        
        public async void DisableForAWhile(int durationMs)
       {
           Disable();
           // Cleared after Disable set it, so only a Disable made during the wait blocks
           // re-enabling. For example, EnableWhen(false) 300 ms into a 1000 ms cooldown leaves the
           // link disabled.
           _disabledDuringCooldown = false;
           await Task.Delay(durationMs);
           if (!_isPermanentlyDisabled && !_disabledDuringCooldown)
               Enable();
       }
       
       /// <summary>
       /// Shows _flashColor for one second, then restores the given color unless the link was
       /// permanently disabled meanwhile.
       /// </summary>
       private async void FlashInDifferentColor(Color returnColor)
       {
           this.TextColor = _flashColor;
           await Task.Delay(1000);
           if (!_isPermanentlyDisabled)
               this.TextColor = returnColor;
       }

       public ElroFenLink EnableWhen(bool condition)
       {
           if (!condition) return Disable();
           return Enable();
       }

       public ElroFenLink Disable()
       {
           // Set even if the link is already disabled, so a running cooldown will not undo this
           // call.
           _disabledDuringCooldown = true;
           if (IsEnabled)
           {
               IsEnabled = false;
               SetDisabledColor();
           }
           return this; 
       }

       public ElroFenLink Enable()
       {
           _disabledDuringCooldown = false;
           if (!IsEnabled)
           {
               IsEnabled = true;
               SetEnabledColor();
           }
           return this;
       }

       /// <summary>
       /// Both color helpers do nothing after DontGrayOnDisable or DontRecolorOnClick, leaving
       /// TextColor unchanged.
       /// </summary>
       private void SetEnabledColor()
       {
           if (_shouldUseDisabledColor)
           {
               this.TextColor = BaseColor;
           }
       }

       private void SetDisabledColor()
       {
           if (_shouldUseDisabledColor)
           {
               this.TextColor = Styling.ColorVeryLightGray;
           }
       }

       /// <summary>
       /// Keeps the color in step with IsEnabled changes made anywhere, including bindings, not
       /// only through Disable and Enable.
       /// </summary>
       protected override void OnPropertyChanged(string propertyName = null)
       {
           base.OnPropertyChanged(propertyName);

           if (propertyName == nameof(IsEnabled))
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
    }
}
