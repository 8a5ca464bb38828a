/*
 * Keeps a snapshot of the player list and its wage totals, refreshed whenever Data raises its
 * player-list-changed event. Each refresh copies the list under an async lock, clears repeated
 * shirt numbers through Api, stores the copy, recomputes wages, and then tells Data that a new
 * copy is ready; readers get their own copy under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Nito.AsyncEx;

using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Global
{
    public class DmPlayers : DmBase
    {
        public long CurrentLineUpMatchWages { get; private set; }

        public long TotalWages { get; private set; }

        /// <summary>
        /// Serializes refreshes against copies, so a reader never copies the list while a refresh
        /// is replacing it.
        /// </summary>
        readonly AsyncLock _asyncLock = new AsyncLock();
        List<PlayerVm> _playersObj = new List<PlayerVm>();

        public DmPlayers()
        {
            Data.OnPlayerListChanged += (sender, args) => OnPlayerListChanged();
        }


        public async Task<List<PlayerVm>> BuildPlayerListCopyInnerAsync()
        {
            using var l = await _asyncLock.LockAsync();

            return new List<PlayerVm>(_playersObj);
        }


        async void OnPlayerListChanged()
        {
            using var l = await _asyncLock.LockAsync();

            var players = new List<PlayerVm>(Data?.PlayerList?.Players.OrEmpty() ?? new List<PlayerVm>());

            // An empty list returns early, keeping the previous snapshot and wage totals, and
            // sends no notification.
            if (players.NoItems())
                return;

            await RemoveDuplicateShirtsAsync(players);

            _playersObj = players;

            CalculateLineUpAndTotalWages(players);


            Data.NotifyNewPlayerListCopyAvailable();

            #region Local methods

            void CalculateLineUpAndTotalWages(List<PlayerVm> players)
            {
                var lineupPlayers = 0;
                long total = 0;
                double lineupTotal = 0;

                foreach (var p in players)
                {
                    total += p.Salary;

                    // Roster numbers 1 to 11 count at full salary; any other number counts at a
                    // quarter. For example, salaries of 100 on shirt 5 and 40 on shirt 15 give 100
                    // + 10 = 110.
                    if (p.CurrentRosterNumber > 0 && p.CurrentRosterNumber < 12)
                    {
                        lineupTotal += p.Salary;
                        lineupPlayers++;
                    }
                    else
                        lineupTotal += p.Salary * 0.25;
                }

                TotalWages = total;
                // If no player holds a number from 1 to 11, the result is 0, even though quarter
                // salaries were added.
                CurrentLineUpMatchWages = lineupPlayers == 0 ? 0 : Convert.ToInt64(lineupTotal);
            }

            async Task RemoveDuplicateShirtsAsync(List<PlayerVm> players)
            {
                for (var shirtNum = 1; shirtNum <= 18; shirtNum++)
                {
                    // For shirts 1 to 18, the first player in list order keeps the number; each
                    // later holder is reset to 0 and cleared through Api, one call at a time.
                    if (players.Count(p => p.CurrentRosterNumber == shirtNum) > 1)
                        foreach (var p in players.Where(p => p.CurrentRosterNumber == shirtNum).Skip(1))
                        {
                            p.CurrentRosterNumber = 0;
                            await Api.ClearShirtFor(p.Guid);
                        }
                }
            }

            #endregion
        }
    }
}
