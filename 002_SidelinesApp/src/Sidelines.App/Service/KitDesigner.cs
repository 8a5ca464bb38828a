/*
 * Lets the user edit a club's home and away shirt. Each shirt has a background colour, one of 44
 * overlay designs with its own RGBA colour, and an optional horizontal flip. The constructor loads
 * both kits from the ClubInfo JSON, or uses defaults, and builds controls whose handlers write
 * straight into whichever kit `_kit` points at and recolour the preview. OpenKitDesigner lays out
 * the popup and calls SetHome first, so `_kit` is set before anything reads it. The Home and Away
 * links swap `_kit` and push its values back into the controls. Saving sends both kits to the Api
 * and, on success, stores the returned JSON in ClubInfo.
 */
using Microsoft.Extensions.Logging;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.GridLength;
using Sidelines.ViewModels;
using static Sidelines.App.Domain.Styling;

namespace Sidelines.App.Service
{
    /// <summary>
    /// A content page used here only as a builder for the designer popup; OpenKitDesigner must run
    /// before any handler fires, since `_kit` starts unset.
    /// </summary>
    public class KitDesigner : ElroFenContentPage
    {
        /// <summary>
        /// Designs are numbered 1 to NumDesigns, and the previous and next links wrap around this
        /// bound.
        /// </summary>
        private const int NumDesigns = 44;

        /// <summary>
        /// A reference to `_kitHome` or `_kitAway`, not a copy, so edits land directly in those
        /// objects and each kit keeps its edits while the user switches between them. Only SetHome
        /// and SetAway assign it.
        /// </summary>
        private KitVm _kit;
        private readonly KitVm _kitHome;
        private readonly KitVm _kitAway;
        /// <summary>
        /// Used only to colour the Home and Away links in OnSelectedKitChanged.
        /// </summary>
        private bool _isHome;

        private readonly ElroFenLink _lnkHome;
        private readonly ElroFenLink _lnkAway;

        private readonly IconView _shirtDesign;
        private readonly IconView _shirtBg;
        private readonly Image _shirtOutline;

        private readonly Label _lblShirtBgRed;
        private readonly Label _lblShirtBgGreen;
        private readonly Label _lblShirtBgBlue;
        private readonly Slider _sliderShirtBgRed;
        private readonly Slider _sliderShirtBgGreen;
        private readonly Slider _sliderShirtBgBlue;

        private readonly ElroFenLink _lnkShirtDesignRotate;
        private readonly Label _lblShirtDesignName;
        private readonly Label _lblShirtDesignRed;
        private readonly Label _lblShirtDesignGreen;
        private readonly Label _lblShirtDesignBlue;
        private readonly Label _lblShirtDesignAlpha;
        private readonly Slider _sliderShirtDesignRed;
        private readonly Slider _sliderShirtDesignGreen;
        private readonly Slider _sliderShirtDesignBlue;
        private readonly Slider _sliderShirtDesignAlpha;

