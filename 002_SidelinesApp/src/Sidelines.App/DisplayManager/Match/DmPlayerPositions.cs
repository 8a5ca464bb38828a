/*
 * Drives the match pitch display for both teams. It builds lookups from player Guid and from shirt
 * number to each player, and from shirt number to position label. It then turns the stored ball
 * holder, target and action flags into the per-slot names, colours, position labels and dribble
 * labels held in the Bindings part. Callers store the latest ball state with
 * SetBallHolderAndTarget and then call UpdatePlayerView; the first UpdatePlayerView call instead
 * renders away, then home, with no ball holder. Player views are created through the injected
 * create function and switched through the injected display action, and one AsyncLock guards both.
 * A new formation recomputes that side's labels, recreates its view and sets a one-shot flag that
 * the side's next possession update consumes.
 */
using Nito.AsyncEx;
using Sidelines.App.Domain.Enums;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Match
{
	// InitAndOther
	public partial class DmPlayerPositions
	{
// Backing Fields ##############################################################

		private const int PlayerFrameNameLength = 4;

		/// <summary>
		/// Current formation for each side. OnNewFormation replaces it, and CreateViews passes it
		/// to the create function.
		/// </summary>
		private FormationVm _homeFormation;
		private FormationVm _awayFormation;
		/// <summary>
		/// Guid lookups cover every player passed in, whatever their shirt. ToDictionary throws if
		/// two players on one side share a Guid.
		/// </summary>
		private readonly Dictionary<Guid, TinyMatchPlayerVm> _homePlayerDict;
		private readonly Dictionary<Guid, TinyMatchPlayerVm> _awayPlayerDict;
		/// <summary>
		/// Shirt lookups hold only players whose shirt lies between PlayerShirt.One and
		/// PlayerShirt.Eleven. OnPlayerSubstitution repoints an entry when a player takes over a
		/// shirt in that range.
		/// </summary>
		private readonly Dictionary<byte, TinyMatchPlayerVm> _shirtAndPlayerDictHome;
		private readonly Dictionary<byte, TinyMatchPlayerVm> _shirtAndPlayerDictAway;
		/// <summary>
		/// Position labels keyed by shirt. The keys are fixed at construction; only the values
		/// change, when UpdateFormationBasedPositionNames runs.
		/// </summary>
		private readonly Dictionary<byte, string> _shirtAndPosNameDictHome;
		private readonly Dictionary<byte, string> _shirtAndPosNameDictAway;
		/// <summary>
		/// The create function receives (isHome, formation) and is awaited while the lock is held.
		/// The display action receives the side whose view should be shown.
		/// </summary>
		private readonly Func<bool, FormationVm, Task> _createPlayerViewFunc;
		private readonly Action<bool> _setDisplayedPlayerViewAction;

		/// <summary>
		/// Shared by CreateViews and SetTeamWithPossession, so creating a view and switching the
		/// displayed view never overlap.
		/// </summary>
		private readonly AsyncLock _asyncViewLock = new AsyncLock();
		/// <summary>
		/// Null until SetTeamWithPossession first reaches its assignment. The null makes the first
		/// comparison with isHome unequal.
		/// </summary>
		private bool? _hasHomePossession;

		/// <summary>
		/// Set on the first UpdatePlayerView call so the combined render of both teams runs only
		/// once.
		/// </summary>
		private bool _hasDoneInitialRenderOfBothTeams = false;
		private bool _isHome;
		/// <summary>
		/// The ball state fields are written only by SetBallHolderAndTarget. UpdatePlayerView,
		/// SetDribbleTarget and UpdatePositionNames read them later, and _isHome names the side in
		/// possession.
		/// </summary>
		private Guid _ballHolderGuid;
		private Guid _targetPlayerGuid;
		private bool _isShotByBallholder;
		private bool _isCornerByBallholder;
		private bool _isDribbleByBallholder;
		// in case player positions haven't been rendered yet, and we get new formation, it should force set view,
		// as teams will not set view even if formation data is updated.
		private bool _homeShouldForceSetViewBecauseNewFormation = false;
		private bool _awayShouldForceSetViewBecauseNewFormation = false;

// Public Interface ############################################################

		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Both player collections are enumerated once per lookup built here. Position labels come
		/// from the formations passed in, so they read "??" if GetPositionName cannot reach the
		/// roster yet, until OnNewFormation recomputes that side.
		/// </summary>
		public DmPlayerPositions(IReadOnlyCollection<TinyMatchPlayerVm> homePlayers, IReadOnlyCollection<TinyMatchPlayerVm> awayPlayers, FormationVm homeFormation, FormationVm awayFormation, Func<bool, FormationVm, Task> createPlayerViewFunc, Action<bool> setDisplayedPlayerViewAction)
		{
			_homeFormation = homeFormation;
			_awayFormation = awayFormation;

			_homePlayerDict = homePlayers.ToDictionary(p => p.Guid, p => p);
			_awayPlayerDict = awayPlayers.ToDictionary(p => p.Guid, p => p);

			_createPlayerViewFunc = createPlayerViewFunc;
			_setDisplayedPlayerViewAction = setDisplayedPlayerViewAction;

			// Dictionaries
			_shirtAndPlayerDictHome = homePlayers.Where(p => p.Shirt >= (byte)PlayerShirt.One && p.Shirt <= (byte)PlayerShirt.Eleven).ToDictionary(p => p.Shirt, p => p);
			// ToDictionary throws if two players on one side hold the same shirt within the range.
			_shirtAndPlayerDictAway = awayPlayers.Where(p => p.Shirt >= (byte)PlayerShirt.One && p.Shirt <= (byte)PlayerShirt.Eleven).ToDictionary(p => p.Shirt, p => p);

			_shirtAndPosNameDictHome = homePlayers.Where(p => p.Shirt >= (byte)PlayerShirt.One && p.Shirt <= (byte)PlayerShirt.Eleven).ToDictionary(p => p.Shirt, p => GetPositionName(p.Shirt, homeFormation));
			_shirtAndPosNameDictAway = awayPlayers.Where(p => p.Shirt >= (byte)PlayerShirt.One && p.Shirt <= (byte)PlayerShirt.Eleven).ToDictionary(p => p.Shirt, p => GetPositionName(p.Shirt, awayFormation));
		}

		/// <summary>
		/// Declared async void, so callers cannot await it. IsInitialized becomes true only after
		/// the requested creations finish, and the lock keeps SetTeamWithPossession from switching
		/// views mid-creation.
		/// </summary>
		public async void CreateViews(bool includeHome, bool includeAway)
		{
			using (await _asyncViewLock.LockAsync())
			{
				if (includeHome)
					await _createPlayerViewFunc.Invoke(true, _homeFormation);

				if (includeAway)
					await _createPlayerViewFunc.Invoke(false, _awayFormation);

				IsInitialized = true;
			}
		}

		/// <summary>
		/// Substitution = player1 coming off had formerShirt=player2, and player coming in had substituteShirt=player1
		/// </summary>
		public void OnPlayerSubstitution(bool isHome, Guid playerGuidOut, Guid playerGuidIn)
		{
			Dictionary<Guid, TinyMatchPlayerVm> playerDict = isHome ? _homePlayerDict : _awayPlayerDict;
			Dictionary<byte, TinyMatchPlayerVm> shirtAndPlayerDict = isHome ? _shirtAndPlayerDictHome : _shirtAndPlayerDictAway;

			// If either Guid is missing from that side's lookup, nothing changes. Example: the
			// outgoing player wears 7 and the incoming player wears 14. After the swap the
			// incoming player wears 7, so key 7 now points to them, and 14 is not added because it
			// is outside the range. Position labels stay keyed by shirt, so the incoming player
			// takes over shirt 7's label.
			if (!playerDict.TryGetValue(playerGuidOut, out TinyMatchPlayerVm playerOut) || !playerDict.TryGetValue(playerGuidIn, out TinyMatchPlayerVm playerIn))
				return;

			(playerOut.Shirt, playerIn.Shirt) = (playerIn.Shirt, playerOut.Shirt);

			// Also update the dictionary that tells us which Vm represent each camera shirt (set by the player avatar)
			if (shirtAndPlayerDict.ContainsKey(playerIn.Shirt))
				shirtAndPlayerDict[playerIn.Shirt] = playerIn;
		}

		/// <summary>
		/// Returns Guid.Empty when no player in the range holds that shirt on the given side.
		/// </summary>
		public Guid GetPlayerGuidByShirt(byte shirt, bool isHome)
		{
			if (!(isHome ? _shirtAndPlayerDictHome : _shirtAndPlayerDictAway).TryGetValue(shirt, out TinyMatchPlayerVm player))
				return Guid.Empty;

			return player.Guid;
		}

		/// <summary>
		/// The force flag is set before CreateViews, so the side's next SetTeamWithPossession call
		/// invokes the display action. CreateViews is not awaited, so this method returns before
		/// the view is built.
		/// </summary>
		public void OnNewFormation(bool isHome, FormationVm newFormation)
		{
			if (isHome)
			{
				_homeFormation = newFormation;
				_homeShouldForceSetViewBecauseNewFormation = true;
				UpdateFormationBasedPositionNames(isHome: true);

				CreateViews(includeHome: true, includeAway: false);
			}
			else
			{
				_awayFormation = newFormation;
				_awayShouldForceSetViewBecauseNewFormation = true;
				UpdateFormationBasedPositionNames(isHome: false);

				CreateViews(includeHome: false, includeAway: true);
			}
		}

		/// <summary>
		/// The first call ignores both forcePlayerViewRender and the stored ball state.
		/// </summary>
		public void UpdatePlayerView(bool forcePlayerViewRender)
		{
			if (!_hasDoneInitialRenderOfBothTeams)
			{
				_hasDoneInitialRenderOfBothTeams = true;
				DoInitialPlayerViewUpdate();
				return;
			}

			// Later calls update only the side in possession: names and labels first, then
			// colours, then dribble labels.
			SetTeamWithPossession(_isHome, forcePlayerViewRender);
			SetActivePlayerAndTarget(_isHome, _ballHolderGuid, _targetPlayerGuid, _isShotByBallholder, _isCornerByBallholder, _isDribbleByBallholder);
			SetDribbleTarget(_isHome);
		}

		/// <summary>
		/// Only stores the values; nothing on screen changes until UpdatePlayerView runs.
		/// </summary>
		public void SetBallHolderAndTarget(bool isHome, Guid ballHolderGuid, Guid targetPlayerGuid, bool isShotByBallholder, bool isCornerByBallholder, bool isDribbleByBallholder)
		{
			_isHome = isHome;
			_ballHolderGuid = ballHolderGuid;
			_targetPlayerGuid = targetPlayerGuid;
			_isShotByBallholder = isShotByBallholder;
			_isCornerByBallholder = isCornerByBallholder;
			_isDribbleByBallholder = isDribbleByBallholder;
		}

// Private Functions ###########################################################

		private void UpdateFormationBasedPositionNames(bool isHome)
		{
			var formation = isHome ? _homeFormation : _awayFormation;
			var shirtPosDict = isHome ? _shirtAndPosNameDictHome : _shirtAndPosNameDictAway;

			// The keys are copied first so that writing values back does not modify the dictionary
			// while its key collection is being enumerated.
			foreach (byte playerShirt in new List<byte>(shirtPosDict.Keys))
				shirtPosDict[playerShirt] = GetPositionName(playerShirt, formation);
		}

		/// <summary>
		/// Away is requested first and home last, each with an empty ball holder and target, so
		/// every outfield frame gets its default colour and no dribble label.
		/// </summary>
		private void DoInitialPlayerViewUpdate()
		{
			SetTeamWithPossession(isHome: false, forcePlayerViewRender: true, isAwayTeamInitialization: true);
			SetActivePlayerAndTarget(isHome: false, Guid.Empty, Guid.Empty, false, false, false);
			SetTeamWithPossession(isHome: true, forcePlayerViewRender: true);
			SetActivePlayerAndTarget(isHome: true, Guid.Empty, Guid.Empty, false, false, false);
		}

		private void SetActivePlayerAndTarget(bool isHome, Guid ballHolderGuid, Guid targetPlayerGuid, bool isShotByBallHolder, bool isCornerByBallHolder, bool isDribbleByBallHolder)
		{
			// Stays 0 when IsValid rejects the Guid or the target is not on the side passed in,
			// and 0 matches none of slots 2 to 11.
			byte targetShirtNum = 0;

			if (targetPlayerGuid.IsValid())
			{
				var dictToUse = (isHome ? _homePlayerDict : _awayPlayerDict);
				if (dictToUse.TryGetValue(targetPlayerGuid, out var targetPlayer))
					targetShirtNum = targetPlayer.Shirt;
			}

			// Goalkeeper (because it would mean away teams cannot use Goalkeeper jersey numbers to avatar.
			if (_shirtAndPlayerDictHome.ContainsKey((byte)PlayerShirt.One))
				BackgroundColorHome1 = ballHolderGuid == _shirtAndPlayerDictHome[(byte)PlayerShirt.One].Guid
					? ColorGreen
					: targetPlayerGuid == _shirtAndPlayerDictHome[(byte)PlayerShirt.One].Guid
						? MoreDimmedColorGreen
						: ColorOrange;

			// Both goalkeeper frames use the same rule, green for the ball holder, dimmed green
			// for the target, else the side default, and both are set on every call.
			if (_shirtAndPlayerDictAway.ContainsKey((byte)PlayerShirt.One))
				BackgroundColorAway1 = ballHolderGuid == _shirtAndPlayerDictAway[(byte)PlayerShirt.One].Guid
					? ColorGreen
					: targetPlayerGuid == _shirtAndPlayerDictAway[(byte)PlayerShirt.One].Guid
						? MoreDimmedColorGreen
						: ColorCream;

			// The target check comes first, so a shirt that is the target shows dimmed green even
			// when it is also the ball holder. For the ball holder the order is shot (red), corner
			// (yellow), dribble (purple), then plain green. Example: ball holder on shirt 4 with
			// the corner flag set gives Yellow.
			Color GetBackgroundColor(byte shirt)
			{
				if (shirt == targetShirtNum)
					return MoreDimmedColorGreen;

				if ((isHome ? _shirtAndPlayerDictHome : _shirtAndPlayerDictAway).TryGetValue(shirt, out var player) && player.Guid == ballHolderGuid)
				{
					if (isShotByBallHolder)
						return ColorRed;
					if (isCornerByBallHolder)
						return Yellow;
					if (isDribbleByBallHolder)
						return ColorPurple;

					return ColorGreen;
				}

				// Any other shirt, including one with no player, gets the side's default colour.
				return isHome ? ColorOrange : ColorCream;
			}

			// Players (don't set 1, as the goalkeeper uses that)
			if (isHome)
			{
				// Only slots 2 to 11 of the side passed in are written; the other side keeps its
				// previous outfield colours.
				BackgroundColorHome2 = GetBackgroundColor(2);
				BackgroundColorHome3 = GetBackgroundColor(3);
				BackgroundColorHome4 = GetBackgroundColor(4);
				BackgroundColorHome5 = GetBackgroundColor(5);
				BackgroundColorHome6 = GetBackgroundColor(6);
				BackgroundColorHome7 = GetBackgroundColor(7);
				BackgroundColorHome8 = GetBackgroundColor(8);
				BackgroundColorHome9 = GetBackgroundColor(9);
				BackgroundColorHome10 = GetBackgroundColor(10);
				BackgroundColorHome11 = GetBackgroundColor(11);
			}
			else
			{
				BackgroundColorAway2 = GetBackgroundColor(2);
				BackgroundColorAway3 = GetBackgroundColor(3);
				BackgroundColorAway4 = GetBackgroundColor(4);
				BackgroundColorAway5 = GetBackgroundColor(5);
				BackgroundColorAway6 = GetBackgroundColor(6);
				BackgroundColorAway7 = GetBackgroundColor(7);
				BackgroundColorAway8 = GetBackgroundColor(8);
				BackgroundColorAway9 = GetBackgroundColor(9);
				BackgroundColorAway10 = GetBackgroundColor(10);
				BackgroundColorAway11 = GetBackgroundColor(11);
			}
		}

		/// <summary>
		/// The ball holder is looked up on the side passed in, but the target is looked up on the
		/// opposing side. Example: a home shirt 8 dribbling at an away player sets
		/// DribbleTargetHome8 to that player's shortened name and its flag to true. All other home
		/// slots become empty and hidden.
		/// </summary>
		private void SetDribbleTarget(bool isHome)
		{
			(isHome ? _homePlayerDict : _awayPlayerDict).TryGetValue(_ballHolderGuid, out var ballHolder);
			(isHome ? _awayPlayerDict : _homePlayerDict).TryGetValue(_targetPlayerGuid, out var target);

			// A null ballHolder makes the shirt comparison false, so there is no label.
			string GetDribbleTargetName(byte forPlayerWithShirt)
			{
				return _isDribbleByBallholder && target != null && ballHolder?.Shirt == forPlayerWithShirt
					? target.VeryShortenedName.SubstrSafe(0, PlayerFrameNameLength)
					: string.Empty;
			}

			// Must keep the same condition as GetDribbleTargetName so a label is never visible
			// while empty.
			bool SetDribbleTargetIsVisible(byte forPlayerWithShirt)
			{
				return _isDribbleByBallholder && target != null && ballHolder?.Shirt == forPlayerWithShirt;
			}

			if (isHome)
			{
				// Unlike the colours, slot 1 is included here.
				DribbleTargetHome1 = GetDribbleTargetName(1);
				DribbleTargetHome2 = GetDribbleTargetName(2);
				DribbleTargetHome3 = GetDribbleTargetName(3);
				DribbleTargetHome4 = GetDribbleTargetName(4);
				DribbleTargetHome5 = GetDribbleTargetName(5);
				DribbleTargetHome6 = GetDribbleTargetName(6);
				DribbleTargetHome7 = GetDribbleTargetName(7);
				DribbleTargetHome8 = GetDribbleTargetName(8);
				DribbleTargetHome9 = GetDribbleTargetName(9);
				DribbleTargetHome10 = GetDribbleTargetName(10);
				DribbleTargetHome11 = GetDribbleTargetName(11);

				DribbleTargetIsVisibleHome1 = SetDribbleTargetIsVisible(1);
				DribbleTargetIsVisibleHome2 = SetDribbleTargetIsVisible(2);
				DribbleTargetIsVisibleHome3 = SetDribbleTargetIsVisible(3);
				DribbleTargetIsVisibleHome4 = SetDribbleTargetIsVisible(4);
				DribbleTargetIsVisibleHome5 = SetDribbleTargetIsVisible(5);
				DribbleTargetIsVisibleHome6 = SetDribbleTargetIsVisible(6);
				DribbleTargetIsVisibleHome7 = SetDribbleTargetIsVisible(7);
				DribbleTargetIsVisibleHome8 = SetDribbleTargetIsVisible(8);
				DribbleTargetIsVisibleHome9 = SetDribbleTargetIsVisible(9);
				DribbleTargetIsVisibleHome10 = SetDribbleTargetIsVisible(10);
				DribbleTargetIsVisibleHome11 = SetDribbleTargetIsVisible(11);
			}
			else
			{
				DribbleTargetAway1 = GetDribbleTargetName(1);
				DribbleTargetAway2 = GetDribbleTargetName(2);
				DribbleTargetAway3 = GetDribbleTargetName(3);
				DribbleTargetAway4 = GetDribbleTargetName(4);
				DribbleTargetAway5 = GetDribbleTargetName(5);
				DribbleTargetAway6 = GetDribbleTargetName(6);
				DribbleTargetAway7 = GetDribbleTargetName(7);
				DribbleTargetAway8 = GetDribbleTargetName(8);
				DribbleTargetAway9 = GetDribbleTargetName(9);
				DribbleTargetAway10 = GetDribbleTargetName(10);
				DribbleTargetAway11 = GetDribbleTargetName(11);

				DribbleTargetIsVisibleAway1 = SetDribbleTargetIsVisible(1);
				DribbleTargetIsVisibleAway2 = SetDribbleTargetIsVisible(2);
				DribbleTargetIsVisibleAway3 = SetDribbleTargetIsVisible(3);
				DribbleTargetIsVisibleAway4 = SetDribbleTargetIsVisible(4);
				DribbleTargetIsVisibleAway5 = SetDribbleTargetIsVisible(5);
				DribbleTargetIsVisibleAway6 = SetDribbleTargetIsVisible(6);
				DribbleTargetIsVisibleAway7 = SetDribbleTargetIsVisible(7);
				DribbleTargetIsVisibleAway8 = SetDribbleTargetIsVisible(8);
				DribbleTargetIsVisibleAway9 = SetDribbleTargetIsVisible(9);
				DribbleTargetIsVisibleAway10 = SetDribbleTargetIsVisible(10);
				DribbleTargetIsVisibleAway11 = SetDribbleTargetIsVisible(11);
			}
		}

		/// <summary>
		/// Declared async void. When the lock must be awaited, the caller carries on, and the
		/// possession flag and label updates run only after the lock is released.
		/// </summary>
		private async void SetTeamWithPossession(bool isHome, bool forcePlayerViewRender, bool isAwayTeamInitialization = false)
		{
			// A one-shot check: it clears the side's force flag on reading, so a new formation
			// forces a redraw only once.
			bool DidNewFormationMakeViewRedraw(bool forHome)
			{
				if (forHome)
				{
					if (!_homeShouldForceSetViewBecauseNewFormation)
						return false;

					_homeShouldForceSetViewBecauseNewFormation = false;

					return true;
				}

				if (!_awayShouldForceSetViewBecauseNewFormation)
					return false;

				_awayShouldForceSetViewBecauseNewFormation = false;

				return true;
			}

			// Evaluated before the condition so the flag is cleared on every call, even when
			// shouldRenderView alone would already redraw.
			bool didNewFormationMakeViewRedraw = DidNewFormationMakeViewRedraw(isHome);
			bool shouldRenderView = !isAwayTeamInitialization || _hasHomePossession != isHome || forcePlayerViewRender;

			if (shouldRenderView || didNewFormationMakeViewRedraw)
			{
				using (await _asyncViewLock.LockAsync())
				{
					_setDisplayedPlayerViewAction.Invoke(isHome);
				}
			}

			_hasHomePossession = isHome;

			// Position labels and names are refreshed for the side passed in on every call,
			// whether or not the view was switched.
			UpdatePositionNames(isHome);
			UpdateNames(isHome);
		}

		private void UpdateNames(bool isHome)
		{
			string GetName(byte shirt)
			{
				// "????" marks a shirt with no player in the range.
				if (!( (isHome ? _shirtAndPlayerDictHome : _shirtAndPlayerDictAway).TryGetValue(shirt, out var player)))
					return "????";

				// The goalkeeper frame shows the full name; every other frame is cut to
				// PlayerFrameNameLength characters.
				return shirt == (byte) PlayerShirt.One ? player.Name : player.VeryShortenedName.SubstrSafe(0, PlayerFrameNameLength);
			}

			if (isHome)
			{
				NameHome1 = GetName((byte)PlayerShirt.One);
				NameHome2 = GetName((byte)PlayerShirt.Two);
				NameHome3 = GetName((byte)PlayerShirt.Three);
				NameHome4 = GetName((byte)PlayerShirt.Four);
				NameHome5 = GetName((byte)PlayerShirt.Five);
				NameHome6 = GetName((byte)PlayerShirt.Six);
				NameHome7 = GetName((byte)PlayerShirt.Seven);
				NameHome8 = GetName((byte)PlayerShirt.Eight);
				NameHome9 = GetName((byte)PlayerShirt.Nine);
				NameHome10 = GetName((byte)PlayerShirt.Ten);
				NameHome11 = GetName((byte)PlayerShirt.Eleven);
			}
			else
			{
				NameAway1 = GetName((byte)PlayerShirt.One);
				NameAway2 = GetName((byte)PlayerShirt.Two);
				NameAway3 = GetName((byte)PlayerShirt.Three);
				NameAway4 = GetName((byte)PlayerShirt.Four);
				NameAway5 = GetName((byte)PlayerShirt.Five);
				NameAway6 = GetName((byte)PlayerShirt.Six);
				NameAway7 = GetName((byte)PlayerShirt.Seven);
				NameAway8 = GetName((byte)PlayerShirt.Eight);
				NameAway9 = GetName((byte)PlayerShirt.Nine);
				NameAway10 = GetName((byte)PlayerShirt.Ten);
				NameAway11 = GetName((byte)PlayerShirt.Eleven);
			}
		}

		private void UpdatePositionNames(bool isHome)
		{
			(isHome ? _homePlayerDict : _awayPlayerDict).TryGetValue(_ballHolderGuid, out var ballHolder);
			(isHome ? _awayPlayerDict : _homePlayerDict).TryGetValue(_targetPlayerGuid, out var target);

			// Uses the same ball holder and target lookups as SetDribbleTarget.
			string GetPosName(byte shirt)
			{
				// Emptied on exactly the condition that makes the dribble label visible.
				if (_isDribbleByBallholder && target != null && ballHolder?.Shirt == shirt)
					return string.Empty;

				return (isHome ? _shirtAndPosNameDictHome : _shirtAndPosNameDictAway).TryGetValue(shirt, out var posName)
					? posName
					: "??";
			}

			if (isHome)
			{
				PositionNameHome1 = GetPosName((byte)PlayerShirt.One);
				PositionNameHome2 = GetPosName((byte)PlayerShirt.Two);
				PositionNameHome3 = GetPosName((byte)PlayerShirt.Three);
				PositionNameHome4 = GetPosName((byte)PlayerShirt.Four);
				PositionNameHome5 = GetPosName((byte)PlayerShirt.Five);
				PositionNameHome6 = GetPosName((byte)PlayerShirt.Six);
				PositionNameHome7 = GetPosName((byte)PlayerShirt.Seven);
				PositionNameHome8 = GetPosName((byte)PlayerShirt.Eight);
				PositionNameHome9 = GetPosName((byte)PlayerShirt.Nine);
				PositionNameHome10 = GetPosName((byte)PlayerShirt.Ten);
				PositionNameHome11 = GetPosName((byte)PlayerShirt.Eleven);
			}
			else
			{
				PositionNameAway1 = GetPosName((byte)PlayerShirt.One);
				PositionNameAway2 = GetPosName((byte)PlayerShirt.Two);
				PositionNameAway3 = GetPosName((byte)PlayerShirt.Three);
				PositionNameAway4 = GetPosName((byte)PlayerShirt.Four);
				PositionNameAway5 = GetPosName((byte)PlayerShirt.Five);
				PositionNameAway6 = GetPosName((byte)PlayerShirt.Six);
				PositionNameAway7 = GetPosName((byte)PlayerShirt.Seven);
				PositionNameAway8 = GetPosName((byte)PlayerShirt.Eight);
				PositionNameAway9 = GetPosName((byte)PlayerShirt.Nine);
				PositionNameAway10 = GetPosName((byte)PlayerShirt.Ten);
				PositionNameAway11 = GetPosName((byte)PlayerShirt.Eleven);
			}
		}

		private string GetPositionName(byte shirt, FormationVm formation)
		{
			// Falls back to "??" when SquadTabRoster, DmPlayers or the returned role name is null.
			return App.Page.SquadTabRoster?.DmPlayers?.GetRoleNameLineUpShirt(shirt, formation) ?? "??";
		}

// Static Functions ############################################################

		public static string GetPlayerDribbleTargetIsVisiblePropName(bool isHome, byte playerShirt)
			=> $"DribbleTargetIsVisible{(isHome ? "Home" : "Away")}{playerShirt}";

		/// <summary>
		/// Builds the Bindings property names. For example, GetPlayerNamePropName(false, 10)
		/// returns "NameAway10" and GetBackgroundColorPropName(true, 1) returns
		/// "BackgroundColorHome1".
		/// </summary>
		public static string GetPlayerNamePropName(bool isHome, byte playerShirt)
			=> $"Name{(isHome ? "Home" : "Away")}{playerShirt}";

		public static string GetPlayerDribbleTargetPropName(bool isHome, byte playerShirt)
			=> $"DribbleTarget{(isHome ? "Home" : "Away")}{playerShirt}";

		public static string GetPlayerPositionPropName(bool isHome, byte playerShirt)
			=> $"PositionName{(isHome ? "Home" : "Away")}{playerShirt}";

		public static string GetBackgroundColorPropName(bool isHome, byte playerShirt)
			=> $"BackgroundColor{(isHome ? "Home" : "Away")}{playerShirt}";

	}
}
