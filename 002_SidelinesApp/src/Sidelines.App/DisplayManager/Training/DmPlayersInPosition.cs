using System;
using System.Threading.Tasks;
using Sidelines.App.DisplayManager.Base;

namespace Sidelines.App.DisplayManager.Training
{
    public class DmPlayersInPosition : ElroFenGridItemEntryCollection<DmPlayersInPositionEntry>
    {
        private readonly Func<Task> _createViewFunc;

        public DmPlayersInPosition(Func<Task> createViewFunc) : base(0)
        {
            _createViewFunc = createViewFunc;
        }

        // One row per player of the position: the rows and their views are made again when the count changes
        public async Task RequireExactItemCountAsync(int count)
        {
            if (Items.Count == count)
                return;

            Items.Clear();

            for (var i = 0; i < count; i++)
            {
                Items.Add(new DmPlayersInPositionEntry());
            }

            if (_createViewFunc != null)
            {
                await _createViewFunc();
            }
        }
    }
}