        public KitDesigner() : base(false, false)
        {
            // Both kits are read once, from the ClubInfo present when the page is constructed;
            // later ClubInfo changes are not picked up by this instance.
            _kitHome = LoadKitFromClubInfo(true);
            _kitAway = LoadKitFromClubInfo(false);

            _lnkHome = ElroFenLink("Home", SetHome)
                .UpperSmall()
                .NoClickCooldown()
                .DontRecolorOnClick();

            _lnkAway = ElroFenLink("Away", SetAway)
                .UpperSmall()
                .NoClickCooldown()
                .DontRecolorOnClick();

            // The background, design and outline images share one height so that they line up when
            // stacked in one grid cell.
            var shirtImgHeight = Toolkit.HeightAsPercent(25);

            // Its Source is assigned later by OnShirtDesignNumChanged, from the current kit's
            // design number.
            _shirtDesign = new IconView
            {
                HeightRequest = shirtImgHeight,
            };

            _shirtBg = new IconView
            {
                HeightRequest = shirtImgHeight,
                Source = Toolkit.Resource("kit_shirt_bg.png"),
            };

            _shirtOutline = Image(Toolkit.Resource("kit_shirt_outline.png"), shirtImgHeight);

            // These labels start at "0" and are rewritten by the matching slider handlers.
            _lblShirtBgRed = VeryLightGrayLabel("0").Smaller().AirLeftMedium();
            _lblShirtBgGreen = VeryLightGrayLabel("0").Smaller().AirLeftMedium();
            _lblShirtBgBlue = VeryLightGrayLabel("0").Smaller().AirLeftMedium();

            // Clamps the slider value to 0..255 before the byte cast, which truncates (127.8
            // becomes 127). It then rebuilds the preview colour from all three stored channels, so
            // each slider changes only its own channel.
            _sliderShirtBgRed = Slider(e =>
            {
                _kit.ShirtBgColor.Red = (byte)e.NewValue.AtLeast(0).AtMost(255);
                _lblShirtBgRed.Text = _kit.ShirtBgColor.Red.ToString();
                _shirtBg.Foreground = Color.FromRgb(_kit.ShirtBgColor.Red, _kit.ShirtBgColor.Green, _kit.ShirtBgColor.Blue);
            }, 0, 255);

            _sliderShirtBgGreen = Slider(e =>
            {
                _kit.ShirtBgColor.Green = (byte)e.NewValue.AtLeast(0).AtMost(255);
                _lblShirtBgGreen.Text = _kit.ShirtBgColor.Green.ToString();
                _shirtBg.Foreground = Color.FromRgb(_kit.ShirtBgColor.Red, _kit.ShirtBgColor.Green, _kit.ShirtBgColor.Blue);
            }, 0, 255);

            _sliderShirtBgBlue = Slider(e =>
            {
                _kit.ShirtBgColor.Blue = (byte)e.NewValue.AtLeast(0).AtMost(255);
                _lblShirtBgBlue.Text = _kit.ShirtBgColor.Blue.ToString();
                _shirtBg.Foreground = Color.FromRgb(_kit.ShirtBgColor.Red, _kit.ShirtBgColor.Green, _kit.ShirtBgColor.Blue);
            }, 0, 255);

            _lblShirtDesignRed = VeryLightGrayLabel("0").Smaller().AirLeftMedium();
            _lblShirtDesignGreen = VeryLightGrayLabel("0").Smaller().AirLeftMedium();
            _lblShirtDesignBlue = VeryLightGrayLabel("0").Smaller().AirLeftMedium();
            _lblShirtDesignAlpha = VeryLightGrayLabel("0").Smaller().AirLeftMedium();

            // The design colour carries alpha, so the overlay can be made partly transparent over
            // the background colour beneath it.
            _sliderShirtDesignRed = Slider(e =>
            {
                _kit.ShirtDesignColor.Red = (byte)e.NewValue.AtLeast(0).AtMost(255);
                _lblShirtDesignRed.Text = _kit.ShirtDesignColor.Red.ToString();
                _shirtDesign.Foreground =
                    Color.FromRgba(_kit.ShirtDesignColor.Red, _kit.ShirtDesignColor.Green, _kit.ShirtDesignColor.Blue, _kit.ShirtDesignColor.Alpha);
            }, 0, 255);

            _sliderShirtDesignGreen = Slider(e =>
            {
                _kit.ShirtDesignColor.Green = (byte)e.NewValue.AtLeast(0).AtMost(255);
                _lblShirtDesignGreen.Text = _kit.ShirtDesignColor.Green.ToString();
                _shirtDesign.Foreground =
                    Color.FromRgba(_kit.ShirtDesignColor.Red, _kit.ShirtDesignColor.Green, _kit.ShirtDesignColor.Blue, _kit.ShirtDesignColor.Alpha);
            }, 0, 255);

            _sliderShirtDesignBlue = Slider(e =>
            {
                _kit.ShirtDesignColor.Blue = (byte)e.NewValue.AtLeast(0).AtMost(255);
                _lblShirtDesignBlue.Text = _kit.ShirtDesignColor.Blue.ToString();
                _shirtDesign.Foreground =
                    Color.FromRgba(_kit.ShirtDesignColor.Red, _kit.ShirtDesignColor.Green, _kit.ShirtDesignColor.Blue, _kit.ShirtDesignColor.Alpha);
            }, 0, 255);

            _sliderShirtDesignAlpha = Slider(e =>
            {
                _kit.ShirtDesignColor.Alpha = (byte)e.NewValue.AtLeast(0).AtMost(255);
                _lblShirtDesignAlpha.Text = _kit.ShirtDesignColor.Alpha.ToString();
                _shirtDesign.Foreground =
                    Color.FromRgba(_kit.ShirtDesignColor.Red, _kit.ShirtDesignColor.Green, _kit.ShirtDesignColor.Blue, _kit.ShirtDesignColor.Alpha);
            }, 0, 255);

            // Starts empty; OnShirtDesignNumChanged fills it in with "Design n of 44".
            _lblShirtDesignName = OrangeLabel(string.Empty).UpperSmall().Smaller();

            // Flips the kit's rotate flag, then refreshes the mirrored preview and the link
            // colour, so toggling twice restores the original state.
            _lnkShirtDesignRotate = ElroFenLink("\uE0D8", () =>
            {
                _kit.ShirtDesignRotate = !_kit.ShirtDesignRotate;
                OnShirtDesignRotationChanged();
            })
                .FaSolid().Smaller().Smaller().DontRecolorOnClick().NoClickCooldown();
        }

