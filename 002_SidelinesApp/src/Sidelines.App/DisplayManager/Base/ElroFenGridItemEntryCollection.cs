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

        // Fills one row per source entry, as far as the rows go; the rows left over show no data
        protected void FillItems<TVm>(List<TVm> entries, Action<T, TVm, int> fillItem)
        {
            var i = 0;

            for (; i < Math.Min(Items.Count, entries.Count); i++)
            {
                fillItem(Items[i], entries[i], i);
            }

            for (; i < Items.Count; i++)
            {
                Items[i].HasData = false;
            }
        }
    }

    // A list shown small or big, switched by the page's More and Less buttons and made small again when the app asks for it
    public abstract class ElroFenGridItemEntryMoreLessCollection<T> : ElroFenGridItemEntryCollection<T> where T : ElroFenGridItemEntry, new()
    {
        private const int NumEntriesSmall = 10;
        private const int NumEntriesBig = 25;

        private int _numEntriesToShow = NumEntriesSmall;
        private bool _canShowMore = true;
        private bool _canShowLess;

        public int NumEntriesToShow
        {
            get => _numEntriesToShow;
            set => SetProperty(ref _numEntriesToShow,
                value,
                nameof(NumEntriesToShow),
                () =>
                {
                    CanShowMore = value < NumEntriesBig;
                    CanShowLess = value > NumEntriesSmall;
                    UpdateEntries();
                }
            );
        }

        public bool CanShowMore
        {
            get => _canShowMore;
            set => SetProperty(ref _canShowMore, value, nameof(CanShowMore));
        }

        public bool CanShowLess
        {
            get => _canShowLess;
            set => SetProperty(ref _canShowLess, value, nameof(CanShowLess));
        }

        protected ElroFenGridItemEntryMoreLessCollection() : base(NumEntriesBig)
        {
            Data.OnSmallViewDesired += DataOnOnSmallViewDesired;
        }

        protected void DataOnOnEntriesChanged(object sender, EventArgs e)
        {
            UpdateEntries();
        }

        private void DataOnOnSmallViewDesired(object sender, EventArgs e)
        {
            SetSmallView();
        }

        public virtual IDisposable Cleanup()
        {
            Data.OnSmallViewDesired -= DataOnOnSmallViewDesired;
            return this;
        }

        public void SetSmallView()
        {
            if (NumEntriesToShow == NumEntriesBig)
            {
                NumEntriesToShow = NumEntriesSmall;
            }
        }

        public void SetBigView()
        {
            if (NumEntriesToShow == NumEntriesSmall)
            {
                NumEntriesToShow = NumEntriesBig;
            }
        }

        protected abstract void UpdateEntries();
    }
}
