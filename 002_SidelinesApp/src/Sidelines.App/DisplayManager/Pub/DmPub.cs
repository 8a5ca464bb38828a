/*
 * Presents the user's pub to the view. Pub and club data from Data are copied into bindable
 * properties once at construction and again whenever either changes. The pub update stores the pub
 * and the user's own member entry under a lock, and the member list is rebuilt from that stored
 * pub each time MemberStack is read. The owner gets promote or demote and kick links on other
 * members' rows. Each link goes through a confirmation and the API call, then closes popups, runs
 * the pub refresh at once and shows a success notice. The three constructor delegates are handed
 * on to the manager view opened by a name click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Xamarin.Forms;
using Style = Sidelines.App.Domain.Styling;

namespace Sidelines.App.DisplayManager.Pub
{
    public class DmPub : DmBase
    {
        /// <summary>
        /// Callbacks handed to the manager view opened from a member name: put a name in the chat
        /// box, toggle mute for a manager, and ask whether one is muted.
        /// </summary>
        private readonly Action<string> _insertNameInChatBox;
        private readonly Action<Guid> _toggleMute;
        private readonly Func<Guid, bool> _isMuted;
        /// <summary>
        /// Guards _pubInfo and _meAsMember, which OnUpdatedPubInfo writes from the change event and
        /// BuildMemberStack reads when the list is shown.
        /// </summary>
        private readonly object _lock = new object();
        private PubEntryVm _pubInfo;
        /// <summary>
        /// The member whose PublicManagerGuid matches the pub's MyPublicManagerGuid, or null when
        /// none matches; it decides the edit, rename and owner action rights.
        /// </summary>
        private PubEntryMemberDetailsVm _meAsMember;

        public DmPub(Action<string> insertNameInChatBox, Action<Guid> toggleMute, Func<Guid, bool> isMuted)
        {
            _insertNameInChatBox = insertNameInChatBox;
            _toggleMute = toggleMute;
            _isMuted = isMuted;

            // The direct calls after subscribing fill the properties from data that may already be
            // present before this object was created.
            Data.OnPubInfoChanged += (sender, args) => OnUpdatedPubInfo();
            Data.OnClubInfoChanged += (sender, args) => OnUpdatedClubInfo();

            OnUpdatedPubInfo();
            OnUpdatedClubInfo();
        }

        void OnUpdatedClubInfo()
        {
            var clubInfo = Data?.ClubInfo;
            // A missing club or an empty manager name counts as not loaded, and the previous
            // CanInviteToFriendly is kept.
            if (clubInfo == null || clubInfo.ManagerName.IsEmpty())
                return;

            // A friendly invite needs at least one game played: NumGamesPlayed 0 gives false and 3
            // gives true.
            CanInviteToFriendly = clubInfo.NumGamesPlayed > 0;
        }

        void OnUpdatedPubInfo()
        {
            lock (_lock)
            {
                var pubInfo = Data?.PubInfo;
                // A pub with an empty name counts as no pub; nothing is replaced, so the last
                // shown values stay.
                if (pubInfo == null || pubInfo.Name.IsEmpty())
                    return;

                _pubInfo = pubInfo;
                // Null members are skipped. If the member list itself is null, _meAsMember becomes
                // null and both rights flags below become false.
                _meAsMember = pubInfo.Members?.FirstOrDefault(m => m != null && m.PublicManagerGuid == pubInfo.MyPublicManagerGuid);

                PubName = pubInfo.Name;
                PubDescription = pubInfo.Description;
                HasPubDescription = pubInfo.Description.IsNotEmpty();
                PubOwner = pubInfo.Owner;
                MaxNumMembers = pubInfo.MaxNumMembers;
                // For 12 members out of 20 this reads "12 / 20".
                MemberCountInfoText = $"{pubInfo.NumMembers} / {pubInfo.MaxNumMembers}";
                PubDivisionIdRequired = pubInfo.DivisionRequirement;
                // A requirement of 0 means no limit and reads "None"; 3 reads "D3 or better".
                PubDivisionReqText = pubInfo.DivisionRequirement == 0 ? "None" : $"D{pubInfo.DivisionRequirement} or better";
                OpenOrClosedText = pubInfo.IsOpen ? "Open" : "Closed";
                OpenOrClosedColor = pubInfo.IsOpen ? Style.ColorGreen : Style.ColorRed;
                // Owners and co-owners may edit, but only the owner may rename; a null _meAsMember
                // compares as not true and gives false.
                CanEditPub = _meAsMember?.IsOwner == true || _meAsMember?.IsCoOwner == true;
                CanRenamePub = _meAsMember?.IsOwner == true;
            }
        }

        // The member list, built anew each time it is shown
        public StackLayout MemberStack => BuildMemberStack();

        /// <summary>
        /// Copies and sorts the members under the lock, then builds the labels after the lock is
        /// released. Sort order is owner first, then co-owners, then division id ascending with ids
        /// below 1 placed last, then division rank ascending. For example, members in D2 #5, in D1
        /// #9 and with no division come out as D1 #9, D2 #5, then the one without a division.
        /// </summary>
        private StackLayout BuildMemberStack()
        {
            List<PubEntryMemberDetailsVm> members;
            bool isOwner;
            lock (_lock)
            {
                members = new List<PubEntryMemberDetailsVm>(_pubInfo?.Members ?? new List<PubEntryMemberDetailsVm>())
                    .Where(m => m != null)
                    .OrderByDescending(m => m.IsOwner)
                    .ThenByDescending(m => m.IsCoOwner)
                    .ThenBy(m => m.DivisionId >= 1 ? m.DivisionId : int.MaxValue)
                    .ThenBy(m => m.DivisionRank)
                    .ToList();
                // Read inside the same lock as the list, so the owner check and the members come
                // from the same pub data.
                isOwner = _meAsMember?.IsOwner == true;
            }

            var stack = StackVertical.Add(BigHeaderLabel("Members"));

            foreach (var member in members)
            {
                // The name opens the manager view for that member, and its color comes from the
                // pub page.
                var spans = new List<Span>
                {
                    Span(member.Name).Color(App.Page.Pub.GetNameColor(member)).MakeClickable(() => OnMemberClicked(member))
                };

                if (member.ShowPremium)
                    spans.Add(Span(" gem").FaSolid().Orange());

                if (member.IsOwner)
                    spans.Add(Span(" owner").Orange());
                else if (member.IsCoOwner)
                    spans.Add(Span(" co-owner").Cream());

                // The division shows only when it is positive, and the rank is added only when it
                // is positive: "  D2 #5" or "  D2".
                if (member.DivisionId > 0)
                    spans.Add(Span(member.DivisionRank > 0 ? $"  D{member.DivisionId} #{member.DivisionRank}" : $"  D{member.DivisionId}").VeryLightGray());

                stack.Add(LabelFromSpans(spans).HorizCenter().TextHorizCenter());

                // Only the owner sees rank actions, and never on the owner's own row. A co-owner
                // row offers Demote, any other row offers Promote, and every such row offers Kick.
                if (isOwner && !member.IsOwner)
                {
                    var actions = new List<Span>
                    {
                        member.IsCoOwner
                            ? Span("Demote").LinkColor().MakeClickable(() => ChangeMemberRank(member, Api.DemotePubMember, "Demote " + member.Name + "?", "Demoted!"))
                            : Span("Promote").LinkColor().MakeClickable(() => ChangeMemberRank(member, Api.PromotePubMember, "Promote " + member.Name + " to co-owner?", "Promoted!")),
                        Span("\u00A0\u00A0|\u00A0\u00A0"),
                        Span("Kick").LinkColor().MakeClickable(() => ChangeMemberRank(member, Api.KickPubMember, "Kick " + member.Name + " from the pub?", "Kicked!"))
                    };

                    stack.Add(LabelFromSpans(actions).HorizCenter().TextHorizCenter().AirBelowSmall());
                }
            }

            return stack;
        }

        /// <summary>
        /// Opens the manager view with the member's stored details. The chat and mute callbacks are
        /// bound to this member, and _isMuted is passed on unchanged.
        /// </summary>
        private async void OnMemberClicked(PubEntryMemberDetailsVm member)
        {
            await App.ManagerViewBuilder.ShowManagerAsync(member.PublicManagerGuid, member.Name, member.TeamName, member.ShowPremium, member.DivisionId, member.DivisionRank,
                () => _insertNameInChatBox.Invoke(member.Name), () => _toggleMute.Invoke(member.PublicManagerGuid), _isMuted);
        }

        /// <summary>
        /// Shared by promote, demote and kick. A declined confirmation does nothing. The popups are
        /// closed only when ContinueWithAsync accepts the API result, and the pub refresh is
        /// awaited before the success notice appears.
        /// </summary>
        private async void ChangeMemberRank(PubEntryMemberDetailsVm member, Func<Guid, Task<BasicResponseVm>> apiCall, string question, string successText)
        {
            if (!await Toolkit.RequestConfirmation(question))
                return;

            var result = await apiCall(member.PublicManagerGuid);

            if (await ContinueWithAsync(result))
            {
                await Toolkit.CloseAllPopupsAsync(false);
                await App.PeriodicRefreshService.RunNow("PubInfoRefresh");
                Toolkit.NotifySuccess(successText);
            }
        }

        private string _pubName;
        public string PubName
        {
            get => _pubName;
            set => SetProperty(ref _pubName, value);
        }

        private string _pubDescription;
        public string PubDescription
        {
            get => _pubDescription;
            set => SetProperty(ref _pubDescription, value);
        }

        /// <summary>
        /// Set from PubDescription with IsNotEmpty in the pub update.
        /// </summary>
        private bool _hasPubDescription;
        public bool HasPubDescription
        {
            get => _hasPubDescription;
            set => SetProperty(ref _hasPubDescription, value);
        }

        private string _pubOwner;
        public string PubOwner
        {
            get => _pubOwner;
            set => SetProperty(ref _pubOwner, value);
        }

        private short _maxNumMembers;
        public short MaxNumMembers
        {
            get => _maxNumMembers;
            set => SetProperty(ref _maxNumMembers, value);
        }

        /// <summary>
        /// Reads "members / max", built from NumMembers and MaxNumMembers.
        /// </summary>
        private string _memberCountInfoText;
        public string MemberCountInfoText
        {
            get => _memberCountInfoText;
            set => SetProperty(ref _memberCountInfoText, value);
        }

        /// <summary>
        /// A value of 0 means no division requirement, as PubDivisionReqText shows.
        /// </summary>
        private byte _pubDivisionIdRequired;
        public byte PubDivisionIdRequired
        {
            get => _pubDivisionIdRequired;
            set => SetProperty(ref _pubDivisionIdRequired, value);
        }

        private string _pubDivisionReqText;
        public string PubDivisionReqText
        {
            get => _pubDivisionReqText;
            set => SetProperty(ref _pubDivisionReqText, value);
        }

        private string _openOrClosedText;
        public string OpenOrClosedText
        {
            get => _openOrClosedText;
            set => SetProperty(ref _openOrClosedText, value);
        }

        private Color _openOrClosedColor;
        public Color OpenOrClosedColor
        {
            get => _openOrClosedColor;
            set => SetProperty(ref _openOrClosedColor, value);
        }

        /// <summary>
        /// True for both owners and co-owners, while CanRenamePub is true only for the owner.
        /// </summary>
        private bool _canEditPub;
        public bool CanEditPub
        {
            get => _canEditPub;
            set => SetProperty(ref _canEditPub, value);
        }

        private bool _canRenamePub;
        public bool CanRenamePub
        {
            get => _canRenamePub;
            set => SetProperty(ref _canRenamePub, value);
        }

        /// <summary>
        /// Set only from club info, never from pub info. It stays false until a club with a manager
        /// name arrives.
        /// </summary>
        private bool _canInviteToFriendly;
        public bool CanInviteToFriendly
        {
            get => _canInviteToFriendly;
            set => SetProperty(ref _canInviteToFriendly, value);
        }
    }
}