        /// <summary>
        /// Builds a fresh layout around the controls created in the constructor and shows it as a
        /// popup.
        /// </summary>
        public void OpenKitDesigner()
        {
            // A one-column grid whose design and outline are added to the background's cell. They
            // stack in add order, with the outline drawn on top.
            var shirt = Grid(Star)
                .AddRow()
                .Add(_shirtBg)
                .AddToPrevCell(_shirtDesign, null, 1, 1)
                .AddToPrevCell(_shirtOutline, null, 1, 1);

            // Runs before the layout is shown, so `_kit` and all controls reflect the home kit
            // whenever the designer opens.
            SetHome();

            // The invisible "999" label shares the value column with the first row's label, so
            // that the Auto column keeps a three-digit width and does not shift as values change.
            // Discard only closes the popup: nothing is sent, and ClubInfo's kit JSON stays as it
            // was.
            var sl = StackVertical
                .Add(BigHeaderLabel(ClubInfo.TeamName + " Kit", 0))
                .Add(StackHorizontal.HorizCenter().Add(_lnkHome, Separator(), _lnkAway).AirAboveTiny())
                .Add(shirt.AirAboveBig())
                .Add(OrangeLabel("Shirt color").HorizCenter().UpperSmall().Smaller().AirAboveMedium())
                .Add(Grid(GridLength.Auto, Star, GridLength.Auto).RowSpacing(10)
                    .AddRow()
                    .Add(Label("Red").Red().UpperSmall().AirRightMedium())
                    .Add(_sliderShirtBgRed)
                    .Add(_lblShirtBgRed)
                    .AddToPrevCell(Label("999").Smaller().AirLeftMedium().Invisible(), null, 1, 1)
                    .AddRow()
                    .Add(Label("Green").Green().UpperSmall().AirRightMedium())
                    .Add(_sliderShirtBgGreen)
                    .Add(_lblShirtBgGreen)
                    .AddRow()
                    .Add(Label("Blue").Color(ColorBlue).UpperSmall().AirRightMedium())
                    .Add(_sliderShirtBgBlue)
                    .Add(_lblShirtBgBlue)
                    .ToSmoothFrame(null, false, 2).AirAboveSmall())
                .Add(Grid(Star).AirAboveBig().AddRow()
                    .Add(
                        StackHorizontal.HorizCenter().Add(
                            ElroFenLink("backward", ShowPrevDesign)
                                .FaSolid().Smaller().NoClickCooldown().AirRight(),
                            _lblShirtDesignName.AirRight(),
                            ElroFenLink("forward", ShowNextDesign)
                                .FaSolid().Smaller().NoClickCooldown().AirRightMedium(),
                            _lnkShirtDesignRotate
                        )
                    ))
                .Add(Grid(GridLength.Auto, Star, GridLength.Auto).RowSpacing(10)
                    .AddRow()
                    .Add(Label("Red").Red().UpperSmall().AirRightMedium())
                    .Add(_sliderShirtDesignRed)
                    .Add(_lblShirtDesignRed)
                    .AddToPrevCell(Label("999").Smaller().AirLeftMedium().Invisible(), null, 1, 1)
                    .AddRow()
                    .Add(Label("Green").Green().UpperSmall().AirRightMedium())
                    .Add(_sliderShirtDesignGreen)
                    .Add(_lblShirtDesignGreen)
                    .AddRow()
                    .Add(Label("Blue").Color(ColorBlue).UpperSmall().AirRightMedium())
                    .Add(_sliderShirtDesignBlue)
                    .Add(_lblShirtDesignBlue)
                    .AddRow()
                    .Add(Label("Alpha").Color(ColorCream).UpperSmall().AirRightMedium())
                    .Add(_sliderShirtDesignAlpha)
                    .Add(_lblShirtDesignAlpha)
                    .ToSmoothFrame(null, false, 2).AirAboveSmall())
                .Add(Grid(Star, Star).AirAboveBig().AddRow()
                    .Add(Button("Discard changes", () => PopupConfirmation("Discard changes?", "Any changes done to your kit now will be lost", () =>
                    {
                        // Moves the close guard set at the end of OpenKitDesigner into the past;
                        // without it the close request would stay blocked.
                        Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(-1);
                        Toolkit.CloseLastPopupAsync(true);
                    }, "Yes", "Cancel", true, false)).Red().AirRightTiny())
                    .Add(Button("Save changes", async () => await PopupConfirmationAsync("Save changes?", "Overwrite your current home and away kits?", async () =>
                    {
                        // Both kits are saved together, whichever one is currently shown.
                        var result = await Api.SaveKit(_kitHome, _kitAway);

                        // On failure the editor stays open with the edits intact, so the user can
                        // retry.
                        if (result.ResultCode != ResultCode.Success)
                        {
                            await PopupError("Could not save the current kit design");
                            return;
                        }

                        // Stores the server's JSON rather than re-serialising locally, so later
                        // LoadKitFromClubInfo calls see exactly what was saved, and then notifies
                        // listeners of the change.
                        ClubInfo.KitJsonHome = result.HomeKitJson;
                        ClubInfo.KitJsonAway = result.AwayKitJson;
                        Data.NotifyClubInfoChanged();

                        // Lifts the close guard, as the discard path does, before closing the
                        // designer and showing the success message.
                        Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(-1);
                        Toolkit.CloseLastPopupAsync(true);

                        await PopupSuccess("Kit updates saved!");
                    }, "Yes", "Cancel", true, false)).Green().AirLeftTiny()));

            // Pushes DontClosePopupsBefore 99 days ahead so popups stay open until one of the two
            // buttons moves it back into the past.
            Toolkit.DontClosePopupsBefore = DateTime.Now.AddDays(99);

            Popup(sl.ToPopup());
        }

