/*
 * Builds the player-market screen: a position filter, max price and vitality sliders, and optional
 * extra filters for minimum rating and seven skills. These controls feed one shared
 * PlayerSearchCriteriaVm, which ShowListedPlayers sends to the Api; it keeps the response in
 * _lastSearchResult. DisplaySearchResults then draws that cached result as a sortable grid, and a
 * re-sort redraws it without fetching again. Clicking a player opens a detail popup, and
 * SignPlayer runs the purchase flow. Links for players who turn out to be sold or unavailable are
 * greyed out through a lookup from player Guid to the link drawn for that player.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using static Sidelines.App.Domain.Styling;

namespace Sidelines.App.Page
{
    public class MarketPage : ElroFenContentPage
    {
        /// <summary>
        /// Sort order used by DisplaySearchResults; saved to Pref.MarketSortMode whenever the user
        /// changes it, so it carries over between sessions.
        /// </summary>
        private MarketPage.SortMode _currentSortMode;
        /// <summary>
        /// Valid range for a minimum skill value; the typed and dragged skill inputs are clamped or
        /// checked against 10 to 30000.
        /// </summary>
        private const int MinSkillValue = 10;
        private const int MaxSkillValue = 30000;
        private readonly ElroFenGrid _lblNoSearchResultsInfo;
        private ElroFenGrid _filterGrid;
        private readonly ElroFenLink _lnkResetSearch;
        private readonly StackLayout _filterContainer;
        private readonly ElroFenNeoButton _searchButton;
        private readonly StackLayout _stackPlayersForSale;
        /// <summary>
        /// Maps each listed player's Guid to the name link drawn for it, so
        /// MakePlayerLinkGrayAndUnclickable can disable the right row after a sale, expiry or
        /// ownership error. It is refilled on every DisplaySearchResults.
        /// </summary>
        private readonly Dictionary<Guid, ElroFenLink> _resultListDictPlayerGuidAndLink = new Dictionary<Guid, ElroFenLink>();
        /// <summary>
        /// Indexed by skill id 1 to 7, so slot 0 stays null. These links are filled only once the
        /// extra filters are shown. Their text, not the slider values, is what ShowListedPlayers
        /// turns into skill criteria.
        /// </summary>
        private readonly ElroFenLink[] _skillValueLinks;
        private ElroFenLink _lnkVitality;
        private ElroFenLink _lnkMinRating;
        private ElroFenLink _lnkMaxPrice;
        private ElroFenLink _lnkGoalkeeper;
        private ElroFenLink _lnkDefender;
        private ElroFenLink _lnkMidfielder;
        private ElroFenLink _lnkAttacker;
        private StackLayout _stackShowExtraFilters;
        private Slider _sliderVitality;
        private Slider _sliderMinRating;
        private Slider _sliderMaxPrice;
        private ElroFenLink _lnkAnyPosition;
        /// <summary>
        /// Set once the automatic search on navigation has run, so later visits to the page do not
        /// search again on their own.
        /// </summary>
        private bool _hasDoneInitialSearch;
        /// <summary>
        /// Time of the latest search start; the navigation handler skips its automatic search when
        /// one ran within the last five seconds.
        /// </summary>
        private DateTime _lastSearchTime;
        /// <summary>
        /// Guards the one-time move of the price slider to 80 after club cash data is available,
        /// since the price scale depends on AvailableCash.
        /// </summary>
        private bool _hasSetMaxPriceAfterGotCashInfo;
        /// <summary>
        /// Single criteria object shared by all filter handlers and reused for every search; only
        /// SkillCriteria is rebuilt per search.
        /// </summary>
        private readonly PlayerSearchCriteriaVm _searchCriteria = new PlayerSearchCriteriaVm();
        /// <summary>
        /// Most recent successful API result; re-sorting redraws from this copy instead of calling
        /// the API again.
        /// </summary>
        private PlayerForSaleListVm _lastSearchResult;
        public MarketPage() : base(true, true)
        {
            this.BackPage = this.App.Page.HomeTabOverview;
            this._skillValueLinks = new ElroFenLink[8];
            this._currentSortMode = MarketPage.SortMode.Rating;
            // A stored sort mode is accepted only if it is 1, 2 or 3, matching the SortMode
            // values; anything else keeps the Rating default.
            if (Sidelines.App.Extensions.ListExtensions.IsOneOf<int>(this.Pref.MarketSortMode, new int[3] { 1, 2, 3 }))
                this._currentSortMode = (MarketPage.SortMode)this.Pref.MarketSortMode;
            // Lays out the page top to bottom: a header row with a hidden reset link in the same
            // cell, the filter container, the Search button, a hidden "no results" notice and the
            // results stack. The reset link asks for confirmation before calling ResetFilters.
            Sidelines.App.Extensions.XamarinElementExtensions.Add(this.Container, Sidelines.App.Extensions.XamarinElementExtensions.Add(Sidelines.App.Extensions.XamarinElementExtensions.AddRow(Sidelines.App.Extensions.FluentExt.AirBelowHuge<ElroFenGrid>(this.Grid((IReadOnlyList<GridLength>)new GridLength[1] { GridLength.Star })), new GridLength?()), this.BigHeaderLabel("Player market", new Thickness?(new Thickness(0.0))), null).AddToPrevCell(this._lnkResetSearch = Sidelines.App.Extensions.FluentExt.Hide<ElroFenLink>(Sidelines.App.Extensions.FluentExt.VertiCenter<ElroFenLink>(Sidelines.App.Extensions.FluentExt.AirRight<ElroFenLink>(Sidelines.App.Extensions.FluentExt.MarginTop<ElroFenLink>(Sidelines.App.Extensions.FluentExt.FaSolid<ElroFenLink>(this.ElroFenLink("undo", () => this.PopupConfirmation("Reset search?", string.Empty, new Action(this.ResetFilters), "Yes", "No", true))), 3.0).HorizEnd()))), null, 1, 1), this._filterContainer = this.StackVertical, this._searchButton = Sidelines.App.Extensions.FluentExt.AirBelowBig<ElroFenNeoButton>(Sidelines.App.Extensions.FluentExt.AirAboveHuge<ElroFenNeoButton>(this.Button("Search", async () => await this.ShowListedPlayers(false, true), 5000))), this._lblNoSearchResultsInfo = Sidelines.App.Extensions.FluentExt.Hide<ElroFenGrid>(Sidelines.App.Extensions.FluentExt.AirBelow<ElroFenGrid>(InfoLabel("No players matching your criteria are for sale."))), this._stackPlayersForSale = this.StackVertical);
            // Creates the sliders and links that the navigation handler below waits on.
            this.CreateFilterGrid();
            this.OnNavigatedTo += async (sender, args) =>
            {
                // The price slider maps positions to fractions of AvailableCash, so nothing below
                // may run until the slider, club info and Api all exist.
                await Toolkit.WaitFor(() =>
                {
                    if (this._sliderMaxPrice != null && this.ClubInfo != null)
                        return this.Api != null;
                    return false;
                }, "Market _sliderMaxPrice != null && ClubInfo != null && Api != null", 100, 20, true);
                // Runs only on the first visit. Position 80 corresponds to exactly the available
                // cash (see GetMaxPriceAtPriceSliderValue), giving a default max price equal to
                // what the club can spend.
                if (!this._hasSetMaxPriceAfterGotCashInfo)
                    this.Uif(() =>
                    {
                        this._hasSetMaxPriceAfterGotCashInfo = true;
                        this._sliderMaxPrice.Value(80.0);
                    });
                if (this._hasDoneInitialSearch)
                    return;
                // On the first visit the unset _lastSearchTime lies far in the past, so this check
                // passes. If the user searched within the last five seconds, the automatic search
                // is skipped and the flag stays unset, so a later visit can still trigger it.
                if (!(this._lastSearchTime.SecondsSince() > 5.0))
                    return;
                this._hasDoneInitialSearch = true;
                await Task.Delay(100);
                await this.ShowListedPlayers(false, true);
            };
        }

        /// <summary>
        /// Adds two grid rows for one filter: an upper-case caption with its value link aligned to
        /// the right in the same row, then the slider beneath. Each call extends the grid, so the
        /// call order decides the order of the filters on screen.
        /// </summary>
        private void AddFilterRow(ElroFenGrid grid, string filterName, ElroFenLink filterValueLink, Slider slider)
        {
            Sidelines.App.Extensions.XamarinElementExtensions.Add(Sidelines.App.Extensions.XamarinElementExtensions.AddRow(Sidelines.App.Extensions.XamarinElementExtensions.AddToPrevCell(Sidelines.App.Extensions.XamarinElementExtensions.Add(Sidelines.App.Extensions.XamarinElementExtensions.AddRow(grid, new GridLength?()), Sidelines.App.Extensions.FluentExt.UpperSmall<Label>(this.Label(filterName, new Color?(), false, new Thickness(), false, false)).VertiCenter<Label>(), null), filterValueLink.HorizEnd(), null, 1, 1), new GridLength?()), slider.AirBelowSmall<Slider>(), null);
        }

        /// <summary>
        /// Builds a fresh filter grid holding the position selector, the max price and vitality
        /// rows, and the "More filters" toggle, then swaps it into the filter container. The links
        /// and sliders are created only when still null, so a rebuild during reset reuses them and
        /// keeps their current values. Rows added later by AddExtraFiltersAsync are not part of the
        /// new grid.
        /// </summary>
        private void CreateFilterGrid()
        {
            if (this._lnkVitality == null)
                this._lnkVitality = this.ElroFenLink(string.Empty, async () => await this.InputCustomVitalityValueAsync());
            if (this._lnkMaxPrice == null)
                this._lnkMaxPrice = this.ElroFenLink(string.Empty, async () => await this.InputCustomMaxPriceAsync());
            if (this._sliderMaxPrice == null)
                this._sliderMaxPrice = this.Slider(new Action<ValueChangedEventArgs>(this.OnMaxPriceChanged), 1.0, 100.0, 0.0, null);
            // The vitality slider starts at the value last saved in Pref, so the user's vitality
            // filter survives restarts.
            if (this._sliderVitality == null)
                this._sliderVitality = Sidelines.App.Extensions.FluentExt.Value(this.Slider(new Action<ValueChangedEventArgs>(this.OnVitalitySliderChanged), 1.0, 100.0, 0.0, null), Pref.LastUsedMarketVitalityFilterValue);
            this._filterGrid = Sidelines.App.Extensions.XamarinElementExtensions.AddRow(Sidelines.App.Extensions.FluentExt.AirRight<ElroFenGrid>(Sidelines.App.Extensions.FluentExt.AirLeft<ElroFenGrid>(this.Grid((IReadOnlyList<GridLength>)new GridLength[1] { GridLength.Star }))), new GridLength?()).Add(this.CreatePositionFilterStack().AirBelowBig<StackLayout>(), null);
            this.AddFilterRow(this._filterGrid, "Max price", _lnkMaxPrice, this._sliderMaxPrice);
            this.AddFilterRow(this._filterGrid, "Vitality", _lnkVitality, this._sliderVitality);
            StackLayout extraFiltersStack = this.StackHorizontal;
            // Filter icon placed in front of the "More filters" text; both trigger
            // ShowExtraFilters.
            Label filterIcon = Sidelines.App.Extensions.FluentExt.LinkColor<Label>(Sidelines.App.Extensions.FluentExt.VertiCenter<Label>(Sidelines.App.Extensions.FluentExt.UpperSmall<Label>(Sidelines.App.Extensions.FluentExt.Smaller<Label>(Sidelines.App.Extensions.FluentExt.Smaller<Label>(Sidelines.App.Extensions.FluentExt.MarginTop<Label>(Sidelines.App.Extensions.FluentExt.AirRightSmall<Label>(Sidelines.App.Extensions.FluentExt.AirLeftTiny<Label>(Sidelines.App.Extensions.FluentExt.FaSolid<Label>(this.Label("filter", new Color?(), false, new Thickness(), false, false)))), 1.5))))));
            Sidelines.App.Extensions.XamarinElementExtensions.MakeClickable(filterIcon, new Action(this.ShowExtraFilters));
            ElroFenLink lnk = Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(Sidelines.App.Extensions.FluentExt.VertiCenter<ElroFenLink>(this.ElroFenLink("More filters", new Action(this.ShowExtraFilters))));
            this._stackShowExtraFilters = Sidelines.App.Extensions.XamarinElementExtensions.Add(Sidelines.App.Extensions.FluentExt.AirAboveSmall<StackLayout>(Sidelines.App.Extensions.FluentExt.HorizCenter<StackLayout>(extraFiltersStack)), filterIcon, lnk);
            Sidelines.App.Extensions.XamarinElementExtensions.Add(Sidelines.App.Extensions.XamarinElementExtensions.AddRow(this._filterGrid, new GridLength?()), _stackShowExtraFilters, null);
            Sidelines.App.Extensions.XamarinElementExtensions.SetContent(this._filterContainer, _filterGrid);
        }

        /// <summary>
        /// Adds the min-rating row and one row per skill 1 to 7 to the current filter grid. The
        /// skill sliders' upper bound is derived from the list BuildPlayerListCopyAsync returns,
        /// rather than the full 30000.
        /// </summary>
        private async Task AddExtraFiltersAsync()
        {
            List<PlayerVm> playersOnMarket = await this.BuildPlayerListCopyAsync();
            // Twice the average custom rating of the top 11 players, or 1000 when the list is
            // empty. Example: an average of 537 gives 1074.
            int sensibleMaxSkillValue = playersOnMarket.NoItems() ? 1000 : 2 * Sidelines.App.Extensions.NumberExtensions.ToInt(playersOnMarket.OrderByDescending<PlayerVm, int>(new Func<PlayerVm, int>(DmCustomRating.CustomRatingOrDefault)).Take<PlayerVm>(11).Average<PlayerVm>(new Func<PlayerVm, int>(DmCustomRating.CustomRatingOrDefault)));
            // Rounds up to the next hundred, and always adds at least one step. Example: 1074
            // becomes 1074 + 100 - 74 = 1100, while an exact 1000 becomes 1100.
            sensibleMaxSkillValue += 100 - sensibleMaxSkillValue % 100;
            if (sensibleMaxSkillValue > 30000)
                sensibleMaxSkillValue = 30000;
            this.Uif(() =>
            {
                this._lnkMinRating = this.ElroFenLink(string.Empty, async () => await this.InputCustomMinRatingAsync());
                // The min-rating slider spans 1 to 5000, which is narrower than the 1 to 30000
                // accepted by typed input and by the change handler, and starts at 10.
                this._sliderMinRating = this.Slider(new Action<ValueChangedEventArgs>(this.OnMinRatingSliderChanged), 1.0, 5000.0, 0.0, null).Value(10.0);
                this.AddFilterRow(this._filterGrid, "Min rating", _lnkMinRating, this._sliderMinRating);
                foreach (int skillIdCopy in new int[7] { 1, 2, 3, 4, 5, 6, 7 })
                {
                    // Each skill slider runs from 10 up to the derived upper bound and has no
                    // value-change callback of its own; the two handlers below take that role.
                    Slider slider = this.Slider(null, 10.0, sensibleMaxSkillValue, 0.0, null);
                    // While dragging, only the link text is updated, with the value clamped to
                    // 10–30000 and truncated to an int. skillIdCopy is the per-iteration loop
                    // variable, so each closure keeps its own skill id.
                    slider.ValueChanged += (sender, args) =>
                    {
                        int val = args.NewValue.AtLeast(10.0).AtMost(30000.0).ToInt();
                        this.Uif(() => this._skillValueLinks[skillIdCopy].Text = val.ToString());
                    };
                    // Writes the skill criterion only when the drag ends. ShowListedPlayers later
                    // rebuilds SkillCriteria from the link texts in any case.
                    slider.DragCompletedCommand = new Command(() => this.SetSkillValueFilter(skillIdCopy, slider.Value.AtLeast(10.0).AtMost(30000.0).ToInt()));
                    string name = SkillDescription.GetBySkillId(skillIdCopy).Name;
                    // The value link starts at "10", the minimum. Tapping it lets the user type an
                    // exact value, which may exceed this slider's smaller maximum.
                    _skillValueLinks[skillIdCopy] = ElroFenLink("10", async () => await InputCustomSkillValue(x => _skillValueLinks[skillIdCopy].Text = x, slider));
                    AddFilterRow(_filterGrid, name, _skillValueLinks[skillIdCopy], slider);
                }
            });
        }

        /// <summary>
        /// Returns the filters to their starting layout on the UI thread. It resets the rating
        /// floor, rebuilds the grid so the extra-filter rows vanish and "More filters" returns,
        /// selects "Any" position, hides the results and the reset link, and re-enables Search. Max
        /// price and vitality keep their values because CreateFilterGrid reuses those controls.
        /// </summary>
        private void ResetFilters()
        {
            this.Uif(() =>
            {
                this._searchCriteria.MinRating = 10;
                this.CreateFilterGrid();
                this._lnkAnyPosition.ClickAsync();
                this._lblNoSearchResultsInfo.Hide<ElroFenGrid>();
                this._stackPlayersForSale.Hide<StackLayout>();
                this._lnkResetSearch.Hide<ElroFenLink>();
                // The skill links are no longer in the grid, but ShowListedPlayers still reads
                // their text, so setting each to the minimum "10" keeps the next search's skill
                // floors at the bottom of the range.
                foreach (ElroFenLink skillValueLink in this._skillValueLinks)
                {
                    if (skillValueLink != null)
                        skillValueLink.Text = "10";
                }
                this._searchButton.Enable();
            });
        }

        /// <summary>
        /// Asks for an exact minimum skill value. An empty answer does nothing, and a value outside
        /// 10–30000 shows an error. Otherwise the slider is moved and the label is set.
        /// </summary>
        private async Task InputCustomSkillValue(Action<string> setLabelTextAction, Slider associatedSlider)
        {
            string text = await Toolkit.InputBox("Min skill", "Input the minimum skill value to accept." + Environment.NewLine + Environment.NewLine + string.Format("Valid range: {0} - {1}", 10, 30000), null, "Ok", "Cancel", null, -1, true);
            if (text.DefaultTo(string.Empty).Trim().IsEmpty())
                return;
            // Reuses the roster page's price parser to read the number; the result is then
            // range-checked here.
            long skillValue = this.App.Page.SquadTabRoster.TryParsePriceText(text);
            if (skillValue < 10L || skillValue > 30000L)
            {
                await this.PopupError(string.Format("Your input value is outside the valid range from {0} to {1}", 10, 30000));
            }
            else
            {
                // The slider can only show values within its own bounds, so the slider position is
                // clamped. Example: typing 5000 when the slider maximum is 1100 puts the slider at
                // 1100 while the label shows 5000.
                double sliderVal = Convert.ToDouble(skillValue).AtLeast(associatedSlider.Minimum).AtMost(associatedSlider.Maximum);
                this.Uif(() =>
                {
                    // The label is written after the slider moves. The slider's own ValueChanged
                    // handler also writes the label, using the clamped value.
                    Sidelines.App.Extensions.FluentExt.Value(associatedSlider, sliderVal);
                    setLabelTextAction(skillValue.ToString());
                });
            }
        }

        /// <summary>
        /// Single point that stores the vitality floor in the criteria, persists it in Pref for the
        /// next session, and mirrors it on the link.
        /// </summary>
        private void SetMinVitalityValue(int minVitality)
        {
            this._searchCriteria.MinVitality = minVitality;
            this.Pref.LastUsedMarketVitalityFilterValue = minVitality;
            this.Uif(() => this._lnkVitality.Text = minVitality.ToString());
        }

        /// <summary>
        /// Slider values are clamped to 1–100 and then rounded by Convert.ToInt32, so 37.6 becomes
        /// 38.
        /// </summary>
        private void OnVitalitySliderChanged(ValueChangedEventArgs obj) => this.SetMinVitalityValue(Convert.ToInt32(obj.NewValue.AtMost(100.0).AtLeast(1.0)));

        private void SetMinRatingValue(int minRating)
        {
            this._searchCriteria.MinRating = minRating;
            this.Uif(() => this._lnkMinRating.Text = minRating.ToString());
        }

        /// <summary>
        /// Clamps to 1–30000 even though the slider itself stops at 5000; the upper clamp only
        /// affects values set from elsewhere.
        /// </summary>
        private void OnMinRatingSliderChanged(ValueChangedEventArgs obj) => this.SetMinRatingValue(Convert.ToInt32(obj.NewValue.AtMost(30000.0).AtLeast(1.0)));

        /// <summary>
        /// Typed vitality must be 1–100. On success the slider is moved, which fires
        /// OnVitalitySliderChanged, and SetMinVitalityValue is then called directly with the exact
        /// value.
        /// </summary>
        private async Task InputCustomVitalityValueAsync()
        {
            string text = await Toolkit.InputBox("Min vitality", "Input the minimum vitality value to accept." + Environment.NewLine + Environment.NewLine + "Valid range: 1 - 100", null, "Ok", "Cancel", null, -1, true);
            if (text.DefaultTo(string.Empty).Trim().IsEmpty())
                return;
            long minVita = this.App.Page.SquadTabRoster.TryParsePriceText(text);
            if (minVita < 1L || minVita > 100L)
            {
                await this.PopupError("Your input Vitality value is outside the valid range from 1 to 100");
            }
            else
            {
                this.Uif(() => this._sliderVitality.Value(minVita));
                this.SetMinVitalityValue(Convert.ToInt32(minVita));
            }
        }

        /// <summary>
        /// Stores the ceiling as a long in the criteria and shows it in short form on the link.
        /// </summary>
        private void SetMaxPrice(long maxPrice)
        {
            this._searchCriteria.MaxPriceLong = maxPrice;
            this.Uif(() => this._lnkMaxPrice.Text = maxPrice.ShortNum());
        }

        /// <summary>
        /// Maps slider positions 1–100 onto a price scale tied to the club's AvailableCash. Up to
        /// 80 it is linear at 1.25% of cash per step, so 80 equals the full cash. Above 80 the
        /// multiplier is 1 + 0.01·(v−80)², so 90 gives 2× cash and 100 gives 5×. Example: with
        /// 1,000,000 cash, position 40 gives 500,000.
        /// </summary>
        private long GetMaxPriceAtPriceSliderValue(int priceSliderValue)
        {
            if (priceSliderValue <= 80)
            {
                double d = Math.Max(1, priceSliderValue) * 0.0125 * this.DmClubInfo.AvailableCash;
                // Keeps the double within the range Convert.ToInt64 accepts for the linear part.
                // Positions 0 and below count as 1.
                double clampedPrice = Math.Max(0.0, Math.Min(long.MaxValue, d));
                return Convert.ToInt64(clampedPrice);
            }
            double xSquared = Math.Pow(priceSliderValue - 80, 2.0);
            double percentageMultipier = 1.0 + 0.01 * xSquared;
            double maxPrice = this.DmClubInfo.AvailableCash * percentageMultipier;
            return Convert.ToInt64(maxPrice);
        }

        /// <summary>
        /// Reverse lookup for a typed price. It scans from 100 down and returns the highest
        /// position whose price is still below the target, or 1 when none is. Example: with
        /// 1,000,000 cash and a price of 3,000,000, position 95 gives 3.25m and 94 gives 2.96m, so
        /// the result is 94.
        /// </summary>
        private int GetMaxPriceSliderValueAtPrice(long price)
        {
            for (int counter = 100; counter > 1; --counter)
            {
                if (this.GetMaxPriceAtPriceSliderValue(counter) < price)
                    return counter;
            }
            return 1;
        }

        /// <summary>
        /// The slider's double value is clamped and rounded to an int position before being mapped
        /// to a price.
        /// </summary>
        private void OnMaxPriceChanged(ValueChangedEventArgs obj) => this.SetMaxPrice(this.GetMaxPriceAtPriceSliderValue(Convert.ToInt32(obj.NewValue.AtMost(2147483647.0).AtLeast(1.0))));

        /// <summary>
        /// Accepts a typed price ceiling. Non-positive or unparsable input shows one error, and
        /// amounts outside 100,000–999,999,999,999 show another.
        /// </summary>
        private async Task InputCustomMaxPriceAsync()
        {
            string text = await Toolkit.InputBox("Custom max price", "Min price: " + 100000L.ShortNum(), "Price, e.g. 600k, 4.5m or 12m", "Ok", "Cancel", null, -1, false);
            if (text.DefaultTo(string.Empty).Trim().IsEmpty())
                return;
            long maxPrice = this.App.Page.SquadTabRoster.TryParsePriceText(text);
            if (maxPrice < 1L)
            {
                await this.PopupError("Chosen price is not a recognizable positive number");
            }
            else
            {
                if (maxPrice >= 100000L && maxPrice <= 999999999999L)
                {
                    // The slider can only land on one of its scale steps, so it goes to the
                    // nearest step below the typed price. SetMaxPrice then stores the exact typed
                    // amount.
                    int maxPriceSliderValueAtPrice = this.GetMaxPriceSliderValueAtPrice(maxPrice);
                    this.Uif(() => this._sliderMaxPrice.Value(maxPriceSliderValueAtPrice));
                    this.SetMaxPrice(maxPrice);
                }
                else
                {
                    await this.PopupError("Chosen price is outside the valid price range");
                }
            }
        }

        /// <summary>
        /// Typed minimum rating is parsed as a plain integer without the price parser, and must be
        /// 1–30000. An empty or whitespace answer is ignored.
        /// </summary>
        private async Task InputCustomMinRatingAsync()
        {
            string text = await Toolkit.InputBox("Min player Rating", string.Format("Accepted range: 1 - {0}{1}", (short)30000, Environment.NewLine) + "Does not support Custom Rating" + Environment.NewLine, null, "Ok", "Cancel", null, -1, true);
            int minRating;
            if (!System.String.IsNullOrEmpty(text.TrimSafe()))
            {
                if (!int.TryParse(text.TrimSafe(), out minRating) || minRating < 1 || minRating > 30000)
                {
                    await this.PopupError("Chosen minimum rating is outside the accepted range");
                }
                else
                {
                    this.Uif(() => this._sliderMinRating.Value(minRating));
                    this.SetMinRatingValue(minRating);
                }
            }
        }

        /// <summary>
        /// Updates the minimum for one skill in the shared criteria, or adds a new entry when that
        /// skill has none yet. When SkillCriteria is null, nothing happens.
        /// </summary>
        private void SetSkillValueFilter(int skillId, int minValue)
        {
            if (this._searchCriteria?.SkillCriteria == null)
                return;
            SkillCriteriaVm skillCriteriaVm = this._searchCriteria.SkillCriteria.FirstOrDefault<SkillCriteriaVm>(s => s.SkillId == skillId);
            if (skillCriteriaVm == null)
            {
                this._searchCriteria.SkillCriteria.Add(new SkillCriteriaVm()
                {
                    MinValue = minValue,
                    SkillId = skillId
                });
            }
            else
                skillCriteriaVm.MinValue = minValue;
        }

        /// <summary>
        /// Reveals the reset link and hides the "More filters" toggle before the extra rows are
        /// built, so the toggle cannot be used again while it is hidden.
        /// </summary>
        private void ShowExtraFilters()
        {
            this.Uif(async () =>
            {
                this._lnkResetSearch.Show<ElroFenLink>();
                this._stackShowExtraFilters.Hide<StackLayout>();
                await this.AddExtraFiltersAsync();
            });
        }

        /// <summary>
        /// Builds the row of position links: "Any" is id 0 and starts highlighted in green, and GK,
        /// Defender, Midfielder and Attacker are ids 1 to 4.
        /// </summary>
        private StackLayout CreatePositionFilterStack()
        {
            return Sidelines.App.Extensions.FluentExt.HorizCenter<StackLayout>(this.StackWithSeparatedItems(Sidelines.App.Extensions.XamarinElementExtensions.Add(this.StackHorizontal, this._lnkAnyPosition = Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink("Any", () => this.SelectPos(0), false)).Color(ColorGreen), this._lnkGoalkeeper = Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink("GK", () => this.SelectPos(1), false)), this._lnkDefender = Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink("Defender", () => this.SelectPos(2), false)), this._lnkMidfielder = Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink("Midfielder", () => this.SelectPos(3), false)), this._lnkAttacker = Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink("Attacker", () => this.SelectPos(4), false)))));
        }

        /// <summary>
        /// Stores the chosen position id and colours only the matching link green; every other link
        /// goes back to the normal link colour.
        /// </summary>
        private void SelectPos(int positionId)
        {
            this._searchCriteria.PositionId = positionId;
            this._lnkAnyPosition.Color(positionId == 0 ? ColorGreen : LinkColor);
            this._lnkGoalkeeper.Color(positionId == 1 ? ColorGreen : LinkColor);
            this._lnkDefender.Color(positionId == 2 ? ColorGreen : LinkColor);
            this._lnkMidfielder.Color(positionId == 3 ? ColorGreen : LinkColor);
            this._lnkAttacker.Color(positionId == 4 ? ColorGreen : LinkColor);
        }

        /// <summary>
        /// Runs one search. It records the start time, rebuilds the skill criteria from the link
        /// texts, calls the Api and, if the response passes ContinueWithAsync, caches it and
        /// redraws the results.
        /// </summary>
        private async Task ShowListedPlayers(bool scrollToResults = false, bool showSpinner = true)
        {
            this._lastSearchTime = DateTime.Now;
            if (showSpinner)
                await this.SpinnerStartAsync("Searching...");
            // A fresh list per search, so criteria from earlier searches or drag events do not
            // pile up.
            this._searchCriteria.SkillCriteria = new List<SkillCriteriaVm>();
            // Reads the link texts on the main thread because they belong to UI controls. Index 0
            // is skipped, and links that are missing, non-numeric or not positive add no
            // criterion.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                for (int counter = 1; counter <= 7; ++counter)
                {
                    ElroFenLink skillLink = this._skillValueLinks[counter];
                    int skillValue;
                    if (skillLink != null && int.TryParse(skillLink.Text, out skillValue) && skillValue > 0)
                        this._searchCriteria.SkillCriteria.Add(new SkillCriteriaVm()
                        {
                            SkillId = counter,
                            MinValue = skillValue
                        });
                }
            });
            PlayerForSaleListVm playersOnMarketPlace = await this.Api.GetPlayersOnMarketPlace(this._searchCriteria);
            // A failed response leaves _lastSearchResult and the displayed list unchanged; the
            // spinner is still stopped below.
            if (await this.ContinueWithAsync(playersOnMarketPlace, true))
            {
                this._lastSearchResult = playersOnMarketPlace;
                this.DisplaySearchResults(scrollToResults);
            }
            if (showSpinner)
                await this.SpinnerStopAsync();
        }

        /// <summary>
        /// Changes the sort order, saves it to Pref and redraws from the cached result; no new API
        /// call is made.
        /// </summary>
        private async Task OrderResultsAsync(MarketPage.SortMode sortMode)
        {
            await this.SpinnerStartAsync("Sorting results...");
            this._currentSortMode = sortMode;
            this.Pref.MarketSortMode = (int)sortMode;
            this.DisplaySearchResults(false);
            await this.SpinnerStopAsync();
        }

        /// <summary>
        /// Rebuilds the results grid from _lastSearchResult, so that field must already be set. The
        /// grid has five columns: position, name, vitality, rating and price. In the header, the
        /// active sort column is a plain label and the other sort columns are links that re-sort.
        /// </summary>
        private void DisplaySearchResults(bool scrollToResults = false)
        {
            ElroFenGrid grid = Sidelines.App.Extensions.FluentExt.SomeRowSpacing(this.Grid((IReadOnlyList<GridLength>)new GridLength[5] { GridLength.Auto, GridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Auto }));
            if (this._lastSearchResult.PlayersForSale.Any())
            {
                grid.AddRow();
                Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, Sidelines.App.Extensions.FluentExt.HorizStart<Label>(Sidelines.App.Extensions.FluentExt.AirRight<Label>(Sidelines.App.Extensions.FluentExt.UpperSmall<Label>(this.OrangeLabel(Toolkit.IsWideScreen ? "Position" : "Pos", false, new Thickness(), false, false)))).ExtraAir<Label>(0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0), null);
                Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, Sidelines.App.Extensions.FluentExt.AirRight<Label>(Sidelines.App.Extensions.FluentExt.UpperSmall<Label>(this.OrangeLabel("Player", false, new Thickness(), false, false))).ExtraAir<Label>(0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0), null);
                Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, this._currentSortMode == MarketPage.SortMode.Vitality ? Sidelines.App.Extensions.FluentExt.ExtraAir<Label>(Sidelines.App.Extensions.FluentExt.AirRight<Label>(Sidelines.App.Extensions.FluentExt.HorizCenter<Label>(Sidelines.App.Extensions.FluentExt.UpperSmall<Label>(this.OrangeLabel(Toolkit.IsWideScreen ? "Vitality" : "Vit", false, new Thickness(), false, false)))), 0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0) : Sidelines.App.Extensions.FluentExt.ExtraAir<ElroFenLink>(Sidelines.App.Extensions.FluentExt.AirRight<ElroFenLink>(Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink(Toolkit.IsWideScreen ? "Vitality" : "Vit", async () => await this.OrderResultsAsync(MarketPage.SortMode.Vitality))).HorizCenter()), 0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0), null);
                Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, this._currentSortMode == MarketPage.SortMode.Rating ? Sidelines.App.Extensions.FluentExt.ExtraAir<Label>(Sidelines.App.Extensions.FluentExt.AirRight<Label>(Sidelines.App.Extensions.FluentExt.HorizCenter<Label>(Sidelines.App.Extensions.FluentExt.UpperSmall<Label>(this.OrangeLabel(Toolkit.IsWideScreen ? "Rating" : "Rtg", false, new Thickness(), false, false)))), 0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0) : Sidelines.App.Extensions.FluentExt.ExtraAir<ElroFenLink>(Sidelines.App.Extensions.FluentExt.AirRight<ElroFenLink>(Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink(Toolkit.IsWideScreen ? "Rating" : "Rtg", async () => await this.OrderResultsAsync(MarketPage.SortMode.Rating))).HorizCenter()), 0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0), null);
                Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, this._currentSortMode == MarketPage.SortMode.Price ? Sidelines.App.Extensions.FluentExt.HorizCenter<Label>(Sidelines.App.Extensions.FluentExt.UpperSmall<Label>(this.OrangeLabel("Price", false, new Thickness(), false, false))) : Sidelines.App.Extensions.FluentExt.UpperSmall<ElroFenLink>(this.ElroFenLink("Price", async () => await this.OrderResultsAsync(MarketPage.SortMode.Price))).HorizCenter(), null);
                // Rating and vitality sort from highest to lowest and price from lowest to
                // highest; any mode other than Rating or Vitality falls to the price order.
                IOrderedEnumerable<PlayerForSaleVm> playersOrdered;
                switch (this._currentSortMode)
                {
                    case MarketPage.SortMode.Rating:
                        playersOrdered = _lastSearchResult.PlayersForSale.OrderByDescending<PlayerForSaleVm, int>(p => DmCustomRating.CustomRatingOrDefault(p));
                        break;
                    case MarketPage.SortMode.Vitality:
                        playersOrdered = _lastSearchResult.PlayersForSale.OrderByDescending<PlayerForSaleVm, byte>(p => p.Vitality);
                        break;
                    default:
                        playersOrdered = _lastSearchResult.PlayersForSale.OrderBy<PlayerForSaleVm, long>(p => p.PriceLong);
                        break;
                }
                List<PlayerForSaleVm> list = playersOrdered.ToList<PlayerForSaleVm>();
                // Clears the Guid-to-link map before the rows below refill it, since the new rows
                // replace the old ones.
                this.Uif(() => this._resultListDictPlayerGuidAndLink.Clear());
                foreach (PlayerForSaleVm player in list)
                {
                    PlayerForSaleVm playerCopy = player;
                    // On narrow screens the position name is cut to its first three characters.
                    Label label = this.Label(Toolkit.IsWideScreen ? SharedConsts.Position.PositionName(player.PositionId) : SharedConsts.Position.PositionName(player.PositionId)?.Substring(0, 3), new Color?(), false, new Thickness(), false, false);
                    // The click passes the whole ordered list and this listing's wage, so the
                    // detail popup can swipe through the same results in the same order.
                    ElroFenLink elrofenLink = Sidelines.App.Extensions.FluentExt.ExtraAir<ElroFenLink>(Sidelines.App.Extensions.FluentExt.AirRight<ElroFenLink>(Sidelines.App.Extensions.FluentExt.TailTruncate<ElroFenLink>(this.ElroFenLink(player.Name, () => this.OnPlayerClicked(playerCopy.PlayerGuid, list, playerCopy.Wage), true, false, 1000, null))), 0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0);
                    // Dictionary.Add throws if the same PlayerGuid appears twice in one result.
                    this._resultListDictPlayerGuidAndLink.Add(player.PlayerGuid, elrofenLink);
                    grid.AddRow();
                    Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, Sidelines.App.Extensions.FluentExt.AirRight<Label>(label).ExtraAir<Label>(0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0), null);
                    Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, elrofenLink, null);
                    Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, Sidelines.App.Extensions.FluentExt.AirRight<Label>(Sidelines.App.Extensions.FluentExt.HorizCenter<Label>(this.Label(player.Vitality.ToString(), new Color?(), false, new Thickness(), false, false))).ExtraAir<Label>(0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0), null);
                    Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, Sidelines.App.Extensions.FluentExt.AirRight<Label>(Sidelines.App.Extensions.FluentExt.HorizCenter<Label>(this.Label(Sidelines.App.Extensions.NumberExtensions.NiceNumber(DmCustomRating.CustomRatingOrDefault(player)), new Color?(), false, new Thickness(), false, false))).ExtraAir<Label>(0.0, 0.0, Toolkit.IsWideScreen ? 5 : 0, 0.0), null);
                    Sidelines.App.Extensions.XamarinElementExtensions.Add(grid, this.CashIconStack(player.PriceLong, new Color?(), new int?()).HorizCenter<StackLayout>(), null);
                    // A 5-unit spacer row spanning every column separates the player rows.
                    grid.AddRow();
                    grid.Add(grid.CurrRowIdx, 0, new BoxView()
                    {
                        HeightRequest = 5.0
                    }, grid.ColumnDefinitions.Count, 1, null);
                }
            }
            // Controls whether the results frame or the "no players" notice is visible; an empty
            // result still builds the header-less grid.
            bool hasPlayersForSale = this._lastSearchResult.PlayersForSale.HasItems();
            Frame playersForSaleFrame = Sidelines.App.Extensions.FluentExt.ToSmoothFrame(grid, new Color?(), false, 2);
            this.Uif(() =>
            {
                this._lblNoSearchResultsInfo.ShowWhen<ElroFenGrid>(!hasPlayersForSale);
                this._stackPlayersForSale.ShowWhen<StackLayout>(hasPlayersForSale);
                Sidelines.App.Extensions.XamarinElementExtensions.SetContent(this._stackPlayersForSale, playersForSaleFrame);
                if (scrollToResults)
                    this.ScrollView.ScrollToAsync(_stackPlayersForSale, ScrollToPosition.Start, false);
            });
        }

        /// <summary>
        /// Loads full player data before showing details. A null load result ends the call. A
        /// player no longer for sale only triggers a notice and a greyed-out link; otherwise a
        /// detail popup opens.
        /// </summary>
        private async Task OnPlayerClicked(Guid playerGuid, List<PlayerForSaleVm> playersToSwipeTo, int wageInListing)
        {
            PlayerVm playerVm = await this.GetOrLoadPlayerDataOrShowErrorAsync(playerGuid);
            if (playerVm == null)
                return;
            if (!playerVm.IsForSale())
            {
                this.Notify("This player is no longer for sale");
                this.MakePlayerLinkGrayAndUnclickable(playerGuid);
            }
            else
            {
                // The swipe list is passed as (Guid, wage) pairs from the search results, and
                // wageInListing is the wage shown in this listing.
                StackLayout popup = await this.PlayerViewBuilder.BuildAsync(playerVm, false, false, true, 0, null, null, null, null, null, null, true, true, null, true, null, playersToSwipeTo.Select<PlayerForSaleVm, (Guid, int)>(x => (x.PlayerGuid, x.Wage)).ToList<(Guid, int)>(), true, -1.0, new int?(wageInListing));
                await this.Popup(popup);
            }
        }

        /// <summary>
        /// Looks up the row's link by Guid and disables it for good. Guids not in the current
        /// results are ignored, and any exception here is swallowed so the calling flow continues.
        /// </summary>
        private void MakePlayerLinkGrayAndUnclickable(Guid playerGuid)
        {
            try
            {
                ElroFenLink link;
                if (!this._resultListDictPlayerGuidAndLink.TryGetValue(playerGuid, out link))
                    return;
                this.Uif(() => link.PermanentlyDisable());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Purchase flow for a listed player. It checks cash against the market price, then checks
        /// squad capacity, then asks for confirmation before calling the Api. Cash and capacity
        /// failures open popups instead of signing.
        /// </summary>
        public async Task SignPlayer(PlayerVm player)
        {
            if (this.DmClubInfo.AvailableCash < player.MarketPriceLong)
            {
                await this.PopupInsufficientCash(player.MarketPriceLong);
            }
            else
            {
                if (this.ClubInfo.NumPlayersInSquad >= this.ClubInfo.MaxNumPlayersInSquad)
                {
                    // The squad-full popup offers a link that closes this popup first and then
                    // opens the roster page's capacity dialog.
                    await this.Popup(this.StackVertical.Add(BigHeaderLabel("Squad full"), Sidelines.App.Extensions.FluentExt.AirBelowSmall<Label>(Sidelines.App.Extensions.FluentExt.TextHorizCenter<Label>(Sidelines.App.Extensions.FluentExt.HorizCenter<Label>(Label("Your squad is full.")))), ElroFenLink("Increase capacity", async () =>
                    {
                        await Toolkit.CloseLastPopupAsync(false);
                        this.App.Page.SquadTabRoster.ShowIncreaseCapacityDialog();
                    }).HorizCenter()).ToPopup());
                }
                else
                {
                    await this.PopupConfirmationAsync("Sign player?", "Sign " + player.FullName + " for " + player.MarketPriceLong.ShortNum() + "?", async () =>
                    {
                        // Set before starting the spinner for the signing request.
                        Toolkit.ShouldKeepSpinning = true;
                        await this.SpinnerStartAsync("Handling business...");
                        BasicResponseVm response = await this.Api.SignPlayer(player.Guid);
                        // Not for sale, already in the squad and invalid price are each handled
                        // with their own message, and each greys out the row so it cannot be
                        // clicked again.
                        if (response.ResultCode == ResultCode.PlayerIdNotForSale)
                        {
                            this.MakePlayerLinkGrayAndUnclickable(player.Guid);
                            await this.Popup("Listing just expired", "This player is no longer for sale");
                        }
                        else if (response.ResultCode == ResultCode.PlayerIdIsInSquad)
                        {
                            this.MakePlayerLinkGrayAndUnclickable(player.Guid);
                            await this.Popup("Hehehe", "You already own this player");
                        }
                        else
                        {
                            if (response.ResultCode == ResultCode.PriceInvalid)
                            {
                                this.MakePlayerLinkGrayAndUnclickable(player.Guid);
                                await this.Popup("Price error", "Price is below market minimum sale price");
                            }
                            else
                            {
                                // Only a response accepted by ContinueWithAsync counts as a
                                // purchase; other failures are left to that call.
                                if (await this.ContinueWithAsync(response, true))
                                {
                                    // Club info is refreshed first so cash and squad counts
                                    // reflect the purchase, then the periodic player-list refresh
                                    // is triggered at once.
                                    await this.Data.UpdateClubInfo();
                                    await this.App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
                                    this.MakePlayerLinkGrayAndUnclickable(player.Guid);
                                    // The purchase message is stored while all popups close, and
                                    // the two run at the same time.
                                    await Task.WhenAll(this.App.MessageService.AddMessageAsync("You purchased " + player.FullName + " for " + player.MarketPriceLong.ShortNum(), false, new long?()), Toolkit.CloseAllPopupsAsync(false));
                                    // For the first purchases at the marketplace, counted from the
                                    // refreshed club info, a longer how-to popup explains how to
                                    // add the player to the line-up. It is protected from
                                    // auto-closing for five seconds.
                                    if (this.ClubInfo != null && this.ClubInfo.NumPlayersBoughtAtMarketplace <= 2)
                                    {
                                        Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(5.0);
                                        await this.Popup("Success!", player.FullName + " has joined your club!" + Environment.NewLine + Environment.NewLine + "To add him to your line-up:" + Environment.NewLine + "go to Squad > Roster," + Environment.NewLine + "click the shirt number you want to give him," + Environment.NewLine + "and then click his name.");
                                    }
                                    else
                                    {
                                        await this.PopupSuccess(player.FullName + " has joined your club!");
                                    }
                                }
                            }
                        }
                    }, "Yes", "Cancel", true, false);
                }
            }
        }

        /// <summary>
        /// The numbers are saved in Pref.MarketSortMode and checked against 1, 2 and 3 in the
        /// constructor, so changing them would alter how saved preferences are read.
        /// </summary>
        private enum SortMode
        {
            Rating = 1,
            Price = 2,
            Vitality = 3,
        }
    }
}
