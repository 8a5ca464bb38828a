using System.Collections.Generic;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.ViewModels.InitData;

namespace Sidelines.App.DisplayManager.Global
{
    /// <summary>
    /// Holds the current InitData (including the formation list) as a property
    /// for pages that need it.
    /// </summary>
    public class DmInitData : DmBase
    {
        public DmInitData()
        {
            Data.OnInitDataChanged += (sender, args) =>
            {
                InitDataChanged();
            };
        }

        private void InitDataChanged()
        {
            // Data without formations is ignored, so pages keep the last complete InitData.
            if (Data?.InitDataX?.Formations?.HasItems() != true)
            {
                // We don't have the data
                return;
            }

            InitDataObj = Data.InitDataX;
        }

        /// <summary>
        /// Starts with an empty formation list so pages can read Formations before any data
        /// arrives.
        /// </summary>
        public InitDataVm InitDataObj { get; private set; } = new InitDataVm
        {
            Formations = new List<FormationVm>()
        };
    }
}
