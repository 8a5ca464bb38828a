/*
 * Builds and runs the squad training page, which has four tabs: training setup, hired trainers,
 * trainer hiring and health club. Their visibility, texts and colours are mapped to properties of
 * display-manager objects, chiefly _dmTraining, _dmPlayers, _dmMyTrainerEntries and _dmHealthClub.
 * The per-position player grids and the trainer slot list are built inside Task.Run and placed
 * into containers made in the constructor, through rebuild callbacks handed to the display
 * managers in InitAsync. Saving a setup, running training, hiring or firing a trainer and
 * upgrading the health club each pass through a confirmation popup, local checks, a server call
 * and then a refresh of club info or the player list. The hire tab filters Trainer.AllTrainers by
 * three slider-driven skill thresholds and pages through the matches one trainer at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.DisplayManager.Training;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.Shared;
using static Sidelines.Shared.Texts;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Environment = System.Environment;

namespace Sidelines.App.Page.Squad
{
    /// <summary>
    /// Page class; the base constructor flags are passed as (true, true) and the tab is registered
    /// under App.Page.SquadTabContainer.
    /// </summary>
    public class SquadTabTraining : ElroFenContentPage
    {
        /// <summary>
        /// Holders for the goalkeeper, defender, midfielder and attacker grids; CreatePlayerList
        /// replaces their content and CreatePlayerListPerPosition stacks them in that order.
        /// </summary>
        private readonly StackLayout _containerGoalkeepers;
        private readonly StackLayout _containerDefenders;
        private readonly StackLayout _containerMidfielders;
        private readonly StackLayout _containerAttackers;
        /// <summary>
        /// Receives either the currently paged trainer box or a "no trainers found" label from
        /// ViewMatchingTrainers and UpdateDisplayedTrainer.
        /// </summary>
        private readonly StackLayout _containerHireTrainerResults;
        /// <summary>
        /// Filled by CreateMyTrainerList with one framed section per trainer slot.
        /// </summary>
        private readonly StackLayout _containerMyTrainers;
        /// <summary>
        /// Supplies cost, level and text properties for the health club tab and is passed as the
        /// binding source in CreateHealthClubTab.
        /// </summary>
        private readonly DmHealthClub _dmHealthClub;
        private readonly DmTraining _dmTraining;

        /// <summary>
        /// Indexed directly by skill id: position 0 holds "None" and positions 1–7 hold the skill
        /// names for ids 1–7.
        /// </summary>
        private readonly List<string> _skillNames;
        /// <summary>
        /// Trainers that passed the last filter run, in salary order; _currentTrainerIdx points
        /// into this list.
        /// </summary>
        private readonly List<Trainer> _matchingTrainers = new List<Trainer>();
        /// <summary>
        /// Skill ids 0–7; id 0 stands for "no skill" and the dropdowns offer only ids 1–7, so
        /// dropdown index i maps to id i + 1.
        /// </summary>
        private readonly byte[] _trainableSkillIds;

        /// <summary>
        /// Minimum cap across all skills a trainer must reach to be listed; starts at 0 and is set
        /// from the slider during setup.
        /// </summary>
        private int _allSkillValueReq;
        /// <summary>
        /// Zero-based position of the trainer shown on the hire tab; reset to 0 on every filter run
        /// and moved by the backward/forward buttons.
        /// </summary>
        private int _currentTrainerIdx;

        /// <summary>
        /// Skill pickers for the hire filter; their SelectedIndex is read, and possibly corrected,
        /// in ViewMatchingTrainers.
        /// </summary>
        private Picker _ddlPrimarySkillId;
        private Picker _ddlSecondarySkillId;
        /// <summary>
        /// Created in InitAsync rather than the constructor because their rebuild callbacks call
        /// back into this page.
        /// </summary>
        private DmMyTrainerEntries _dmMyTrainerEntries;
        private DmPlayers _dmPlayers;

        private Label _lblAllSkillsRequirement;
        private Label _lblPrimarySkillRequirement;
        private Label _lblSecondarySkillRequirement;
        /// <summary>
        /// Threshold values, not slider positions; GetSkillValueFromSliderValue converts positions
        /// to these numbers. The 100 starting values are overwritten when CreateHireTrainerTab
        /// initialises the sliders.
        /// </summary>
        private int _primarySkillValueReq = 100;

        private int _secondarySkillValueReq = 100;
        private Slider _sliderAllSkillsRequirement;
        private Slider _sliderPrimarySkillRequirement;
        private Slider _sliderSecondarySkillRequirement;

        /// <summary>
        /// Sets page metadata and creates the fixed containers, then starts InitAsync without
        /// awaiting it, so the page content is filled in after the constructor returns.
        /// </summary>
        public SquadTabTraining() : base(true, true)
        {
            Title = "TRAINING";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.SquadTabContainer;
            _dmTraining = new DmTraining();
            _dmHealthClub = new DmHealthClub();

            // Because the ids are the contiguous range 0–7, an id doubles as an index into
            // _skillNames.
            _trainableSkillIds = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 };
            // Id 0 is named "None" here instead of asking PlayerViewBuilder for a name.
            _skillNames = _trainableSkillIds.Select(id => id == 0 ? "None" : PlayerViewBuilder.GetSkillName(id)).ToList();

            // Each container is taken from StackVertical on its own, so later SetContent calls
            // target them separately.
            _containerGoalkeepers = StackVertical;
            _containerDefenders = StackVertical;
            _containerMidfielders = StackVertical;
            _containerAttackers = StackVertical;
            _containerMyTrainers = StackVertical;
            _containerHireTrainerResults = StackVertical;

            // Fire-and-forget: any exception in InitAsync surfaces through async void rather than
            // to the caller.
            InitAsync();
        }

        /// <summary>
        /// Builds the hire tab: two skill dropdowns, each paired with a threshold slider, plus an
        /// all-skills slider. Any change reruns ViewMatchingTrainers, which writes its results into
        /// _containerHireTrainerResults.
        /// </summary>
        private StackLayout CreateHireTrainerTab()
        {
            // Dropdown lists skip "None", and the primary and secondary pickers are given 0 and 1
            // as their second argument so they start on different skills.
            var stacked = StackVertical
                .Add(Label("Select trainer skill requirements").HorizCenter().TextHorizCenter().AirBelowBig())
                .Add(
                    Grid(GridLength.Auto, GridLength.Star)
                        .AddRow().Add(Placeholder.MarginBottom(-5)).Add(_lblPrimarySkillRequirement = Label().HorizCenter().MarginBottom(-5))
                        .AddRow().Add(_ddlPrimarySkillId = Dropdown("Select skill", 0, ViewMatchingTrainers, false, _skillNames.Skip(1).ToArray()))
                        .Add(_sliderPrimarySkillRequirement = Slider(OnPrimarySkillRequirementChanged, 1, 69, 1, _ => ViewMatchingTrainers()))
                        .AddAirRow(5)
                        .AddRow().Add(Placeholder.MarginBottom(-5)).Add(_lblSecondarySkillRequirement = Label().HorizCenter().MarginBottom(-5))
                        .AddRow().Add(_ddlSecondarySkillId = Dropdown("Select skill", 1, ViewMatchingTrainers, false, _skillNames.Skip(1).ToArray()))
                        .Add(_sliderSecondarySkillRequirement = Slider(OnSecondarySkillRequirementChanged, 1, 69, 1, _ => ViewMatchingTrainers()))
                        .AddAirRow(9)
                        .AddRow().Add(Placeholder.MarginBottom(-5)).Add(_lblAllSkillsRequirement = Label().HorizCenter().MarginBottom(-5))
                        .AddRow().Add(Label("All skills"))
                        .Add(_sliderAllSkillsRequirement = Slider(OnAllSkillsRequirementChanged, 1, 69, 1, _ => ViewMatchingTrainers()))
                );

            // Each slider is moved to 2 and then back to 1 so its value-changed handler runs even
            // if the slider already holds 1; Xamarin.Forms raises no change for an unchanged
            // value. This fills the requirement label and field with the value for position 1
            // (25).
            _sliderPrimarySkillRequirement.Value = 2;
            _sliderPrimarySkillRequirement.Value = 1;
            _sliderSecondarySkillRequirement.Value = 2;
            _sliderSecondarySkillRequirement.Value = 1;
            _sliderAllSkillsRequirement.Value = 2;
            _sliderAllSkillsRequirement.Value = 1;

            // The trainer-slots-full notice and the browse section are independent children; the
            // whole tab shows only when ShouldShowHireTrainerTab is true.
            return StackVertical
                .Add(CreamLabel("No trainer slots open").HorizCenter().TextHorizCenter().AirBelowBig().MapVisible("HasAnyTrainerAndCantHireMore", _dmTraining))
                .Add(BoxHeader("Browse trainers"))
                .Add(stacked.ToSmoothFrame().AirBelowHuge())
                .Add(_containerHireTrainerResults)
                .MapVisible("ShouldShowHireTrainerTab", _dmTraining);
        }

        /// <summary>
        /// Rebuilds the trainer slot list in the background and swaps it into the container on the
        /// main thread; passed to DmMyTrainerEntries as its rebuild callback.
        /// </summary>
        private async Task CreateMyTrainerList(StackLayout container)
        {
            // Views are created inside Task.Run and only attached on the main thread in the last
            // step.
            var stack = await Task.Run(() =>
            {
                var list = StackVertical;

                // One section per entry in _dmMyTrainerEntries.Items; each entry is the binding
                // source for its own labels.
                foreach (var item in _dmMyTrainerEntries.Items)
                {
                    // Visible only when the slot holds a trainer; the fire button passes the
                    // entry's TrainerId to FireTrainer(short).
                    var stackTrainer = StackVertical
                        .MapVisible("HasTrainerInSlot", item)
                        .Add(CreamLabel("Expertise").HorizCenter().TextHorizCenter().UpperSmall())
                        .Add(Label().MapText("ExpertiseText", item).HorizCenter().TextHorizCenter().AirBelowMedium())
                        .Add(CreamLabel("Proficient at").HorizCenter().TextHorizCenter().UpperSmall())
                        .Add(Label().MapText("ProficientText", item).HorizCenter().TextHorizCenter().AirBelowMedium())
                        .Add(CreamLabel("Decent at").HorizCenter().TextHorizCenter().UpperSmall())
                        .Add(Label().MapText("DecentText", item).HorizCenter().TextHorizCenter().AirBelowMedium())
                        .Add(CreamLabel("Currently teaching").HorizCenter().TextHorizCenter().UpperSmall())
                        .Add(Label().MapText("CurrentlyTeachingText", item).HorizCenter().TextHorizCenter().AirBelowMedium())
                        .Add(CreamLabel("Notes").HorizCenter().TextHorizCenter().UpperSmall())
                        .Add(Label().MapText("Notes", item).HorizCenter().TextHorizCenter().AirBelowBig())
                        .Add(Button("", () => FireTrainer(item.TrainerId), 1500).MapText("FireButtonText", item));
                    // Unlocked but empty slots get a Hire link that switches tabs; locked slots
                    // get a link to the merits page. The links use HasUnlockedSlot and
                    // NotUnlockedSlot, so a slot shows one or the other.
                    var linkHire = ElroFenLink("Hire", _dmTraining.SetTabHire).HorizCenter().MapVisible("HasUnlockedSlot", item).AirAboveSmall();
                    var linkMerits = ElroFenLink("View merits", async () => await App.Page.MeritsTabInProgress.NavigateTo(true, true)).HorizCenter().MapVisible("NotUnlockedSlot", item).AirAboveSmall();
                    // Shown for an empty slot, with opposite visibility to stackTrainer; the two
                    // are placed in one frame.
                    var stackNoTrainer = StackVertical
                        .MapVisible("NoTrainerInSlot", item)
                        .Add(GreenLabel("Open trainer slot").HorizCenter().TextHorizCenter().MapVisible("HasUnlockedSlot", item))
                        .Add(Label("Trainer slot not yet unlocked").HorizCenter().TextHorizCenter().MapVisible("NotUnlockedSlot", item))
                        .Add(linkHire)
                        .Add(linkMerits);
                    // The header label is returned through an out parameter so its text can be
                    // bound to the entry's Title.
                    var header = BoxHeaderMvm(out var lblTitle);
                    lblTitle.MapText("Title", item);
                    list.Add(header, StackVertical.Add(stackTrainer, stackNoTrainer).ToSmoothFrame().AirBelowHuge());
                }

                return list;
            });
            // Replacing content must happen on the main thread, so the finished stack is handed
            // over with InvokeOnMainThreadAsync.
            await MainThread.InvokeOnMainThreadAsync(() => container.SetContent(stack));
        }

        /// <summary>
        /// Builds one position's grid: a title row with the player count, then one row per player
        /// with name link, skill picker, trainer picker, last skill-ups label and a notes icon. The
        /// grid is built in Task.Run and set through Uif.
        /// </summary>
        private async Task CreatePlayerList(StackLayout container, DmPlayersInPosition dmPlayersInPos, string title)
        {
            var frame = await Task.Run(() =>
            {
                // Count is read once; the loop and the "(count)" title use the same snapshot of
                // Items.
                var count = dmPlayersInPos.Items.Count;
                // A hidden "+22" label is placed in the title row at the fourth column, the
                // auto-sized column the skill-up labels use.
                var hackyLabel = Label("+22").HorizCenter().VertiCenter().AirRightSmall().Invisible();
                var label = LabelFromSpans(Span(title.ToUpperSafe(), true, -1.5).Orange(),
                    Span($" ({count})", false, -1.5).LighterGray());
                var grid = Grid(GridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto)
                    .AddRow().AddToAllCells(label.AirBelowSmall()).Add(0, 3, hackyLabel, 1, 1).AddAirRow(3);
                // Every row binds to its own item, so visibility, selections and colours follow
                // the item's properties.
                for (var i = 0; i < count; i++)
                {
                    var item = dmPlayersInPos.Items[i];
                    // Every row but the last gets 13 units of extra spacing through the fourth
                    // ExtraAir argument; the last row gets 0.
                    var airRight = i == count - 1 ? 0 : 13;
                    // Tapping a name hands the item to _dmPlayers.ClickedPlayer, which can lead to
                    // OnPlayerClicked.
                    var linkName = ElroFenLinkMvm(() => _dmPlayers.ClickedPlayer(item)).ExtraAir(0, 0, 0, airRight).TailTruncate().MapText("Name", item).MapVisible("HasData", item);

                    // Item source, selection and shown text are mapped to the item, and SkillName
                    // or TrainerName is shown for each entry.
                    var dropdownSkill = DropdownMvm("Select skill").AirRightSmall().VertiCenter().ExtraAir(0, 0, 0, airRight)
                        .MapItemSource("TrainableSkills", item).MapSelectedItem("SelectedSkill", item).MapShownItemProperty("SkillName").MapVisible("HasData", item);
                    var dropdownTrainer = DropdownMvm("Trainer\u00A0\u00A0\u00A0\u00A0\u00A0").AirRightSmall().VertiCenter().ExtraAir(0, 0, 0, airRight)
                        .MapItemSource("AvailableTrainers", item).MapSelectedItem("SelectedTrainer", item).MapShownItemProperty("TrainerName").MapVisible("HasData", item);
                    // After a skill or trainer change the item is updated, its happiness colour
                    // recomputed, the pending-changes flag refreshed without awaiting, and the
                    // page totals recalculated, in that order.
                    dropdownSkill.SelectedIndexChanged += (sender, args) =>
                    {
                        _dmPlayers.OnSelectedSkillChanged(item);
                        _dmPlayers.UpdateTrainingSetupAndHappinessColor(item);
                        _ = _dmPlayers.UpdatePendingChangesFlagAsync();
                        UpdateLiveNumbers();
                    };
                    dropdownTrainer.SelectedIndexChanged += (sender, args) =>
                    {
                        _dmPlayers.OnSelectedTrainerChanged(item);
                        _dmPlayers.UpdateTrainingSetupAndHappinessColor(item);
                        _ = _dmPlayers.UpdatePendingChangesFlagAsync();
                        UpdateLiveNumbers();
                    };

                    // Shows the skill-up count from the last training, bound to
                    // LastTrainingNumSkillupsText.
                    var lblLastSkillUps = Label().HorizCenter().VertiCenter().AirRightSmall().ExtraAir(0, 0, 0, airRight).MapText("LastTrainingNumSkillupsText", item).MapVisible("HasData", item);
                    // Clipboard icon coloured by TrainingHappinessColor; tapping it opens
                    // ShowTrainingNotes for this item.
                    var lblFreeTrainingHappinessIndicator = ElroFenLinkMvm("clipboard", () => ShowTrainingNotes(item)).FaRegular()
                        .VertiCenter().MarginTop(1).Bigger().ExtraAir(0, 0, 0, airRight).MapColor("TrainingHappinessColor", item).MapVisible("HasData", item);
                    grid.AddRow().Add(linkName).Add(dropdownSkill).Add(dropdownTrainer).Add(lblLastSkillUps).Add(lblFreeTrainingHappinessIndicator);
                }

                // The whole grid is framed and spaced from the section above before being returned
                // to the caller.
                return grid.ToSmoothFrame().AirAboveHuge();
            });

            // The frame is built off the UI thread; attaching it is handed to Uif.
            Uif(() => container.SetContent(frame));
        }

        /// <summary>
        /// Completes page setup: warms the trainer list, creates the display managers with their
        /// rebuild callbacks, adds every tab to Container, then links the hire results action.
        /// </summary>
        private async void InitAsync()
        {
            // Reading Trainer.AllTrainers here triggers its load before the lists need it; the
            // value itself is discarded.
            _ = Trainer.AllTrainers; //load trainers

            // Rebuild callback: each call recreates the whole trainer slot list.
            _dmMyTrainerEntries = new DmMyTrainerEntries(async () => await CreateMyTrainerList(_containerMyTrainers));
            // The four callbacks read the _dmPlayers field when they run, so they use the instance
            // assigned on this line. OnPlayerClicked is passed for player taps.
            _dmPlayers = new DmPlayers(async () => await CreatePlayerList(_containerGoalkeepers, _dmPlayers.DmGks, "Goalkeepers"),
                async () => await CreatePlayerList(_containerDefenders, _dmPlayers.DmDefs, "Defenders"),
                async () => await CreatePlayerList(_containerMidfielders, _dmPlayers.DmMids, "Midfielders"),
                async () => await CreatePlayerList(_containerAttackers, _dmPlayers.DmAtts, "Attackers"),
                OnPlayerClicked);
            // The tabs are created after _dmPlayers exists because CreateTrainingTab binds to it.
            // Two parts are awaited because they load unlock data first.
            Container.Add(BigHeaderLabel("Training").MapText("PageHeader", _dmTraining),
                CreateNavigationMenu(),
                CreateTrainingSubMenu(),
                BigAir.MapVisible("ShouldShowMainMenu", _dmTraining),
                CreateTrainingTab(),
                await CreateTrainingFeatureNotUnlockedAsync(),
                CreateMyTrainersTab(),
                CreateHireTrainerTab(),
                CreateHealthClubTab(),
                await CreateHealthClubFeatureNotUnlockedAsync());
            
            // Lets _dmTraining trigger a new filter run on the hire tab, using the current slider
            // and dropdown values.
            _dmTraining.ViewHireTrainerResultsAction = ViewMatchingTrainers;
        }

        /// <summary>
        /// Opens a player popup built by PlayerViewBuilder; playersToSwipeTo is passed on so the
        /// popup can move between players.
        /// </summary>
        private async void OnPlayerClicked(PlayerVm player, List<PlayerVm> playersToSwipeTo)
        {
            var stackMain = await PlayerViewBuilder.BuildAsync(player, playersToSwipeTo: playersToSwipeTo);
            await Popup(stackMain);
        }

        /// <summary>
        /// Discard/Save buttons, shown only while _dmPlayers reports pending changes.
        /// </summary>
        private ElroFenGrid CreateStackPendingChanges()
        {
            return Grid(GridLength.Star, GridLength.Star).AirAboveBig()
                .AddRow().Add(Button("Discard changes", DiscardPendingChanges, 1500).Red().AirRightTiny()).Add(Button("Save changes", SaveChanges, 1500).Green().AirLeftTiny())
                .MapVisible("HasPendingChanges", _dmPlayers);
        }

        /// <summary>
        /// Shown only when there are no pending changes, so training cannot be started from this
        /// row with unsaved edits.
        /// </summary>
        private ElroFenGrid CreateStackCurrentSetupAndStartTraining()
        {
            return Grid(GridLength.Star, GridLength.Star).AirAboveBig()
                .AddRow().Add(Button("Current setup", ShowTrainingInfoAsync, 1500).AirRightTiny()).Add(Button("Run training", PreStartTraining, 1500).AirLeftTiny())
                .MapVisible("NoPendingChanges", _dmPlayers);
        }

        /// <summary>
        /// Holds three status grids; each has its own visibility flag on _dmTraining and shows a
        /// different combination of the hasten, resting and boost values.
        /// </summary>
        private StackLayout CreateHastenRestingBoostStatusStack()
        {
            return StackVertical.Add(CreateHastenRestingGrid(), CreateHastenRestingBoostGrid(), CreateBoostGrid());
        }

        /// <summary>
        /// Boost-only grid; its link opens the camp benefit explanation.
        /// </summary>
        private ElroFenGrid CreateBoostGrid()
        {
            return Grid(GridLength.Star)
                .AddRow().Add(SexyLabel().Green().MapText("BoostPercentText", _dmTraining))
                .AddRow().Add(ElroFenLink("Boost", PopupCampBenefitInfo).HorizCenter().UpperSmall())
                .MapVisible("ShouldShowSexyGridBoost", _dmTraining);
        }

        /// <summary>
        /// Hasten and resting values in two columns; each link opens an explanation popup.
        /// </summary>
        private ElroFenGrid CreateHastenRestingGrid()
        {
            return Grid(GridLength.Star, GridLength.Star)
                .AddRow().Add(SexyLabel().MapText("HastenText", _dmTraining)).Add(SexyLabel().MapText("RestingText", _dmTraining))
                .AddRow().Add(ElroFenLink("Hasten", PopupHastenInfo).HorizCenter().UpperSmall()).Add(ElroFenLink("Resting", PopupRestingInfo).HorizCenter().UpperSmall())
                .MapVisible("ShouldShowSexyGridHastenResting", _dmTraining);
        }

        /// <summary>
        /// Three-column variant that adds the boost value next to hasten and resting.
        /// </summary>
        private ElroFenGrid CreateHastenRestingBoostGrid()
        {
            return Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                .AddRow().Add(SexyLabel().MapText("HastenText", _dmTraining)).Add(SexyLabel().MapText("RestingText", _dmTraining)).Add(SexyLabel().Green().MapText("BoostPercentText", _dmTraining))
                .AddRow().Add(ElroFenLink("Hasten", PopupHastenInfo).HorizCenter().UpperSmall()).Add(ElroFenLink("Resting", PopupRestingInfo).HorizCenter().UpperSmall()).Add(ElroFenLink("Boost", PopupCampBenefitInfo).HorizCenter().UpperSmall())
                .MapVisible("ShouldShowSexyGridHastenRestingBoost", _dmTraining);
        }

        /// <summary>
        /// Fixed order: goalkeepers, defenders, midfielders, attackers.
        /// </summary>
        private StackLayout CreatePlayerListPerPosition()
        {
            return StackVertical.Add(_containerGoalkeepers, _containerDefenders, _containerMidfielders, _containerAttackers);
        }

        /// <summary>
        /// The "hire a trainer" prompt and the working area use HasNoTrainers and HasTrainers; the
        /// tab as a whole follows ShouldShowTrainingTab.
        /// </summary>
        private StackLayout CreateTrainingTab()
        {
            var lblNoTrainersMessage = CreamLabel("Hire a trainer to get started!").HorizCenter().TextHorizCenter().MapVisible("HasNoTrainers", _dmTraining);
            var trainersAvailableStack = StackVertical.Add(
                CreateHastenRestingBoostStatusStack(),
                CreateStackPendingChanges(),
                CreateStackCurrentSetupAndStartTraining(),
                CreatePlayerListPerPosition()).MapVisible("HasTrainers", _dmTraining);
            // Both children sit in one stack whose visibility is mapped on top of theirs.
            return StackVertical.Add(lblNoTrainersMessage, trainersAvailableStack).MapVisible("ShouldShowTrainingTab", _dmTraining);
        }

        /// <summary>
        /// Shows the prompt when no trainers are hired, followed by the slot list container filled
        /// by CreateMyTrainerList.
        /// </summary>
        private StackLayout CreateMyTrainersTab()
        {
            return StackVertical.Add(
                CreamLabel("Hire a trainer to get started!").HorizCenter().TextHorizCenter().AirBelowBig().MapVisible("HasNoTrainers", _dmTraining),
                _containerMyTrainers).MapVisible("ShouldShowMyTrainersTab", _dmTraining);
        }
        
        /// <summary>
        /// Builds the health club tab: description, current level info when a club exists, and an
        /// upgrade frame with costs and a button, hidden at max level.
        /// </summary>
        private StackLayout CreateHealthClubTab()
        {
            // The cost labels come back through out parameters so their texts can be bound to
            // _dmHealthClub.
            var stackCosts = CashIconTokenIconMvm(out var lblCashCost, out var lblTokenCost);
            lblCashCost.MapText("UpgradeCashCostText", _dmHealthClub);
            lblTokenCost.MapText("UpgradeTokenCostString", _dmHealthClub);
            // Each section is shown or hidden by its own _dmHealthClub flag, and the whole tab
            // follows ShouldShowHealthClubTab on _dmTraining.
            return StackVertical.VertiFillExp()
                .Add(Label("heartbeat").FaSolid().HorizCenter().Red().Opacity(0.7).FontSize(50).AirBelowSmall())
                .Add(Label().MapText("AboutHealthClubText", _dmHealthClub).HorizCenter().TextHorizCenter().AirBelowHuge())
                .Add(Label("Establish a health club to offer your players basic benefits with a sauna and a physio.").TextHorizCenter().MapVisible("HasNoHealthClub", _dmHealthClub))
                .Add(StackVertical.HorizCenter()
                    .Add(OrangeHeaderLabel().HorizCenter().TextHorizCenter().AirBelowTiny().MapText("HealthClubTitle", _dmHealthClub))
                    .Add(LabelFromSpans(
                        Span("Rest need reduction: "),
                        Span().Green().MapText("TotalCooldownReductionTimeString", _dmHealthClub)
                    ).HorizCenter().TextHorizCenter().AirBelowTiny())
                    .Add(Label("Upgrade to the next level to" + Environment.NewLine + "further reduce rest needs.").HorizCenter().TextHorizCenter().MapVisible("HealthClubIsNotMaxLevel", _dmHealthClub))
                    .Add(GreenLabel("Max level reached!").HorizCenter().TextHorizCenter().MapVisible("IsHealthClubMaxLevel", _dmHealthClub))
                    .MapVisible("HasHealthClub", _dmHealthClub))
                .Add(StackVertical
                    .Add(OrangeHeaderLabel().HorizCenter().TextHorizCenter().AirBelowTiny().MapText("UpgradeTitle", _dmHealthClub))
                    .Add(Label("Restitution time").HorizCenter().TextHorizCenter().AirBelowTiny())
                    .Add(LabelFromSpans(
                        Span().Red().Strikethrough().MapText("CurrentCooldownTimeString", _dmHealthClub),
                        Span("\u00A0\u00A0"),
                        Span().Green().MapText("CooldownAfterUpgradeTimeString", _dmHealthClub)
                    ).HorizCenter().TextHorizCenter().AirBelowBig())
                    .Add(Label("Establishment cost").HorizCenter().TextHorizCenter().AirBelowTiny().MapVisible("HasNoHealthClub", _dmHealthClub))
                    .Add(stackCosts.HorizCenter().AirBelowSmall())
                    .Add(Button(string.Empty, async () => await EstablishHealthClubAsync(), 1500).MapText("UpgradeButtonText", _dmHealthClub))
                    .ToSmoothFrame().VertiEndExp().MapVisible("HealthClubIsNotMaxLevel", _dmHealthClub))
                .MapVisible("ShouldShowHealthClubTab", _dmTraining);
        }

        /// <summary>
        /// Tab links call _dmTraining setters; NoClickCooldown allows quick switching and each
        /// link's colour is bound to show the selected tab.
        /// </summary>
        private StackLayout CreateNavigationMenu()
        {
            return StackWithSeparatedItems(StackHorizontal.Add(ElroFenLinkMvm("Training", _dmTraining.SetTabTraining)
                        .UpperSmall().NoClickCooldown().MapColor("ColorTraining", _dmTraining),
                    ElroFenLinkMvm("My trainers", _dmTraining.SetTabMyTrainers)
                        .UpperSmall().NoClickCooldown().MapColor("ColorMyTrainers", _dmTraining),
                    ElroFenLinkMvm("Hire", _dmTraining.SetTabHire)
                        .UpperSmall().NoClickCooldown().MapColor("ColorHireTrainer", _dmTraining),
                    ElroFenLinkMvm("Health Club", _dmTraining.SetTabHealthClub)
                        .UpperSmall().NoClickCooldown().MapColor("ColorHealthClub", _dmTraining)))
                .MapVisible("ShouldShowMainMenu", _dmTraining).HorizCenter().AirBelow();
        }

        /// <summary>
        /// "Auto-assign" and "Clear" actions, matched by position in the two lists.
        /// </summary>
        private StackLayout CreateTrainingSubMenu()
        {
            return LinkMenu(new List<string> { "Auto-assign", "Clear" }, new List<Action> { AutoAssignTrainers, ClearTrainingAssignments }, false).MapVisible("ShouldShowTrainingSubMenu", _dmTraining);
        }

        /// <summary>
        /// After confirmation, clears all selected skills and trainers and recalculates page
        /// totals; saving still needs Save changes.
        /// </summary>
        private void ClearTrainingAssignments()
        {
            PopupConfirmation("Clear skills?", "Clear skills to train and assigned trainers?", () =>
            {
                _dmPlayers.ClearSelectedSkillsAndTrainers();
                UpdateLiveNumbers();
            });
        }

        /// <summary>
        /// After confirmation, fills only unassigned skills and trainers; the result stays pending
        /// until saved or discarded.
        /// </summary>
        private void AutoAssignTrainers()
        {
            PopupConfirmation("Suggest skills?", "Suggest a skill to train or a suitable trainer where not currently assigned?" + Environment.NewLine + Environment.NewLine + "The suggested setup can be discarded or saved.", () =>
            {
                _dmPlayers.AutoAssignSkillsAndTrainers();
                UpdateLiveNumbers();
            });
        }

        /// <summary>
        /// Confirmation uses "Yes"/"No" labels; on yes, pending edits are dropped and totals
        /// recalculated.
        /// </summary>
        private void DiscardPendingChanges()
        {
            PopupConfirmation("Cancel changes?", "Cancel pending changes to your training setup?", () =>
            {
                _dmPlayers.DiscardPendingChanges();
                UpdateLiveNumbers();
            }, "Yes", "No");
        }

        /// <summary>
        /// Saves the pending setup through the Api behind a spinner. On success it clears the
        /// pending flag, refreshes the player list and stops the spinner.
        /// </summary>
        private async void SaveChanges()
        {
            await PopupConfirmationAsync("Save changes?", "Save pending changes to your training setup?", async () =>
            {
                // Built from the current pending edits; an empty entry list ends the method with
                // no server call and no message.
                var setup = await _dmPlayers.GetPendingTrainingSetupAsync();

                if (!setup.Entries.Any())
                {
                    return;
                }

                // ShouldKeepSpinning keeps the spinner up through the success callback, which
                // turns it off and stops the spinner itself.
                Toolkit.ShouldKeepSpinning = true;
                // The success callback marks the setup as saved before running the player list
                // refresh job, then notifies.
                await SpinDo(() => Api.SaveTrainingSetup(setup), "Saving changes...", async () =>
               {
                   _dmPlayers.SetNoPendingChanges();
                   UpdateLiveNumbers();
                   await App.PeriodicRefreshService.RunNow(Domain.Consts.JobId.PlayerListRefresh);
                   NotifySuccess("Setup saved!");
                   Toolkit.ShouldKeepSpinning = false;
                   await SpinnerStopAsync();
               });
            });
        }

        /// <summary>
        /// Looks up by position, so any id above 7 is outside _skillNames and throws; id 0 returns
        /// "None".
        /// </summary>
        private string GetSkillName(byte skillId)
        {
            return _skillNames[skillId];
        }

        /// <summary>
        /// Establishes (at level 0) or upgrades the health club. It checks cash, then tokens, then
        /// the level cap, before calling the server behind a spinner.
        /// </summary>
        private async Task EstablishHealthClubAsync()
        {
            (int cashCost, int tokenCost) = FormulaService.GetHealthClubUpgradeCashCostTokenCost(ClubInfo.HealthClubLevel);

            // Cost is based on the current level; for example a club at level 5 is charged the
            // price FormulaService gives for level 5.
            if (DmClubInfo.AvailableCash < cashCost)
            {
                await PopupInsufficientCash(cashCost);
                return;
            }

            if (ClubInfo.NumTokens < tokenCost)
            {
                await PopupInsufficientTokens(tokenCost);
                return;
            }

            // Level 40 is treated as the ceiling here and in PopupHastenInfo.
            if (ClubInfo.HealthClubLevel >= 40)
            {
                await Popup("Max level reached", "Your health club is already at the max level");
                return;
            }

            // Level 0 means no club yet, so the spinner text says "Establishing..."; any higher
            // level says "Upgrading...".
            var goIcon = ClubInfo.HealthClubLevel == 0 ? "Establishing..." : "Upgrading...";
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync(goIcon);
            // The server can still answer with HealthClubIsAtMaxLevel, which is handled separately
            // from the generic result path.
            var response = await App.Api.UpgradeHealthClub();

            if (response.ResultCode == ResultCode.HealthClubIsAtMaxLevel)
            {
                await Popup("Max level reached", "Your health club is already at the max level");
                return;
            }

            // ContinueWithAsync decides success from the response; club info is reloaded only on
            // success.
            var success = await ContinueWithAsync(response);

            if (success)
            {
                await Data.UpdateClubInfo();
                // Reads the level after the reload, so a club that went from 0 to 1 is reported as
                // "established".
                var moreCorrectText = ClubInfo.HealthClubLevel == 1 ? "established" : "upgraded";

                await PopupSuccess($"Facilities {moreCorrectText}!");
            }
        }

        /// <summary>
        /// The unlock notice is created from WillUnlockSquadTraining and shown while
        /// HasNotUnlockedTraining is true.
        /// </summary>
        private async Task<ElroFenGrid> CreateTrainingFeatureNotUnlockedAsync()
        {
            return (await FeatureNotUnlockedAsync(x => x.WillUnlockSquadTraining, false)).MapVisible("HasNotUnlockedTraining", _dmTraining);
        }

        /// <summary>
        /// Same pattern for the health club, using WillUnlockHealthClub and
        /// ShouldShowNotUnlockedHealthClub.
        /// </summary>
        private async Task<ElroFenGrid> CreateHealthClubFeatureNotUnlockedAsync()
        {
            return (await FeatureNotUnlockedAsync(x => x.WillUnlockHealthClub, false)).MapVisible("ShouldShowNotUnlockedHealthClub", _dmTraining);
        }

        /// <summary>
        /// Explains hastened training: the rest time for the current health club level and the
        /// per-player token cost of training now.
        /// </summary>
        private async void PopupHastenInfo()
        {
            // Cooldown minutes are turned into a relative time text by adding them to the current
            // time.
            var cooldownMins = FormulaService.GetTrainingCooldown(_dmTraining.HealthClubLevel);
            // The TimeSinceOrTo flags are passed as (true, true).
            var cooldownText = DateTime.Now.AddMinutes(cooldownMins).TimeSinceOrTo(true, true);
            var tokenCostNext = Trainer.GetPerPlayerTokenCostNextTraining(_dmTraining.NextTokenFreeTrainingTimeUtcTicks, true);
            var friendlyCondition = _dmTraining.HealthClubLevel < 1 ? "no Health Club" : $"your level {_dmTraining.HealthClubLevel} Health Club";
            // The upgrade hint is included only for levels 2 through 39; levels 0, 1 and 40 and
            // above get none.
            var improveMessage = _dmTraining.HealthClubLevel >= 40 || _dmTraining.HealthClubLevel <= 1 ? string.Empty : $"Upgrade your Health Club to further reduce post-training rest needs.{Environment.NewLine}{Environment.NewLine}";

            await Popup("Hasten training", $"With {friendlyCondition}, player restitution time between training sessions is {cooldownText}.{Environment.NewLine}{Environment.NewLine}{improveMessage}The cost of bribing your players to train again now is {tokenCostNext.NiceNumber(1)} tokens per joining player (based on remaining restitution time), max 100 for the training session.");
        }

        /// <summary>
        /// Public entry point to recalculate the page totals from the current player assignments.
        /// </summary>
        public void UpdateLiveNumbers()
        {
            _dmTraining.UpdateLiveNumbers(_dmPlayers);
        }

        /// <summary>
        /// Static explanation text for the camp boost value.
        /// </summary>
        private async void PopupCampBenefitInfo()
        {
            await Popup("Recent camp benefit", "Your players were recently coached at a training camp. While fresh in mind, expected gain from additional training is increased.");
        }

        /// <summary>
        /// Body text comes from _dmTraining.FreeTrainingInfoText.
        /// </summary>
        private async void PopupRestingInfo()
        {
            await Popup("Players resting", _dmTraining.FreeTrainingInfoText);
        }
        
        /// <summary>
        /// Shows a summary of the current setup and a breakdown of the training effect in a popup.
        /// </summary>
        private async void ShowTrainingInfoAsync()
        {
            // The count and wage lines use plain strings that take their values when the popup is
            // built; only the mapped labels follow later updates.
            var stack = StackVertical.Add(
                BigHeaderLabel("Training setup"),
                Label($"{_dmTraining.NumAssignedTrainers} trainer{_dmTraining.NumAssignedTrainers.PluralMaybe()} " +
                      $"assigned to {_dmTraining.NumAssignedPlayers} player{_dmTraining.NumAssignedPlayers.PluralMaybe()}").HorizCenter().TextHorizCenter(),
                Label("Total wages assigned trainers: " + _dmTraining.TotalWagesAssignedTrainers.ShortNum()).HorizCenter().TextHorizCenter().AirBelow(),
                Label().MapText("HastenBribeText", _dmTraining).MapVisible("IsTrainingNotFree", _dmTraining).HorizCenter().TextHorizCenter(),
                VeryLightGrayLabel().MapText("HastenBribeDetailsText", _dmTraining).MapVisible("IsTrainingNotFree", _dmTraining).HorizCenter().TextHorizCenter(),
                BigAir.MapVisible("IsTrainingNotFree", _dmTraining));

            // Three columns: label, operator ("+" or "x"), value. The camp row is hidden when
            // there is no camp benefit, and the total is coloured by TotalTrainingEffectColor.
            var gridBreakdown = Grid(GridLength.Auto, GridLength.Auto, GridLength.Auto).HorizCenter()
                .AddRow().Add(Label("Base training effect").AirRight()).Add(Placeholder).Add(Label("\u00A0100%").HorizEnd())
                .AddRow().Add(Label("Combined trainer lvl").AirRight()).Add(GreenLabel("+").AirLeft()).Add(GreenLabel().MapText("CombinedTrainerLevelText", _dmTraining).HorizEnd())
                .AddRow().Add(Label("Recent camp benefit").AirRight().MapVisible("HasCampBenefit", _dmTraining))
                    .Add(GreenLabel("x").AirLeft().MapVisible("HasCampBenefit", _dmTraining))
                    .Add(GreenLabel().MapText("RecentCampBenefitText", _dmTraining).HorizEnd().MapVisible("HasCampBenefit", _dmTraining))
                .AddRow().Add(Label("Total training effect").AirRight()).Add(Placeholder).Add(Label().MapText("TotalTrainingEffectText", _dmTraining).MapColor("TotalTrainingEffectColor", _dmTraining).HorizEnd());
            stack.Add(gridBreakdown);

            // Recalculates the totals so the mapped labels in the popup show current values.
            _dmTraining.UpdateLiveNumbers(_dmPlayers);

            await Popup(stack.ToPopup());
        }

        /// <summary>
        /// Checks everything needed before starting training. It handles pending edits, an empty
        /// setup, cash for wages and, for hastened training, tokens and confirmations, then calls
        /// StartTraining if still allowed.
        /// </summary>
        private async void PreStartTraining()
        {
            // Unsaved edits must be saved or discarded first; the page is scrolled to the top.
            if (_dmPlayers.HasPendingChanges)
            {
                await Popup("Pending changes", "Pending changes to the training setup must be discarded or saved before training can commence.");
                await ScrollToTop(true);
                return;
            }
            
            // Counts come from _dmTraining for the current player assignments; the wage total is
            // compared with available cash below.
            var (numAssignedTrainers, totalWagesAssignedTrainers, numAssignedPlayers) = await _dmTraining.GetNumAssignedTrainersPlayersAndTrainerSalaryAsync(_dmPlayers);

            // Zero means no non-injured player has both a trainer and a skill.
            if (numAssignedPlayers == 0)
            {
                await Popup("Setup incomplete", "No non-injured players have been assigned both a trainer and a skill to work on");
                return;
            }
            
            if (DmClubInfo.AvailableCash < totalWagesAssignedTrainers)
            {
                await PopupInsufficientCash(totalWagesAssignedTrainers);
                return;
            }

            var continueToTraining = true;

            // Only hastened (not free) training costs tokens and may ask for confirmation.
            if (_dmTraining.IsTrainingNotFree)
            {
                // The per-player cost is computed from the next free training time, then turned
                // into the session total for numAssignedPlayers.
                var tokenCostNextTraining = Trainer.GetPerPlayerTokenCostNextTraining(_dmTraining.NextTokenFreeTrainingTimeUtcTicks, true);
                var tokenCost = Trainer.GetTotalTrainingTokenCostNextTraining(tokenCostNextTraining, numAssignedPlayers);

                if (DmClubInfo.NumTokens < tokenCost)
                {
                    await PopupInsufficientTokens(tokenCost);
                    return;
                }

                // The first hastened training always gets a one-time explanation. The preference
                // is set before the popup, so the explanation is not repeated even if it is
                // cancelled.
                if (!Pref.HasWarnedTrainingNotFree)
                {
                    continueToTraining = false;
                    Pref.HasWarnedTrainingNotFree = true;
                    // StartTraining is the confirm action here, so continueToTraining stays false
                    // to avoid starting twice.
                    await PopupConfirmationAsync("Hastened training", $"This is your first hastened training.{Environment.NewLine}{Environment.NewLine}The cost per joining player is {tokenCostNextTraining.NiceNumber(1)} tokens (based on remaining restitution time), but at most 100 in total for the training session.{Environment.NewLine}{Environment.NewLine}Check out the 'Hasten' label to see the total training cost quickly, or the 'Current setup' button for more details.", StartTraining, "Start training");
                }
                else if (Pref.ConfirmTraining)
                {
                    // Later hastened trainings ask again only while ConfirmTraining is on; the
                    // popup states the total token cost.
                    continueToTraining = false;
                    // Ticking the checkbox sets ConfirmTraining to false, which turns off this
                    // prompt for later trainings.
                    await Popup(StackVertical.Add(BigPopupHeaderLabel("Hastened training"), Label($"You've requested a hastened training.{Environment.NewLine}{Environment.NewLine}The cost per joining player is {tokenCostNextTraining.NiceNumber(1)} tokens (based on remaining restitution time), but at most 100 in total for the training session.{Environment.NewLine}{Environment.NewLine}Check out the 'Hasten' label to see the total training cost quickly, or the 'Current setup' button for more details.{Environment.NewLine}{Environment.NewLine}This training will cost {tokenCost} tokens.").AirBelow().FullHorizCenter(),
                        StackHorizontal.HorizCenter().AirBelowBig().Add(Checkbox(false, args => Pref.ConfirmTraining = !args.Value), Label("Disable this confirmation").VertiCenter()), Grid(GridLength.Star, GridLength.Star).AddRow()
                            .Add(Button("Cancel", () => Toolkit.CloseAllPopupsAsync(false), 1500).Red().AirRightTiny())
                            .Add(Button("Start training", () =>
                            {
                                // Only the Start training button sets the flag back to true;
                                // Cancel just closes the popups.
                                continueToTraining = true;
                                _ = Toolkit.CloseAllPopupsAsync(false);
                            }, 1500).Green().AirLeftTiny())).ToPopup());
                    // Waits until the popup is gone so the flag below reflects the button that was
                    // pressed.
                    await Toolkit.WaitUntilAllPopupsClosed();
                }
            }

            // True when no confirmation was needed or the user pressed Start training.
            if (continueToTraining)
            {
                await StartTraining();
            }
        }

        /// <summary>
        /// Runs training on the server behind a spinner and then refreshes club info and the player
        /// list.
        /// </summary>
        private async Task StartTraining()
        {
            // The spinner is started before the popups close so it stays up throughout the server
            // call.
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Running training session...");
            await Toolkit.CloseAllPopupsAsync(false);
            // _dmPlayers is told about the start before the server call.
            _dmPlayers.OnStartTraining();
            var result = await Api.StartTraining();
            // The refresh and completion popup run only if ContinueWithAsync reports success.
            if (await ContinueWithAsync(result))
            {
                await UpdateClubInfo();
                await App.PeriodicRefreshService.RunNow(Domain.Consts.JobId.PlayerListRefresh);
                // A short pause after the refresh, before the free-training notification check.
                await Task.Delay(150);
                App.Notif.ConsiderNotifyingFreeTrainingReady();
                await Popup("Training complete!", "Training notes for each player updated");
            }
        }

        /// <summary>
        /// Builds a notes popup for one player: the last training result text, with placeholders
        /// filled, followed by the player's own notes.
        /// </summary>
        private async void ShowTrainingNotes(DmPlayersInPositionEntry item)
        {
            var player = _dmPlayers.GetPlayer(item);

            // A player that cannot be resolved from the entry ends the method without a popup.
            if (player == null)
            {
                return;
            }

            var stack = StackVertical.Add(BigHeaderLabel("Training notes"), SubBigHeaderLabel(player.FullName ?? "").AirBelowHuge());

            // The result section is added only for a positive result id found in
            // TrainingResultTexts.
            if (player.LastTrainingResultId > 0 && TrainingResult.TrainingResultTexts.ContainsKey(player.LastTrainingResultId))
            {
                // Results 8, 9 and 10 use their text as it stands; all others are prefixed with
                // TrainingResult.Intro.
                var beginningText = Convert.ToInt32(player.LastTrainingResultId).IsOneOf(8, 9, 10) ? TrainingResult.TrainingResultTexts[player.LastTrainingResultId] : TrainingResult.Intro + TrainingResult.TrainingResultTexts[player.LastTrainingResultId];
                // Placeholders: $p name, $s skill (lower case), $n line break, $vo old value and
                // $vn new value. For example old 40 with increase 3 gives $vn = 43.
                var text = beginningText
                    .ReplaceSafe("$p", player.FirstNameOrAlias)
                    .ReplaceSafe("$s", GetSkillName(player.LastTrainingSkillId).ToLowerSafe())
                    .ReplaceSafe("$n", Environment.NewLine)
                    .ReplaceSafe("$vo", player.LastTrainingSkillOldVal.NiceNumber())
                    .ReplaceSafe("$vn", (player.LastTrainingSkillOldVal + player.LastTrainingIncrease).NiceNumber());
                // An unknown trainer id shows "??" in place of the name.
                var trainer = Trainer.AllTrainers.FirstOrDefault(t => t.Id == player.LastTrainerId);
                stack.Add(
                    OrangeLabel((trainer?.ShortName ?? "??") + ", " + _dmTraining.LastTrainingTimeLocalText, false, default, true).HorizCenter().TextHorizCenter(),
                    Label(text).HorizCenter().TextHorizCenter().AirBelowHuge());
            }

            // Always added, after the result section if that was added.
            stack.Add(
                OrangeLabel(player.FirstNameOrAlias.FirstWord().Genitive() + " thoughts on his development", false, default, true).HorizCenter().TextHorizCenter(),
                Label(item.TrainingNote).HorizCenter().TextHorizCenter());

            // Optional second note, added only when it is not empty.
            if (item.ExtraTrainingNote.IsNotEmpty())
            {
                stack.Add(Label(item.ExtraTrainingNote).HorizCenter().TextHorizCenter());
            }

            await Popup(stack.ToPopup());
        }

        /// <summary>
        /// All three slider handlers convert the slider position into a threshold value, store it
        /// and show it in the matching label.
        /// </summary>
        private void OnAllSkillsRequirementChanged(ValueChangedEventArgs obj)
        {
            _allSkillValueReq = GetSkillValueFromSliderValue(obj.NewValue.ToInt());
            _lblAllSkillsRequirement.Text = _allSkillValueReq.NiceNumber();
        }

        private void OnPrimarySkillRequirementChanged(ValueChangedEventArgs obj)
        {
            _primarySkillValueReq = GetSkillValueFromSliderValue(obj.NewValue.ToInt());
            _lblPrimarySkillRequirement.Text = _primarySkillValueReq.NiceNumber();
        }

        private void OnSecondarySkillRequirementChanged(ValueChangedEventArgs obj)
        {
            _secondarySkillValueReq = GetSkillValueFromSliderValue(obj.NewValue.ToInt());
            _lblSecondarySkillRequirement.Text = _secondarySkillValueReq.NiceNumber();
        }

        /// <summary>
        /// Maps slider positions 1–69 onto thresholds with growing steps. Positions 1–3 give 25, 50
        /// and 75; 4–13 give 100 to 1000; 14–69 give 1250 to 15000.
        /// </summary>
        private int GetSkillValueFromSliderValue(int sliderValue)
        {
            // Steps of 25: position 3 gives 75.
            if (sliderValue <= 3)
            {
                return sliderValue * 25;
            }

            // Steps of 100: position 4 gives 100 and position 13 gives 1000.
            if (sliderValue <= 13)
            {
                return 100 * (sliderValue - 3);
            }

            // Steps of 250 above 1000: position 14 gives 1250 and position 69 gives 1000 + 250 ×
            // 56 = 15000.
            return 1000 + (250 * (sliderValue - 13));
        }

        /// <summary>
        /// Builds the detail box for one trainer, with paging and hire buttons. Button enabled
        /// states are fixed when the box is built, which is why every page move rebuilds the box.
        /// </summary>
        private async Task<StackLayout> BuildTrainerBoxAsync(Trainer trainer)
        {
            var box = StackVertical;
            box.Add(CreamLabel("Expertise").HorizCenter().UpperSmall());
            box.Add(LabelFromSpans(
                Span($"Teaching {PlayerViewBuilder.GetSkillName(trainer.PrimarySkillId).ToLowerSafe()} skills to at least "),
                Span(trainer.PrimarySkillValue.NiceNumber())).HorizCenter().TextHorizCenter().AirBelowMedium());
            box.Add(CreamLabel("Proficient at").HorizCenter().UpperSmall());
            box.Add(LabelFromSpans(
                Span($"Teaching {PlayerViewBuilder.GetSkillName(trainer.SecondarySkillId).ToLowerSafe()} skills to at least "),
                Span(trainer.SecondarySkillValue.NiceNumber())).HorizCenter().TextHorizCenter().AirBelowMedium());
            box.Add(CreamLabel("Decent at").HorizCenter().UpperSmall());
            box.Add(LabelFromSpans(
                Span("Teaching other skills to at least "),
                Span(trainer.TertiarySkillValue.NiceNumber())).HorizCenter().TextHorizCenter().AirBelowMedium());
            box.Add(CreamLabel("Notes").HorizCenter().UpperSmall());
            box.Add(Label("My wage is " + trainer.Salary.ShortNum() + " per training session" + Environment.NewLine + "I also require 10 wages if you fire me").HorizCenter().TextHorizCenter().AirBelowBig());

            // Backward is enabled when not on the first match, forward when not on the last. Hire
            // is enabled by _dmTraining.CanHireAsync for this trainer.
            var grid = Grid(GridLength.Star, GridLength.Star, GridLength.Star)
                .AddRow()
                .Add(Button("backward", () =>
                    {
                        // Moving changes the index and rebuilds the displayed box through
                        // UpdateDisplayedTrainer.
                        _currentTrainerIdx -= 1;
                        UpdateDisplayedTrainer();
                    }, 1500).FaSolid().TextMarginTop(2.5).EnableWhen(_currentTrainerIdx > 0))
                .Add(Button("Hire", async () => await HireTrainer(trainer.Id, trainer.LongName), 1500).AirLeftTiny().AirRightTiny().EnableWhen(await _dmTraining.CanHireAsync(trainer)))
                .Add(Button("forward", () =>
                    {
                        _currentTrainerIdx += 1;
                        UpdateDisplayedTrainer();
                    }, 1500).FaSolid().TextMarginTop(2.5).EnableWhen(_currentTrainerIdx < _matchingTrainers.Count - 1));
            // The paging grid goes at the bottom of the box, below the notes.
            box.Add(grid);
            
            return box;
        }

        /// <summary>
        /// Shows the trainer at _currentTrainerIdx in the results container; an index past the end
        /// of the list shows nothing new.
        /// </summary>
        private async void UpdateDisplayedTrainer()
        {
            // For example, with 3 matches an index of 3 fails 3 < 4 and returns early.
            if (_matchingTrainers.Count < _currentTrainerIdx + 1)
            {
                return;
            }

            var trainer = _matchingTrainers[_currentTrainerIdx];
            var box = await BuildTrainerBoxAsync(trainer);
            var stack = StackVertical.Add(
                BoxHeader(trainer.LongName),
                box.ToSmoothFrame());
            // Replaces any previous result; the header shows the trainer's long name.
            _containerHireTrainerResults.SetContent(stack);
        }
        
        /// <summary>
        /// Reruns the hire filter from the first match, using the dropdowns and the three stored
        /// thresholds.
        /// </summary>
        private void ViewMatchingTrainers()
        {
            // Index and list are reset before the filtering that Uif runs.
            _currentTrainerIdx = 0;
            _matchingTrainers.Clear();
            // Sorted by wage, then primary and secondary skill id, so paging starts with the
            // cheapest matching trainer.
            var trainers = Trainer.AllTrainers.OrderBy(t => t.Salary).ThenBy(t => t.PrimarySkillId).ThenBy(t => t.SecondarySkillId).ToList();

            Uif(() =>
            {
                // Primary and secondary must differ; on a clash the secondary moves to index 1 if
                // it was at 0, otherwise to 0.
                if (_ddlPrimarySkillId.SelectedIndex == _ddlSecondarySkillId.SelectedIndex)
                {
                    _ddlSecondarySkillId.SelectedIndex = _ddlSecondarySkillId.SelectedIndex == 0 ? 1 : 0;
                }

                // Index -1 (nothing selected) becomes 255, which is not a trainable id, so the
                // matching check below is skipped. Otherwise index 2, for example, gives id 3.
                var primarySkillId = _ddlPrimarySkillId.SelectedIndex != -1 ? _trainableSkillIds[1 + _ddlPrimarySkillId.SelectedIndex] : (byte)255;
                var secondarySkillId = _ddlSecondarySkillId.SelectedIndex != -1 ? _trainableSkillIds[1 + _ddlSecondarySkillId.SelectedIndex] : (byte)255;

                // A trainer is kept only if it passes every active threshold check below; any
                // failed check skips it.
                foreach (var trainer in trainers)
                {
                    // Caps are compared against thresholds: a cap of 900 against a requirement of
                    // 1000 excludes the trainer.
                    if (_trainableSkillIds.Contains(primarySkillId) && trainer.GetSkillCap(primarySkillId) < _primarySkillValueReq)
                    {
                        continue;
                    }

                    if (_trainableSkillIds.Contains(secondarySkillId) && trainer.GetSkillCap(secondarySkillId) < _secondarySkillValueReq)
                    {
                        continue;
                    }

                    // The all-skills threshold applies to every trainer, with no skill selection
                    // needed.
                    if (trainer.GetSkillCapAllSkills() < _allSkillValueReq)
                    {
                        continue;
                    }

                    _matchingTrainers.Add(trainer);
                }

                // With matches, the first one (index 0) is shown; otherwise a message replaces the
                // results.
                if (_matchingTrainers.Any())
                {
                    UpdateDisplayedTrainer();
                }
                else
                {
                    _containerHireTrainerResults.SetContent(Label("No trainers found with your skill requirements"));
                }
            });
        }

        /// <summary>
        /// Resolves a slot's trainer id through _dmMyTrainerEntries; an id that resolves to null
        /// does nothing.
        /// </summary>
        private async void FireTrainer(short trainerId)
        {
            var trainer = await _dmMyTrainerEntries.GetTrainerAsync(trainerId);

            if (trainer != null)
            {
                FireTrainer(trainer);
            }
        }

        /// <summary>
        /// Fires a trainer after confirmation, which shows the fire cost. Pending setup edits block
        /// this, and on success the pending edits are discarded after the refresh.
        /// </summary>
        private async void FireTrainer(Trainer trainer)
        {
            if(_dmPlayers.HasPendingChanges)
            {
                await Popup("Pending changes", "Pending changes to your training setup must be saved or discarded before a trainer can be fired");
                return;
            }
            
            // The confirmed action runs behind a spinner that ShouldKeepSpinning keeps up until a
            // popup follows.
            await PopupConfirmationAsync("Fire trainer?", "Firing your " + trainer.ShortName + " will cost " + trainer.FireCost.ShortNum(), async () =>
            {
                Toolkit.ShouldKeepSpinning = true;
                await SpinnerStartAsync("Conveying the good news...");
                var response = await Api.FireTrainer(trainer.Id);

                // Both "not hired" and "invalid id" are shown as the trainer no longer working for
                // the club.
                if (response.ResultCode == ResultCode.TrainerIdNotHired || response.ResultCode == ResultCode.TrainerIdInvalid)
                {
                    await PopupError("This trainer no longer works for you");
                    return;
                }

                var success = await ContinueWithAsync(response);

                if (success)
                {   
                    await UpdateClubInfo();
                    await App.PeriodicRefreshService.RunNow(Domain.Consts.JobId.PlayerListRefresh);
                    // Pending edits are discarded after firing, since assignments may have
                    // referred to this trainer.
                    _dmPlayers.DiscardPendingChanges();
                    await PopupSuccess("Trainer fired!");
                }
            });
        }

        /// <summary>
        /// Hires a trainer after confirmation. Duplicate hires and a full trainer team get their
        /// own popups; other results go through ContinueWithAsync.
        /// </summary>
        private async Task HireTrainer(short trainerId, string trainerName)
        {
            await PopupConfirmationAsync("Confirm hire", "Hire " + trainerName + "?", async () =>
            {
                Toolkit.ShouldKeepSpinning = true;
                await SpinnerStartAsync("Conveying the great news...");
                var response = await Api.HireTrainer(trainerId);

                if (response.ResultCode == ResultCode.TrainerAlreadyHired)
                {
                    await Popup("Already hired", "You've already hired this trainer");
                    return;
                }

                if (response.ResultCode == ResultCode.MaxNumTrainersHired)
                {
                    await Popup("Trainer team full", "You're currently unable to hire more trainers");
                    return;
                }

                var success = await ContinueWithAsync(response);

                if (success)
                {   
                    // On success the page switches to My trainers before club info is reloaded and
                    // the success popup is shown.
                    _dmTraining.SetTabMyTrainers();
                    await UpdateClubInfo();
                    await PopupSuccess("Trainer hired!");
                }
            });
        }
    }
}