        /// <summary>
        /// Points `_kit` at the home kit; later edits go to `_kitHome` until SetAway is called.
        /// </summary>
        private void SetHome()
        {
            _isHome = true;
            _kit = _kitHome;
            OnSelectedKitChanged();
        }

        /// <summary>
        /// The same as SetHome, but for the away kit.
        /// </summary>
        private void SetAway()
        {
            _isHome = false;
            _kit = _kitAway;
            OnSelectedKitChanged();
        }

        /// <summary>
        /// Copies the newly selected kit into every control inside the Uif wrapper. The selected
        /// link turns green and the other takes LinkColor.
        /// </summary>
        private void OnSelectedKitChanged()
        {
            Uif(() =>
            {
                // The two links always get opposite colours, so exactly one of them shows as
                // selected.
                _lnkHome.Color(_isHome ? ColorGreen : LinkColor);
                _lnkAway.Color(_isHome ? LinkColor : ColorGreen);
                _sliderShirtBgRed.Value(_kit.ShirtBgColor.Red);
                _sliderShirtBgGreen.Value(_kit.ShirtBgColor.Green);
                _sliderShirtBgBlue.Value(_kit.ShirtBgColor.Blue);
                OnShirtDesignNumChanged();
                OnShirtDesignRotationChanged();
                _sliderShirtDesignRed.Value(_kit.ShirtDesignColor.Red);
                _sliderShirtDesignGreen.Value(_kit.ShirtDesignColor.Green);
                _sliderShirtDesignBlue.Value(_kit.ShirtDesignColor.Blue);
                _sliderShirtDesignAlpha.Value(_kit.ShirtDesignColor.Alpha);
            });
        }

