/*
 * Builds and holds one instance of every app page, grouping most of them into tabbed containers so
 * that other code can reach a specific tab or page through a property. LoadPages must run before
 * these properties are read, because until then every property is null. Each tab is created
 * inline, stored in its property and handed to its container in the same expression, so the
 * property and the container's tab are the same object. The pages that have public setters and are
 * not created in LoadPages stay null until another caller assigns them.
 */
using Sidelines.App.Page;
using Sidelines.App.Page.Base;
using Sidelines.App.Page.Club;
using Sidelines.App.Page.Home;
using Sidelines.App.Page.Match;
using Sidelines.App.Page.Merits;
using Sidelines.App.Page.Squad;

namespace Sidelines.App.Service
{
    /// <summary>
    /// Shared holder for the page objects; it keeps no other state and does no navigation itself.
    /// </summary>
    public class PageService : ServiceBase
    {
        public HomeTabOverview HomeTabOverview { get; private set; }
        public HomeTabLeague HomeTabLeague { get; private set; }
        public HomeTabFeats HomeTabFeats { get; private set; }
        /// <summary>
        /// Home container that holds the three Home tab instances exposed above it.
        /// </summary>
        public ElroFenTabContainer HomeTabContainer { get; private set; }

        public ElroFenTabContainer ClubTabContainer { get; private set; }
        public ClubTabStadium ClubTabStadium { get; private set; }
        public ClubTabAssistant ClubTabAssistant { get; private set; }
        public ClubTabAccountant ClubTabAccountant { get; private set; }
        public ClubTabOffice ClubTabOffice { get; private set; }

        public ElroFenTabContainer MatchTabContainer { get; private set; }
        public MatchTabFindMatch MatchTabFindMatch { get; private set; }
        /// <summary>
        /// Created in LoadPages like the other Match tabs, but its public setter lets other code
        /// replace it; the MatchTabContainer keeps the instance that was added.
        /// </summary>
        public MatchTabHistory MatchTabHistory { get; set; }
        public MatchTabReport MatchTabReport { get; set; }

        public ElroFenTabContainer SquadTabContainer { get; private set; }
        public SquadTabRoster SquadTabRoster { get; private set; }
        public SquadTabTactics SquadTabTactics { get; private set; }
        public SquadTabCamp SquadTabCamp { get; private set; }
        public SquadTabTraining SquadTabTraining { get; private set; }

        public ElroFenTabContainer InfoTabContainer { get; private set; }
        public Page.Info.InfoTabChanges InfoTabChanges { get; private set; }
        public Page.Info.InfoTabInfo InfoTabInfo { get; private set; }
        public Page.Info.InfoTabHelp InfoTabHelp { get; private set; }

        public ElroFenTabContainer MeritsTabContainer { get; private set; }
        public MeritsTabInProgress MeritsTabInProgress { get; private set; }
        public MeritsTabCompleted MeritsTabCompleted { get; private set; }

        public MarketPage MarketPage { get; private set; }
        public SettingsPage SettingsPage { get; private set; }
        public FindPubPage FindPubPage { get; private set; }
        public CreatePubPage CreatePubPage { get; private set; }
        public RecruitAFriendPage RecruitAFriendPage { get; private set; }
        /// <summary>
        /// These four pages are not created in LoadPages and stay null until assigned through their
        /// public setters.
        /// </summary>
        public MaintenancePage MaintenancePage { get; set; }
        public CreateNewManagerPage CreateNewManagerPage { get; set; }
        public TeamIntroductionPage TeamIntroductionPage { get; set; }
        public UnknownManagerPage UnknownManagerPage { get; set; }
        public Pub Pub { get; set; }

        /// <summary>
        /// Creates a fresh set of page objects on every call, so calling it again replaces all
        /// references with new instances.
        /// </summary>
        public void LoadPages()
        {
            // The tabs are added in the order written here, which is not the order of the property
            // declarations; for example, Feats goes into the Home container before Overview.
            HomeTabContainer = new ElroFenTabContainer();
            HomeTabContainer.AddTab(HomeTabFeats = new HomeTabFeats());
            HomeTabContainer.AddTab(HomeTabOverview = new HomeTabOverview());
            HomeTabContainer.AddTab(HomeTabLeague = new HomeTabLeague());
            // Set only after the last AddTab of each container, marking that container's child
            // list as complete.
            HomeTabContainer.IsFinishedAddingChildren = true;

            ClubTabContainer = new ElroFenTabContainer();
            ClubTabContainer.AddTab(ClubTabStadium = new ClubTabStadium());
            ClubTabContainer.AddTab(ClubTabAccountant = new ClubTabAccountant());
            ClubTabContainer.AddTab(ClubTabOffice = new ClubTabOffice());
            ClubTabContainer.AddTab(ClubTabAssistant = new ClubTabAssistant());
            ClubTabContainer.IsFinishedAddingChildren = true;

            MatchTabContainer = new ElroFenTabContainer();
            MatchTabContainer.AddTab(MatchTabFindMatch = new MatchTabFindMatch());
            MatchTabContainer.AddTab(MatchTabReport = new MatchTabReport());
            MatchTabContainer.AddTab(MatchTabHistory = new MatchTabHistory());
            MatchTabContainer.IsFinishedAddingChildren = true;

            SquadTabContainer = new ElroFenTabContainer();
            SquadTabContainer.AddTab(SquadTabTactics = new SquadTabTactics());
            SquadTabContainer.AddTab(SquadTabRoster = new SquadTabRoster());
            SquadTabContainer.AddTab(SquadTabCamp = new SquadTabCamp());
            SquadTabContainer.AddTab(SquadTabTraining = new SquadTabTraining());
            SquadTabContainer.IsFinishedAddingChildren = true;

            InfoTabContainer = new ElroFenTabContainer();
            InfoTabContainer.AddTab(InfoTabChanges = new Page.Info.InfoTabChanges());
            InfoTabContainer.AddTab(InfoTabInfo = new Page.Info.InfoTabInfo());
            InfoTabContainer.AddTab(InfoTabHelp = new Page.Info.InfoTabHelp());
            InfoTabContainer.IsFinishedAddingChildren = true;

            MeritsTabContainer = new ElroFenTabContainer();
            MeritsTabContainer.AddTab(MeritsTabInProgress = new MeritsTabInProgress());
            MeritsTabContainer.AddTab(MeritsTabCompleted = new MeritsTabCompleted());
            MeritsTabContainer.IsFinishedAddingChildren = true;

            // Standalone pages that are not placed in any tab container.
            SettingsPage = new SettingsPage();
            MarketPage = new MarketPage();
            FindPubPage = new FindPubPage();
            CreatePubPage = new CreatePubPage();
            RecruitAFriendPage = new RecruitAFriendPage();
            // This is the last assignment; Maintenance, CreateNewManager, TeamIntroduction and
            // UnknownManager are not set here.
            Pub = new Pub();
        }
    }
}
