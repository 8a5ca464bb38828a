/*
 * Gives each service shortcut properties that look up the app's shared services through
 * AndroidHooks.App on every access instead of holding references.
 */
using Sidelines.ViewModels;

namespace Sidelines.App.Service
{
    public abstract class ServiceBase
    {
        protected App          App          => AndroidHooks.App;
        protected ApiService       Api          => App.Api;
        protected DataService      Data         => App.Data;
        protected Toolkit          Toolkit      => App.Toolkit;
        protected PreferencesService Pref         => App.Pref;
        /// <summary>
        /// Null whenever DmClubInfo is null.
        /// </summary>
        protected ClubInfoVm ClubInfo    => App.DmClubInfo?.ClubInfoObj;
    }
}