        /// <summary>
        /// A RotationY of 180 mirrors the design image horizontally; 0 restores it. The rotate link
        /// turns green while the flip is on.
        /// </summary>
        private void OnShirtDesignRotationChanged()
        {
            Uif(() =>
            {
                _shirtDesign.RotationY = _kit.ShirtDesignRotate ? 180 : 0;
                _lnkShirtDesignRotate.Color(_kit.ShirtDesignRotate ? ColorGreen : LinkColor);
            });
        }

        private void OnShirtDesignNumChanged()
        {
            Uif(() =>
            {
                // The image file name comes from SharedConsts, so it follows the same
                // design-number scheme as the shared code.
                _shirtDesign.Source = Toolkit.Resource(SharedConsts.KitDesigner.FileNameShirtDesign(_kit.ShirtDesignNum));
                _lblShirtDesignName.Text = $"Design {_kit.ShirtDesignNum} of {NumDesigns}";
            });
        }

        private void ShowPrevDesign()
        {
            // Wraps below the first design: from 1 it goes to 44, and from 5 it goes to 4.
            _kit.ShirtDesignNum = _kit.ShirtDesignNum > 1 ? _kit.ShirtDesignNum - 1 : NumDesigns;
            OnShirtDesignNumChanged();
        }

        private void ShowNextDesign()
        {
            // Wraps past the last design: from 44 it goes to 1. The >= test also sends any number
            // above 44 back to 1.
            _kit.ShirtDesignNum = _kit.ShirtDesignNum >= NumDesigns ? 1 : _kit.ShirtDesignNum + 1;
            OnShirtDesignNumChanged();
        }

        private KitVm LoadKitFromClubInfo(bool isHome)
        {
            // If ClubInfo is null, the null-conditional access gives a null kitJson, which takes
            // the default path below.
            var kitJson = isHome ? ClubInfo?.KitJsonHome : ClubInfo?.KitJsonAway;

            // Missing or unparsable JSON falls back to a default kit: design 1, a dark opaque
            // design colour, and a background that differs between home and away. Shorts fields
            // get the same defaults even though this screen edits only the shirt.
            if (!JsonTools.TryFromJson(kitJson, out KitVm kit))
            {
                kit = new KitVm
                {
                    ShirtDesignNum = 1,
                    ShirtBgColor = isHome ? new RgbVm(255, 117, 0) : new RgbVm(0xFF, 0xD0, 0xB4),
                    ShirtDesignColor = new RgbaVm(30, 30, 30, 255),
                    ShortsDesignNum = 1,
                    ShortsBgColor = isHome ? new RgbVm(255, 117, 0) : new RgbVm(0xFF, 0xD0, 0xB4),
                    ShortsDesignColor = new RgbaVm(30, 30, 30, 255),
                };
            }
            // Returns either the parsed kit or the default. Both fields are then edited in place
            // and sent as they are when the user saves.
            return kit;
        }
    }
}
