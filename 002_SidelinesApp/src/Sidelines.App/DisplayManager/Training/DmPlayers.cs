/*
 * Keeps the squad's training setup for the training page: each time a new copy of the player list
 * arrives, it rebuilds one setup per player, holding the saved skill and trainer beside a draft,
 * and fills the goalkeeper, defender, midfielder and attacker rows from it. The page's pickers
 * write into the drafts through the two OnSelected…Changed handlers, and the bulk actions (clear,
 * auto-assign, discard) change all drafts at once and then refresh each row's note and the pending
 * flag. A change in club info only reloads the club's trainers into the rows. The async getters
 * hand the pending drafts and trainer counts to whatever saves them, and SetNoPendingChanges then
 * makes the drafts the saved state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Style = Sidelines.App.Domain.Styling;

namespace Sidelines.App.DisplayManager.Training
{
    /// <summary>
    /// The squad's training setup: per position the players with their draft skill and trainer, and the changes pending a save
    /// </summary>
    public class DmPlayers : DmBase
    {
        private const byte NoSkillId = 0;
        private const short NoTrainerId = 0;

        /// <summary>
        /// Gets the clicked player and the players of the same position, in the same order as the
        /// rows.
        /// </summary>
        private readonly Action<PlayerVm, List<PlayerVm>> _onPlayerClicked;
        /// <summary>
        /// Serializes the player-list rebuild, the trainer reload and the three Get…Async readers;
        /// AsyncLock is not reentrant, so code already holding it must not call those getters.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();
        /// <summary>
        /// Keyed by player guid and replaced whole with each player list, so it holds exactly the
        /// players of the last list.
        /// </summary>
        private Dictionary<Guid, PlayerTrainingSetup> _setups = new Dictionary<Guid, PlayerTrainingSetup>();
        private List<PlayerVm> _players = new List<PlayerVm>();
        private List<Trainer> _myTrainers = new List<Trainer>();

        /// <summary>
        /// Kept as the inverse of _noPendingChanges by the HasPendingChanges setter, so a view can
        /// bind to either.
        /// </summary>
        private bool _hasPendingChanges;
        private bool _noPendingChanges = true;

        /// <summary>
        /// Rows for players with that position id; each collection rebuilds its view through its
        /// create function when its row count changes.
        /// </summary>
        public DmPlayersInPosition DmGks { get; }
        public DmPlayersInPosition DmDefs { get; }
        public DmPlayersInPosition DmMids { get; }
        public DmPlayersInPosition DmAtts { get; }

        public bool IsInitialized { get; private set; }

        public bool HasPendingChanges
        {
            get => _hasPendingChanges;
            set => SetProperty(ref _hasPendingChanges, value, nameof(HasPendingChanges), () => NoPendingChanges = !value);
        }

        public bool NoPendingChanges
        {
            get => _noPendingChanges;
            set => SetProperty(ref _noPendingChanges, value, nameof(NoPendingChanges));
        }

        public DmPlayers(Func<Task> createGoalkeepersViewFunc, Func<Task> createDefendersViewFunc, Func<Task> createMidfieldersViewFunc, Func<Task> createAttackersViewFunc,
            Action<PlayerVm, List<PlayerVm>> onPlayerClicked)
        {
            _onPlayerClicked = onPlayerClicked;

            DmGks = new DmPlayersInPosition(createGoalkeepersViewFunc);
            DmDefs = new DmPlayersInPosition(createDefendersViewFunc);
            DmMids = new DmPlayersInPosition(createMidfieldersViewFunc);
            DmAtts = new DmPlayersInPosition(createAttackersViewFunc);

            Data.OnNewPlayerListCopyAvailable += (sender, args) => OnNewPlayerListCopyAvailable();
            Data.OnClubInfoChanged += (sender, args) => OnUpdatedClubInfo();
        }

        /// <summary>
        /// Evaluated anew at each use, and skips rows without data.
        /// </summary>
        private IEnumerable<DmPlayersInPositionEntry> AllEntries =>
            DmGks.Items.Concat(DmDefs.Items).Concat(DmMids.Items).Concat(DmAtts.Items).Where(e => e.HasData);

        private async void OnUpdatedClubInfo()
        {
            // Without tactics in the club info, nothing is reloaded and the lock is not taken.
            if (Data?.ClubInfo?.Tactics == null)
                return;

            using (await _asyncLock.LockAsync())
            {
                // A null trainer list becomes empty, so the lookups below never see null.
                _myTrainers = Trainer.GetMyTrainers(Toolkit.GetTrainerIdListCopy()) ?? new List<Trainer>();

                foreach (var entry in AllEntries)
                {
                    SetAvailableTrainers(entry);
                    UpdateTrainingSetupAndHappinessColor(entry);
                }
            }
        }

        private async void OnNewPlayerListCopyAvailable()
        {
            var playerList = await BuildPlayerListCopyAsync();
            // When the copy has no items, the setups, rows and IsInitialized stay as they were.
            if (playerList.NoItems())
                return;

            using (await _asyncLock.LockAsync())
            {
                _myTrainers = Trainer.GetMyTrainers(Toolkit.GetTrainerIdListCopy()) ?? new List<Trainer>();
                _players = playerList;

                // A draft not yet saved is kept for as long as its player stays in the squad
                var setups = new Dictionary<Guid, PlayerTrainingSetup>();
                foreach (var player in playerList)
                {
                    var setup = new PlayerTrainingSetup
                    {
                        PlayerGuid = player.Guid,
                        SavedTrainingSkillId = player.TrainingSkillId,
                        SavedTrainerId = player.TrainerId,
                        DraftTrainingSkillId = player.TrainingSkillId,
                        DraftTrainerId = player.TrainerId
                    };

                    // Example: saved skill 3, draft skill 5 in the old setup; the new setup takes
                    // saved 3 from the player and keeps draft 5. Players missing from the new list
                    // lose their setup.
                    if (_setups.TryGetValue(player.Guid, out var oldSetup) && oldSetup.HasPendingChange())
                    {
                        setup.DraftTrainingSkillId = oldSetup.DraftTrainingSkillId;
                        setup.DraftTrainerId = oldSetup.DraftTrainerId;
                    }

                    setups[player.Guid] = setup;
                }

                // Swapped in only after the loop, so FillPositionAsync below sees setups for every
                // player it shows.
                _setups = setups;

                await FillPositionAsync(DmGks, SharedConsts.Position.Goalkeeper);
                await FillPositionAsync(DmDefs, SharedConsts.Position.Defender);
                await FillPositionAsync(DmMids, SharedConsts.Position.Midfielder);
                await FillPositionAsync(DmAtts, SharedConsts.Position.Attacker);

                // Set after the first filled list and never cleared.
                IsInitialized = true;
            }

            // Runs after the lock is released and reads _setups without it.
            await UpdatePendingChangesFlagAsync();
        }

        private async Task FillPositionAsync(DmPlayersInPosition dmPosition, int positionId)
        {
            // The same order as in ClickedPlayer, so a row's index matches the player's place in
            // the list the click handler gets.
            var players = _players.Where(p => p.PositionId == positionId).OrderByDescending(p => DmCustomRating.CustomRatingOrDefault(p)).ToList();

            // When the count differs, all rows are replaced by new ones, so TrainableSkills and
            // the pickers start empty; with the same count the rows are reused.
            await dmPosition.RequireExactItemCountAsync(players.Count);

            for (var i = 0; i < players.Count; i++)
            {
                var player = players[i];
                var entry = dmPosition.Items[i];

                entry.PlayerGuid = player.Guid;
                // Cannot miss, since _setups was built from the same _players.
                entry.Setup = _setups[player.Guid];
                entry.HasData = true;
                entry.Name = player.ShortenedName;
                // Example: result id 2 with an increase of 3 shows "+3"; a result id of 0 shows
                // nothing.
                entry.LastTrainingNumSkillupsText = player.LastTrainingResultId > 0 ? $"+{player.LastTrainingIncrease}" : string.Empty;
                // Built once per row: skill ids 0 to 7, where 0 is "None" and 1 to 7 take their
                // names from SkillDescription, the same ids auto-assign tries.
                entry.TrainableSkills ??= Enumerable.Range(NoSkillId, 8)
                    .Select(id => new TrainableSkillIdName
                    {
                        SkillId = (byte)id,
                        SkillName = id == NoSkillId ? "None" : SkillDescription.GetBySkillId(id)?.Name
                    })
                    .ToList();

                // Order matters: the trainer list must exist before SetSelectedSkillAndTrainer
                // looks the draft trainer up in it, and the note reads the draft last.
                SetAvailableTrainers(entry);
                SetSelectedSkillAndTrainer(entry);
                UpdateTrainingSetupAndHappinessColor(entry);
            }
        }

        private void SetAvailableTrainers(DmPlayersInPositionEntry entry)
        {
            // "None" comes first, so it is the fallback whenever the draft trainer is not one of
            // the club's trainers.
            var trainers = new List<SkillTrainerIdName> { new SkillTrainerIdName { TrainerId = NoTrainerId, TrainerName = "None" } };
            trainers.AddRange(_myTrainers.Select(t => new SkillTrainerIdName { TrainerId = t.Id, TrainerName = t.ShortName }));

            entry.AvailableTrainers = trainers;
            // Only the picker falls back to "None"; the draft trainer id in the setup is left
            // unchanged.
            entry.SelectedTrainer = trainers.FirstOrDefault(t => t.TrainerId == entry.Setup?.DraftTrainerId) ?? trainers[0];
        }

        private void SetSelectedSkillAndTrainer(DmPlayersInPositionEntry entry)
        {
            // A draft skill missing from the list selects the first entry, which is "None".
            entry.SelectedSkill = entry.TrainableSkills?.FirstOrDefault(s => s.SkillId == entry.Setup.DraftTrainingSkillId) ?? entry.TrainableSkills?.FirstOrDefault();
            entry.SelectedTrainer = entry.AvailableTrainers?.FirstOrDefault(t => t.TrainerId == entry.Setup.DraftTrainerId) ?? entry.AvailableTrainers?.FirstOrDefault();
        }

        public PlayerVm GetPlayer(DmPlayersInPositionEntry entry)
        {
            // A null entry gives a null guid, which matches no player, so the result is null.
            return _players.FirstOrDefault(p => p.Guid == entry?.PlayerGuid);
        }

        public void ClickedPlayer(DmPlayersInPositionEntry entry)
        {
            var player = GetPlayer(entry);
            if (player == null)
                return;

            var playersInPosition = _players.Where(p => p.PositionId == player.PositionId).OrderByDescending(p => DmCustomRating.CustomRatingOrDefault(p)).ToList();
            _onPlayerClicked?.Invoke(player, playersInPosition);
        }

        public void OnSelectedSkillChanged(DmPlayersInPositionEntry entry)
        {
            if (entry?.Setup == null)
                return;

            // A cleared picker writes the "none" id; neither handler refreshes the note or
            // HasPendingChanges, which change only when UpdateTrainingSetupAndHappinessColor and
            // UpdatePendingChangesFlagAsync run.
            entry.Setup.DraftTrainingSkillId = entry.SelectedSkill?.SkillId ?? NoSkillId;
        }

        public void OnSelectedTrainerChanged(DmPlayersInPositionEntry entry)
        {
            if (entry?.Setup == null)
                return;

            entry.Setup.DraftTrainerId = entry.SelectedTrainer?.TrainerId ?? NoTrainerId;
        }

        // The training note and its colour follow from the draft setup: whether the player can train, and how much the trainer can still teach him
        public void UpdateTrainingSetupAndHappinessColor(DmPlayersInPositionEntry entry)
        {
            var player = GetPlayer(entry);
            var setup = entry?.Setup;
            if (player == null || setup == null)
                return;

            // A draft trainer id that is not among the club's current trainers counts as no
            // trainer.
            var trainer = _myTrainers.FirstOrDefault(t => t.Id == setup.DraftTrainerId);
            var skillName = SkillDescription.GetBySkillId(setup.DraftTrainingSkillId)?.Name.ToLowerSafe();

            // The checks run in order, so injury decides the note even when a skill and trainer
            // are drafted.
            if (player.NumGamesInjured > 0)
            {
                entry.TrainingHappinessColor = Style.ColorRed;
                entry.TrainingNote = "I'm injured and can't train right now.";
            }
            else if (setup.DraftTrainingSkillId == NoSkillId)
            {
                entry.TrainingHappinessColor = Style.ColorLighterGray;
                entry.TrainingNote = "I don't know what skill to work on.";
            }
            else if (trainer == null)
            {
                entry.TrainingHappinessColor = Style.ColorLighterGray;
                entry.TrainingNote = $"I want to work on my {skillName}, but no trainer has been assigned to me.";
            }
            else
            {
                // Player skills are indexed by skill id, the same ids 1 to 7 the pickers use.
                var effectiveness = trainer.GetTrainingEffectivenessMp(setup.DraftTrainingSkillId, player.Skills[setup.DraftTrainingSkillId]);

                // Example: an effectiveness of 0.5 gives orange and "can't teach me much more"; 1
                // or more gives green, and 0 or less red.
                entry.TrainingHappinessColor = effectiveness >= 1 ? Style.ColorGreen : effectiveness > 0 ? Style.ColorOrange : Style.ColorRed;
                entry.TrainingNote = effectiveness >= 1
                    ? $"I'm eager to work on my {skillName} with {trainer.ShortName}."
                    : effectiveness > 0
                        ? $"{trainer.ShortName} can't teach me much more {skillName}."
                        : $"{trainer.ShortName} has nothing more to teach me in {skillName}.";
            }

            entry.ExtraTrainingNote = setup.HasPendingChange() ? "This setup has unsaved changes." : string.Empty;
        }

        public Task UpdatePendingChangesFlagAsync()
        {
            // Runs synchronously and returns a completed task, so callers may discard it as the
            // bulk actions below do.
            HasPendingChanges = _setups.Values.ToList().Any(s => s.HasPendingChange());
            return Task.CompletedTask;
        }

        public void ClearSelectedSkillsAndTrainers()
        {
            // Works on the rows with data rather than on _setups directly, then refreshes each
            // row's pickers and note.
            foreach (var entry in AllEntries.Where(e => e.Setup != null))
            {
                entry.Setup.DraftTrainingSkillId = NoSkillId;
                entry.Setup.DraftTrainerId = NoTrainerId;
                SetSelectedSkillAndTrainer(entry);
                UpdateTrainingSetupAndHappinessColor(entry);
            }

            _ = UpdatePendingChangesFlagAsync();
        }

        // Suggests, where none is set, the skill a trainer can teach the player most of, and for a set skill the trainer who can teach it best
        public void AutoAssignSkillsAndTrainers()
        {
            foreach (var entry in AllEntries.Where(e => e.Setup != null))
            {
                var player = GetPlayer(entry);
                if (player == null || player.NumGamesInjured > 0 || player.Skills == null)
                    continue;

                var setup = entry.Setup;

                if (setup.DraftTrainingSkillId == NoSkillId)
                {
                    // Candidates are every club trainer when no trainer is drafted, else only the
                    // drafted one; room is the trainer's cap minus the player's level. Example:
                    // cap 60 against level 52 gives room 8 and beats a pairing with room 5; on a
                    // tie the earlier trainer and lower skill id win.
                    var best = _myTrainers
                        .Where(t => setup.DraftTrainerId == NoTrainerId || t.Id == setup.DraftTrainerId)
                        .SelectMany(t => Enumerable.Range(1, 7).Select(skillId => (trainer: t, skillId, room: t.GetSkillCap(skillId) - player.Skills[skillId])))
                        .Where(x => x.room > 0)
                        .OrderByDescending(x => x.room)
                        .FirstOrDefault();

                    // The default tuple has a null trainer when no pairing has room left, for
                    // example when the drafted trainer is not a club trainer or every skill is at
                    // its cap.
                    if (best.trainer == null)
                        continue;

                    setup.DraftTrainingSkillId = (byte)best.skillId;

                    if (setup.DraftTrainerId == NoTrainerId)
                    {
                        // An existing draft trainer is kept; only an empty one is filled.
                        setup.DraftTrainerId = best.trainer.Id;
                    }
                }
                else if (setup.DraftTrainerId == NoTrainerId)
                {
                    // Takes the trainer with the highest cap for the drafted skill, without
                    // checking the player's room; with no club trainers the draft stays empty.
                    var bestTrainer = _myTrainers.OrderByDescending(t => t.GetSkillCap(setup.DraftTrainingSkillId)).FirstOrDefault();

                    if (bestTrainer != null)
                    {
                        setup.DraftTrainerId = bestTrainer.Id;
                    }
                }

                SetSelectedSkillAndTrainer(entry);
                UpdateTrainingSetupAndHappinessColor(entry);
            }

            _ = UpdatePendingChangesFlagAsync();
        }

        public void DiscardPendingChanges()
        {
            foreach (var entry in AllEntries.Where(e => e.Setup != null))
            {
                entry.Setup.DraftTrainingSkillId = entry.Setup.SavedTrainingSkillId;
                entry.Setup.DraftTrainerId = entry.Setup.SavedTrainerId;
                SetSelectedSkillAndTrainer(entry);
                UpdateTrainingSetupAndHappinessColor(entry);
            }

            _ = UpdatePendingChangesFlagAsync();
        }

        // After a save the drafts are the saved setup
        public void SetNoPendingChanges()
        {
            // Copies drafts to saved for every setup, then refreshes each row so its "unsaved
            // changes" line goes.
            foreach (var setup in _setups.Values.ToList())
            {
                setup.SavedTrainingSkillId = setup.DraftTrainingSkillId;
                setup.SavedTrainerId = setup.DraftTrainerId;
            }

            foreach (var entry in AllEntries)
            {
                UpdateTrainingSetupAndHappinessColor(entry);
            }

            HasPendingChanges = false;
        }

        // The last training's results are superseded by the session starting now; the next player list brings the new ones
        public void OnStartTraining()
        {
            foreach (var entry in AllEntries)
            {
                entry.LastTrainingNumSkillupsText = string.Empty;
            }
        }

        public async Task<TrainingSetupVm> GetPendingTrainingSetupAsync()
        {
            using (await _asyncLock.LockAsync())
            {
                // Only setups whose draft differs are sent, with their draft skill and trainer.
                return new TrainingSetupVm
                {
                    Entries = _setups.Values
                        .Where(s => s.HasPendingChange())
                        .Select(s => new TrainingSetupEntry { PlayerGuid = s.PlayerGuid, TrainerId = s.DraftTrainerId, TrainingSkillId = s.DraftTrainingSkillId })
                        .ToList()
                };
            }
        }

        public async Task<IEnumerable<short>> GetUniqueTrainerIdsPartOfCurrentSetupIncludingPendingAsync()
        {
            using (await _asyncLock.LockAsync())
            {
                // Counts only valid setups, so an injured player or a half-filled draft adds no
                // trainer id.
                return GetValidSetups().Select(s => s.DraftTrainerId).Distinct().ToList();
            }
        }

        public async Task<int> GetNumPlayersWithValidSetupIncludingPendingAssignedToTrainerAsync(short trainerId)
        {
            using (await _asyncLock.LockAsync())
            {
                return GetValidSetups().Count(s => s.DraftTrainerId == trainerId);
            }
        }

        // A setup trains when the player is fit and has both a skill and one of the club's trainers
        private List<PlayerTrainingSetup> GetValidSetups()
        {
            // Injured players drop out here, even with a full draft.
            var fitPlayerGuids = _players.Where(p => p.NumGamesInjured == 0).Select(p => p.Guid).ToHashSet();
            var myTrainerIds = _myTrainers.Select(t => t.Id).ToHashSet();

            return _setups.Values
                .Where(s => fitPlayerGuids.Contains(s.PlayerGuid)
                            && s.DraftTrainingSkillId != NoSkillId
                            && myTrainerIds.Contains(s.DraftTrainerId))
                .ToList();
        }
    }
}
