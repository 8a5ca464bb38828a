using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;

namespace Sidelines.App.DisplayManager.Club.Stadium
{
    // A part of the stadium tab, filled again each time the club info changes, once the club has a stadium and a manager
    public abstract class DmStadiumPart : DmBase
    {
        private readonly object _lock = new object();

        protected DmStadiumPart()
        {
            Data.OnClubInfoChanged += (sender, args) => OnUpdatedClubInfo();
        }

        void OnUpdatedClubInfo()
        {
            lock (_lock)
            {
                var clubInfo = Data?.ClubInfo;
                var stadium = clubInfo?.Stadium;

                if (stadium == null || clubInfo.ManagerName.IsEmpty())
                    return;

                OnUpdatedStadium(clubInfo, stadium);
            }
        }

        protected abstract void OnUpdatedStadium(ClubInfoVm clubInfo, StadiumInfoVm stadium);
    }
}
