/*
 * Extends the pub chat entry view model with a formatted-text slot and a finished flag, and builds
 * an instance from an existing entry by copying a fixed set of its fields.
 */
using Sidelines.ViewModels;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Pub
{
    public class ChatEntryWithExtras : PubChatEntryVm
    {
        public FormattedString RichText { get; set; }
        public bool IsFriendlyFinished { get; set; }
        
        /// <summary>
        /// Only the listed fields are copied into the new instance, so any other member of
        /// PubChatEntryVm keeps its default there; RichText is explicitly null and
        /// IsFriendlyFinished stays false, since neither is derived here.
        /// </summary>
        public static ChatEntryWithExtras FromPubChatEntryVm(PubChatEntryVm vm)
        {
            return new ChatEntryWithExtras()
            {
                EntryId = vm.EntryId,
                IsSystemMessage = vm.IsSystemMessage,
                TimestampUtcTicks = vm.TimestampUtcTicks,
                Text = vm.Text,
                PostedByPublicManagerGuid = vm.PostedByPublicManagerGuid,
                LinkType = vm.LinkType,
                LinkGuid = vm.LinkGuid,
                LinkName = vm.LinkName,
                MeritId = vm.MeritId,
                MatchId = vm.MatchId,
                HomeTeam = vm.HomeTeam,
                HomeScore = vm.HomeScore,
                AwayTeam = vm.AwayTeam,
                AwayScore = vm.AwayScore,
                MatchDateTimeUtcTicks = vm.MatchDateTimeUtcTicks,
                FriendlyInvitationMessage = vm.FriendlyInvitationMessage,
                FriendlyHadPenaltyShootout = vm.FriendlyHadPenaltyShootout,
                RichText = null
            };
        }
    }
}
