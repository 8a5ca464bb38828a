/*
 * Keeps four grid items that show the club's hired trainer slots, and refreshes them when club
 * info or the player list changes. A club info update re-reads the unlocked slot count and the
 * hired trainers. A player list update rebuilds the player copy. Both paths end in ListTrainers,
 * which fills the four items: slot i shows the i-th trainer, if there is one, and which skills the
 * players assigned to that trainer are training. Separate AsyncLocks guard the trainer list,
 * serialize each event handler and serialize writes to the items. GetTrainerAsync reads the same
 * guarded trainer list.
 */
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Sidelines.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sidelines.App.DisplayManager.Training
{
    public class DmMyTrainerEntries : ElroFenGridItemEntryCollection<DmMyTrainerEntry>
    {
        /// <summary>
        /// The grid always gets exactly this many slots, whatever the count of unlocked slots or
        /// hired trainers.
        /// </summary>
        private const int MaxNumTrainersCanHire = 4;
        /// <summary>
        /// Copied from ClubInfo on each club update. It stays 0 until the first update, so every
        /// slot shows as not unlocked.
        /// </summary>
        private int _numUnlockedTrainers;
        /// <summary>
        /// Replaced as a whole under _myTrainersLockAsync. Readers copy it or search it while
        /// holding the same lock.
        /// </summary>
        private List<Trainer> _myTrainers = new();
        private readonly AsyncLock _myTrainersLockAsync = new();
        /// <summary>
        /// Makes overlapping club info events run one at a time. The player list handler has its
        /// own lock, so the two handlers can still interleave.
        /// </summary>
        private readonly AsyncLock _asyncLockOnUpdatedClubInfoAvailable = new AsyncLock();
        private readonly AsyncLock _asyncLockOnNewPlayerListCopyAvailable = new AsyncLock();
        /// <summary>
        /// Serializes RequireItemCountAsync and the slot writes, so two ListTrainers runs never
        /// fill the items at the same time.
        /// </summary>
        private readonly AsyncLock _asyncItemLock = new AsyncLock();
        private readonly Func<Task> _createViewFunc;

        public DmMyTrainerEntries(Func<Task> createViewFunc) : base(0)
        {
            // Stored for RequireItemCountAsync. When it is null, ListTrainers returns before
            // touching any item.
            _createViewFunc = createViewFunc;
            Data.OnClubInfoChanged += (sender, args) =>
            {
                OnUpdatedClubInfo();
            };
            Data.OnNewPlayerListCopyAvailable += (sender, args) =>
            {
                OnNewPlayerListCopyAvailable();

            };
        }

        private async void OnNewPlayerListCopyAvailable()
        {
            using var _ = await _asyncLockOnNewPlayerListCopyAvailable.LockAsync();

            var playerListCopyTask = BuildPlayerListCopyAsync();
            var playerListCopy = await playerListCopyTask;
            // skip when no players are available
            if (!playerListCopy.HasItems())
                return;
            
            // Passes the freshly built copy so ListTrainers does not build a second one.
            ListTrainers(playerListCopy);
        }

        private async void OnUpdatedClubInfo()
        {
            using var _ = await _asyncLockOnUpdatedClubInfoAvailable.LockAsync();
            
            // Waits until ClubInfo carries Tactics before reading trainer data from it.
            if (Data?.ClubInfo?.Tactics == null)
                return;

            _numUnlockedTrainers = Data.ClubInfo.NumUnlockedTrainers;

            using (await _myTrainersLockAsync.LockAsync())
            {
                // A null result from GetMyTrainers becomes an empty list, so every slot then shows
                // as empty.
                _myTrainers = Trainer.GetMyTrainers(Toolkit.GetTrainerIdListCopy()) ?? new List<Trainer>();
            }
            
            ListTrainers();
        }

        private async void ListTrainers(List<PlayerVm> playerListCopy = null)
        {
            List<Trainer> trainerListCopy;
            using (await _myTrainersLockAsync.LockAsync())
            {
                // A snapshot lets the slot loop run without holding the trainer lock while it
                // awaits other work.
                trainerListCopy = new List<Trainer>(_myTrainers);
            }

            if (playerListCopy == null)
            {
                playerListCopy = await BuildPlayerListCopyAsync();    
            }
            
            using (await _asyncItemLock.LockAsync())
            {
                if (_createViewFunc == null)
                    return;
                // Asks for four items, using the view factory, before Items is indexed from 0 to 3
                // below.
                await RequireItemCountAsync(MaxNumTrainersCanHire, _createViewFunc);
                
                for (byte i = 0; i < MaxNumTrainersCanHire; i++)
                {
                    var rItem = Items[i];
                    // Slots beyond the hired trainers get null. For example, with 2 trainers,
                    // slots 0 and 1 are filled and slots 2 and 3 are empty.
                    var trainer = trainerListCopy.Count > i ? trainerListCopy[i] : null;
                    rItem.HasData = true;
                    rItem.HasTrainerInSlot = trainer != null;
                    rItem.NoTrainerInSlot = trainer == null;
                    // A slot is unlocked when its index is below the count. With 2 unlocked, slots
                    // 0 and 1 are unlocked, and NotUnlockedSlot is true for slots 2 and 3.
                    rItem.HasUnlockedSlot = _numUnlockedTrainers > i;
                    rItem.NotUnlockedSlot = _numUnlockedTrainers == 0 || !(i < _numUnlockedTrainers);
                    rItem.Title = trainer?.LongName ?? $"Trainer #{i + 1}";
                    
                    // Trainer-specific fields are written only for occupied slots. Empty slots
                    // leave them as they were.
                    if (trainer != null)
                    {
                        rItem.TrainerId = trainer.Id;
                        rItem.ExpertiseText = "Teaching " + PlayerViewBuilder.GetSkillName(trainer.PrimarySkillId).ToLowerSafe() + " skills to at least " + trainer.PrimarySkillValue.NiceNumber();
                        rItem.ProficientText = "Teaching " + PlayerViewBuilder.GetSkillName(trainer.SecondarySkillId).ToLowerSafe() + " skills to at least " + trainer.SecondarySkillValue.NiceNumber();
                        rItem.DecentText = "Teaching other skills to at least " + trainer.TertiarySkillValue.NiceNumber();
                        rItem.Notes = "My wage is " + trainer.Salary.ShortNum() + " per training session" + Environment.NewLine +
                                       "I also require 10 wages if you fire me";
                        rItem.FireButtonText = "Fire " + trainer.ShortName;
                        
                        // Collects the distinct skill ids between 1 and 7 that players assigned to
                        // this trainer are training. For example, players training skills 3, 3 and
                        // 5 give [3, 5].
                        var playersUsingMe = playerListCopy
                            .Where(p => p.TrainerId == trainer.Id)
                            .Select(p => p.TrainingSkillId)
                            .Where(x => x >= 1 && x <= 7)
                            .Distinct().ToList();
                        if (playersUsingMe.Any()) 
                            rItem.CurrentlyTeachingText = playersUsingMe.Select(id => SkillDescription.GetBySkillId(id)?.Name).Aggregate((x, y) => $"{x}, {y}");
                        else
                            rItem.CurrentlyTeachingText = $"Aquascaping masterclasses online";
                        
                    }
                }                    
            }
        }

        /// <summary>
        /// Searches the current trainer list under its lock. Returns null when no hired trainer has
        /// the id.
        /// </summary>
        public async Task<Trainer> GetTrainerAsync(short trainerId)
        {
            using (await _myTrainersLockAsync.LockAsync())
            {
                return _myTrainers.FirstOrDefault(t => t.Id == trainerId);
            }
        }
    }
}
