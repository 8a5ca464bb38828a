using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sidelines.App.DisplayManager.Base
{
    public abstract class ElroFenGridItemEntryCollection<T> : DmBase where T : ElroFenGridItemEntry, new()
    {
        // The rows backing the grid; a page builds one view per row
        public List<T> Items { get; } = new List<T>();

        protected ElroFenGridItemEntryCollection(int initialItemCount)
        {
            AddItems(initialItemCount);
        }

        private void AddItems(int count)
        {
            while (Items.Count < count)
            {
                Items.Add(new T());
            }
        }

        // Grows the rows to the count asked for; when rows were added, the views are built again
        protected async Task RequireItemCountAsync(int count, Func<Task> createViewFunc)
        {
            if (Items.Count >= count)
            {
                return;
            }

            AddItems(count);

            if (createViewFunc != null)
            {
                await createViewFunc();
            }
        }
    }
}
