/*
 * Holds the menu item colors for the feats screen's section switcher. Section 1 paints the weekly
 * item green, section 3 paints the spotlight item green, and any other number, such as 2, leaves
 * both in link color.
 */
using System;
using Sidelines.App.Domain;
using Sidelines.App.DisplayManager.Base;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Home
{
    public class DmFeats : DmBase
    {
        private Color _colorMenuItemWeekly;
        private Color _colorMenuItemSpotlight;

        public Color ColorMenuItemWeekly
        {
            get => _colorMenuItemWeekly;
            set => SetProperty(ref _colorMenuItemWeekly, value, nameof(ColorMenuItemWeekly));
        }

        public Color ColorMenuItemSpotlight
        {
            get => _colorMenuItemSpotlight;
            set => SetProperty(ref _colorMenuItemSpotlight, value, nameof(ColorMenuItemSpotlight));
        }

        public void OnSwitchedSection(int sectionNum)
        {
            ColorMenuItemWeekly = sectionNum == 1 ? Styling.ColorGreen : Styling.LinkColor;
            ColorMenuItemSpotlight = sectionNum == 3 ? Styling.ColorGreen : Styling.LinkColor;
        }

        /// <summary>
        /// Nothing is subscribed, so cleanup just returns the instance.
        /// </summary>
        public IDisposable Cleanup()
        {
            return this;
        }
    }
}
