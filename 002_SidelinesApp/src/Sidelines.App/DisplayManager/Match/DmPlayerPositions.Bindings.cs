/*
 * Holds the on-screen state for the eleven player frames of each side: a name, a position label, a
 * background colour, a dribble target name and a dribble target visibility flag, each numbered 1
 * to 11 for home and away. Every property is a plain getter over its own backing field. Its setter
 * hands the new value to SetProperty from DmBase, so every write goes through one place. The other
 * part of DmPlayerPositions writes these values, one side at a time, from its shirt-keyed lookups.
 * Each property name follows a fixed pattern of category, side and number, and the static
 * ...PropName helpers rebuild that pattern as a string, so renaming a property here makes those
 * helpers produce a name that no longer exists.
 */
using Sidelines.App.DisplayManager.Base;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Match
{
// Backing Fields ##############################################################

	public partial class DmPlayerPositions
	{
		/// <summary>
		/// Name text for each home slot. It stays null until UpdateNames first runs for the home
		/// side. After that, slot 1 holds the player's full name and slots 2 to 11 hold a name cut
		/// to PlayerFrameNameLength characters, or "????" when no player holds that shirt.
		/// </summary>
		private string _nameHome1;
		private string _nameHome2;
		private string _nameHome3;
		private string _nameHome4;
		private string _nameHome5;
		private string _nameHome6;
		private string _nameHome7;
		private string _nameHome8;
		private string _nameHome9;
		private string _nameHome10;
		private string _nameHome11;

		/// <summary>
		/// Away names follow the same rules as the home names. They are filled only when
		/// SetTeamWithPossession runs for the away side, which first happens during the initial
		/// update of both teams.
		/// </summary>
		private string _nameAway1;
		private string _nameAway2;
		private string _nameAway3;
		private string _nameAway4;
		private string _nameAway5;
		private string _nameAway6;
		private string _nameAway7;
		private string _nameAway8;
		private string _nameAway9;
		private string _nameAway10;
		private string _nameAway11;

		/// <summary>
		/// Home colours start as ColorOrange. This is the same value that GetBackgroundColor and
		/// the goalkeeper branch fall back to for home frames, so an unhighlighted home frame looks
		/// the same before and after the first update.
		/// </summary>
		private Color _backgroundColorHome1 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome2 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome3 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome4 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome5 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome6 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome7 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome8 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome9 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome10 = Domain.Styling.ColorOrange;
		private Color _backgroundColorHome11 = Domain.Styling.ColorOrange;

		/// <summary>
		/// Away colours start as ColorCream, matching the away fallback. Away slots 2 to 11 keep
		/// whatever colour they last received while the home side has possession, because outfield
		/// colour updates only touch the side passed in.
		/// </summary>
		private Color _backgroundColorAway1 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway2 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway3 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway4 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway5 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway6 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway7 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway8 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway9 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway10 = Domain.Styling.ColorCream;
		private Color _backgroundColorAway11 = Domain.Styling.ColorCream;

		/// <summary>
		/// Defaults to false so no dribble label shows before SetDribbleTarget first runs. After a
		/// home update at most one of these is true, because only the slot whose shirt equals the
		/// ball holder's shirt can match.
		/// </summary>
		private bool _dribbleTargetIsVisibleHome1;
		private bool _dribbleTargetIsVisibleHome2;
		private bool _dribbleTargetIsVisibleHome3;
		private bool _dribbleTargetIsVisibleHome4;
		private bool _dribbleTargetIsVisibleHome5;
		private bool _dribbleTargetIsVisibleHome6;
		private bool _dribbleTargetIsVisibleHome7;
		private bool _dribbleTargetIsVisibleHome8;
		private bool _dribbleTargetIsVisibleHome9;
		private bool _dribbleTargetIsVisibleHome10;
		private bool _dribbleTargetIsVisibleHome11;

		/// <summary>
		/// Away flags are only rewritten when the away side is updated, so a flag that is true
		/// stays true until the next away-side update.
		/// </summary>
		private bool _dribbleTargetIsVisibleAway1;
		private bool _dribbleTargetIsVisibleAway2;
		private bool _dribbleTargetIsVisibleAway3;
		private bool _dribbleTargetIsVisibleAway4;
		private bool _dribbleTargetIsVisibleAway5;
		private bool _dribbleTargetIsVisibleAway6;
		private bool _dribbleTargetIsVisibleAway7;
		private bool _dribbleTargetIsVisibleAway8;
		private bool _dribbleTargetIsVisibleAway9;
		private bool _dribbleTargetIsVisibleAway10;
		private bool _dribbleTargetIsVisibleAway11;

		/// <summary>
		/// Dribble target text for each home slot. It is an empty string wherever the matching
		/// visibility flag is false. Otherwise it is the opposing target player's VeryShortenedName
		/// passed through SubstrSafe with PlayerFrameNameLength (4).
		/// </summary>
		private string _dribbleTargetHome1;
		private string _dribbleTargetHome2;
		private string _dribbleTargetHome3;
		private string _dribbleTargetHome4;
		private string _dribbleTargetHome5;
		private string _dribbleTargetHome6;
		private string _dribbleTargetHome7;
		private string _dribbleTargetHome8;
		private string _dribbleTargetHome9;
		private string _dribbleTargetHome10;
		private string _dribbleTargetHome11;

		/// <summary>
		/// Away dribble target text, written from the same lookups as the home text but with the
		/// home side treated as the opposing side.
		/// </summary>
		private string _dribbleTargetAway1;
		private string _dribbleTargetAway2;
		private string _dribbleTargetAway3;
		private string _dribbleTargetAway4;
		private string _dribbleTargetAway5;
		private string _dribbleTargetAway6;
		private string _dribbleTargetAway7;
		private string _dribbleTargetAway8;
		private string _dribbleTargetAway9;
		private string _dribbleTargetAway10;
		private string _dribbleTargetAway11;

		/// <summary>
		/// Home position labels are copied from _shirtAndPosNameDictHome, so they follow the
		/// current home formation. A label is empty for the dribbling ball holder and "??" for a
		/// shirt that has no entry.
		/// </summary>
		private string _positionNameHome1;
		private string _positionNameHome2;
		private string _positionNameHome3;
		private string _positionNameHome4;
		private string _positionNameHome5;
		private string _positionNameHome6;
		private string _positionNameHome7;
		private string _positionNameHome8;
		private string _positionNameHome9;
		private string _positionNameHome10;
		private string _positionNameHome11;

		/// <summary>
		/// Away position labels, taken from _shirtAndPosNameDictAway. After OnNewFormation
		/// recomputes that lookup for the away side, they pick up the new formation on the next
		/// away update.
		/// </summary>
		private string _positionNameAway1;
		private string _positionNameAway2;
		private string _positionNameAway3;
		private string _positionNameAway4;
		private string _positionNameAway5;
		private string _positionNameAway6;
		private string _positionNameAway7;
		private string _positionNameAway8;
		private string _positionNameAway9;
		private string _positionNameAway10;
		private string _positionNameAway11;
	}

// Public Interface ############################################################

	public partial class DmPlayerPositions : DmBase
	{
		#region NameHome/Away
		/// <summary>
		/// NameHome1 to NameHome11 expose the home name fields. GetPlayerNamePropName(true, 1)
		/// yields "NameHome1", so every property in this block must keep the Name, side, number
		/// pattern. Slot 1 is the goalkeeper frame and receives the full name.
		/// </summary>
		public string NameHome1
		{ get => _nameHome1;
		  // Each setter passes its own backing field by reference. When a block is copied, change
		  // the field and the number together, otherwise two properties end up writing the same
		  // field and one slot never changes.
		  set => SetProperty(backingStore: ref _nameHome1, value: value); }

		public string NameHome2
		{ get => _nameHome2;
		  set => SetProperty(backingStore: ref _nameHome2, value: value); }

		public string NameHome3
		{ get => _nameHome3;
		  set => SetProperty(backingStore: ref _nameHome3, value: value); }

		public string NameHome4
		{ get => _nameHome4;
		  set => SetProperty(backingStore: ref _nameHome4, value: value); }

		public string NameHome5
		{ get => _nameHome5;
		  set => SetProperty(backingStore: ref _nameHome5, value: value); }

		public string NameHome6
		{ get => _nameHome6;
		  set => SetProperty(backingStore: ref _nameHome6, value: value); }

		public string NameHome7
		{ get => _nameHome7;
		  set => SetProperty(backingStore: ref _nameHome7, value: value); }

		public string NameHome8
		{ get => _nameHome8;
		  set => SetProperty(backingStore: ref _nameHome8, value: value); }

		public string NameHome9
		{ get => _nameHome9;
		  set => SetProperty(backingStore: ref _nameHome9, value: value); }

		public string NameHome10
		{ get => _nameHome10;
		  set => SetProperty(backingStore: ref _nameHome10, value: value); }

		public string NameHome11
		{ get => _nameHome11;
		  set => SetProperty(backingStore: ref _nameHome11, value: value); }

		/// <summary>
		/// Away name properties. For example, GetPlayerNamePropName(false, 11) builds "NameAway11",
		/// which must match the last property in this block.
		/// </summary>
		public string NameAway1
		{ get => _nameAway1;
		  set => SetProperty(backingStore: ref _nameAway1, value: value); }

		public string NameAway2
		{ get => _nameAway2;
		  set => SetProperty(backingStore: ref _nameAway2, value: value); }

		public string NameAway3
		{ get => _nameAway3;
		  set => SetProperty(backingStore: ref _nameAway3, value: value); }

		public string NameAway4
		{ get => _nameAway4;
		  set => SetProperty(backingStore: ref _nameAway4, value: value); }

		public string NameAway5
		{ get => _nameAway5;
		  set => SetProperty(backingStore: ref _nameAway5, value: value); }

		public string NameAway6
		{ get => _nameAway6;
		  set => SetProperty(backingStore: ref _nameAway6, value: value); }

		public string NameAway7
		{ get => _nameAway7;
		  set => SetProperty(backingStore: ref _nameAway7, value: value); }

		public string NameAway8
		{ get => _nameAway8;
		  set => SetProperty(backingStore: ref _nameAway8, value: value); }

		public string NameAway9
		{ get => _nameAway9;
		  set => SetProperty(backingStore: ref _nameAway9, value: value); }

		public string NameAway10
		{ get => _nameAway10;
		  set => SetProperty(backingStore: ref _nameAway10, value: value); }

		public string NameAway11
		{ get => _nameAway11;
		  set => SetProperty(backingStore: ref _nameAway11, value: value); }
		#endregion

		#region DribleTargetIsVisible
		/// <summary>
		/// Home visibility flags. GetPlayerDribbleTargetIsVisiblePropName(true, 5) builds
		/// "DribbleTargetIsVisibleHome5". SetDribbleTarget writes all eleven flags on each home
		/// update, including slot 1.
		/// </summary>
		public bool DribbleTargetIsVisibleHome1
		{ get => _dribbleTargetIsVisibleHome1;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome1, value: value); }

		public bool DribbleTargetIsVisibleHome2
		{ get => _dribbleTargetIsVisibleHome2;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome2, value: value); }

		public bool DribbleTargetIsVisibleHome3
		{ get => _dribbleTargetIsVisibleHome3;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome3, value: value); }

		public bool DribbleTargetIsVisibleHome4
		{ get => _dribbleTargetIsVisibleHome4;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome4, value: value); }

		public bool DribbleTargetIsVisibleHome5
		{ get => _dribbleTargetIsVisibleHome5;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome5, value: value); }

		public bool DribbleTargetIsVisibleHome6
		{ get => _dribbleTargetIsVisibleHome6;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome6, value: value); }

		public bool DribbleTargetIsVisibleHome7
		{ get => _dribbleTargetIsVisibleHome7;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome7, value: value); }

		public bool DribbleTargetIsVisibleHome8
		{ get => _dribbleTargetIsVisibleHome8;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome8, value: value); }

		public bool DribbleTargetIsVisibleHome9
		{ get => _dribbleTargetIsVisibleHome9;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome9, value: value); }

		public bool DribbleTargetIsVisibleHome10
		{ get => _dribbleTargetIsVisibleHome10;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome10, value: value); }

		public bool DribbleTargetIsVisibleHome11
		{ get => _dribbleTargetIsVisibleHome11;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleHome11, value: value); }

		/// <summary>
		/// Away visibility flags. They are written in the same pass as DribbleTargetAway1 to
		/// DribbleTargetAway11 and from the same condition, so a visible flag always comes with a
		/// non-empty name.
		/// </summary>
		public bool DribbleTargetIsVisibleAway1
		{ get => _dribbleTargetIsVisibleAway1;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway1, value: value); }

		public bool DribbleTargetIsVisibleAway2
		{ get => _dribbleTargetIsVisibleAway2;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway2, value: value); }

		public bool DribbleTargetIsVisibleAway3
		{ get => _dribbleTargetIsVisibleAway3;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway3, value: value); }

		public bool DribbleTargetIsVisibleAway4
		{ get => _dribbleTargetIsVisibleAway4;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway4, value: value); }

		public bool DribbleTargetIsVisibleAway5
		{ get => _dribbleTargetIsVisibleAway5;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway5, value: value); }

		public bool DribbleTargetIsVisibleAway6
		{ get => _dribbleTargetIsVisibleAway6;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway6, value: value); }

		public bool DribbleTargetIsVisibleAway7
		{ get => _dribbleTargetIsVisibleAway7;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway7, value: value); }

		public bool DribbleTargetIsVisibleAway8
		{ get => _dribbleTargetIsVisibleAway8;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway8, value: value); }

		public bool DribbleTargetIsVisibleAway9
		{ get => _dribbleTargetIsVisibleAway9;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway9, value: value); }

		public bool DribbleTargetIsVisibleAway10
		{ get => _dribbleTargetIsVisibleAway10;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway10, value: value); }

		public bool DribbleTargetIsVisibleAway11
		{ get => _dribbleTargetIsVisibleAway11;
		  set => SetProperty(backingStore: ref _dribbleTargetIsVisibleAway11, value: value); }
		#endregion

		#region DribbleTarget
		/// <summary>
		/// Home dribble target names. GetPlayerDribbleTargetPropName(true, 8) builds
		/// "DribbleTargetHome8". Each name is written just before the visibility flag for the same
		/// slot.
		/// </summary>
		public string DribbleTargetHome1
		{ get => _dribbleTargetHome1;
		  set => SetProperty(backingStore: ref _dribbleTargetHome1, value: value); }

		public string DribbleTargetHome2
		{ get => _dribbleTargetHome2;
		  set => SetProperty(backingStore: ref _dribbleTargetHome2, value: value); }

		public string DribbleTargetHome3
		{ get => _dribbleTargetHome3;
		  set => SetProperty(backingStore: ref _dribbleTargetHome3, value: value); }

		public string DribbleTargetHome4
		{ get => _dribbleTargetHome4;
		  set => SetProperty(backingStore: ref _dribbleTargetHome4, value: value); }

		public string DribbleTargetHome5
		{ get => _dribbleTargetHome5;
		  set => SetProperty(backingStore: ref _dribbleTargetHome5, value: value); }

		public string DribbleTargetHome6
		{ get => _dribbleTargetHome6;
		  set => SetProperty(backingStore: ref _dribbleTargetHome6, value: value); }

		public string DribbleTargetHome7
		{ get => _dribbleTargetHome7;
		  set => SetProperty(backingStore: ref _dribbleTargetHome7, value: value); }

		public string DribbleTargetHome8
		{ get => _dribbleTargetHome8;
		  set => SetProperty(backingStore: ref _dribbleTargetHome8, value: value); }

		public string DribbleTargetHome9
		{ get => _dribbleTargetHome9;
		  set => SetProperty(backingStore: ref _dribbleTargetHome9, value: value); }

		public string DribbleTargetHome10
		{ get => _dribbleTargetHome10;
		  set => SetProperty(backingStore: ref _dribbleTargetHome10, value: value); }

		public string DribbleTargetHome11
		{ get => _dribbleTargetHome11;
		  set => SetProperty(backingStore: ref _dribbleTargetHome11, value: value); }

		/// <summary>
		/// Away dribble target names. They stay empty unless the away ball holder is dribbling and
		/// a home target player was found.
		/// </summary>
		public string DribbleTargetAway1
		{ get => _dribbleTargetAway1;
		  set => SetProperty(backingStore: ref _dribbleTargetAway1, value: value); }

		public string DribbleTargetAway2
		{ get => _dribbleTargetAway2;
		  set => SetProperty(backingStore: ref _dribbleTargetAway2, value: value); }

		public string DribbleTargetAway3
		{ get => _dribbleTargetAway3;
		  set => SetProperty(backingStore: ref _dribbleTargetAway3, value: value); }

		public string DribbleTargetAway4
		{ get => _dribbleTargetAway4;
		  set => SetProperty(backingStore: ref _dribbleTargetAway4, value: value); }

		public string DribbleTargetAway5
		{ get => _dribbleTargetAway5;
		  set => SetProperty(backingStore: ref _dribbleTargetAway5, value: value); }

		public string DribbleTargetAway6
		{ get => _dribbleTargetAway6;
		  set => SetProperty(backingStore: ref _dribbleTargetAway6, value: value); }

		public string DribbleTargetAway7
		{ get => _dribbleTargetAway7;
		  set => SetProperty(backingStore: ref _dribbleTargetAway7, value: value); }

		public string DribbleTargetAway8
		{ get => _dribbleTargetAway8;
		  set => SetProperty(backingStore: ref _dribbleTargetAway8, value: value); }

		public string DribbleTargetAway9
		{ get => _dribbleTargetAway9;
		  set => SetProperty(backingStore: ref _dribbleTargetAway9, value: value); }

		public string DribbleTargetAway10
		{ get => _dribbleTargetAway10;
		  set => SetProperty(backingStore: ref _dribbleTargetAway10, value: value); }

		public string DribbleTargetAway11
		{ get => _dribbleTargetAway11;
		  set => SetProperty(backingStore: ref _dribbleTargetAway11, value: value); }
		#endregion

		#region PositionName
		/// <summary>
		/// Home position labels. GetPlayerPositionPropName(true, 2) builds "PositionNameHome2".
		/// They are written together with the home names on every home possession update.
		/// </summary>
		public string PositionNameHome1
		{ get => _positionNameHome1;
		  set => SetProperty(backingStore: ref _positionNameHome1, value: value); }

		public string PositionNameHome2
		{ get => _positionNameHome2;
		  set => SetProperty(backingStore: ref _positionNameHome2, value: value); }

		public string PositionNameHome3
		{ get => _positionNameHome3;
		  set => SetProperty(backingStore: ref _positionNameHome3, value: value); }

		public string PositionNameHome4
		{ get => _positionNameHome4;
		  set => SetProperty(backingStore: ref _positionNameHome4, value: value); }

		public string PositionNameHome5
		{ get => _positionNameHome5;
		  set => SetProperty(backingStore: ref _positionNameHome5, value: value); }

		public string PositionNameHome6
		{ get => _positionNameHome6;
		  set => SetProperty(backingStore: ref _positionNameHome6, value: value); }

		public string PositionNameHome7
		{ get => _positionNameHome7;
		  set => SetProperty(backingStore: ref _positionNameHome7, value: value); }

		public string PositionNameHome8
		{ get => _positionNameHome8;
		  set => SetProperty(backingStore: ref _positionNameHome8, value: value); }

		public string PositionNameHome9
		{ get => _positionNameHome9;
		  set => SetProperty(backingStore: ref _positionNameHome9, value: value); }

		public string PositionNameHome10
		{ get => _positionNameHome10;
		  set => SetProperty(backingStore: ref _positionNameHome10, value: value); }

		public string PositionNameHome11
		{ get => _positionNameHome11;
		  set => SetProperty(backingStore: ref _positionNameHome11, value: value); }

		/// <summary>
		/// Away position labels, refreshed only when SetTeamWithPossession runs for the away side.
		/// </summary>
		public string PositionNameAway1
		{ get => _positionNameAway1;
		  set => SetProperty(backingStore: ref _positionNameAway1, value: value); }

		public string PositionNameAway2
		{ get => _positionNameAway2;
		  set => SetProperty(backingStore: ref _positionNameAway2, value: value); }

		public string PositionNameAway3
		{ get => _positionNameAway3;
		  set => SetProperty(backingStore: ref _positionNameAway3, value: value); }

		public string PositionNameAway4
		{ get => _positionNameAway4;
		  set => SetProperty(backingStore: ref _positionNameAway4, value: value); }

		public string PositionNameAway5
		{ get => _positionNameAway5;
		  set => SetProperty(backingStore: ref _positionNameAway5, value: value); }

		public string PositionNameAway6
		{ get => _positionNameAway6;
		  set => SetProperty(backingStore: ref _positionNameAway6, value: value); }

		public string PositionNameAway7
		{ get => _positionNameAway7;
		  set => SetProperty(backingStore: ref _positionNameAway7, value: value); }

		public string PositionNameAway8
		{ get => _positionNameAway8;
		  set => SetProperty(backingStore: ref _positionNameAway8, value: value); }

		public string PositionNameAway9
		{ get => _positionNameAway9;
		  set => SetProperty(backingStore: ref _positionNameAway9, value: value); }

		public string PositionNameAway10
		{ get => _positionNameAway10;
		  set => SetProperty(backingStore: ref _positionNameAway10, value: value); }

		public string PositionNameAway11
		{ get => _positionNameAway11;
		  set => SetProperty(backingStore: ref _positionNameAway11, value: value); }
		#endregion

		#region BackgroundColor
		/// <summary>
		/// Home background colours. GetBackgroundColorPropName(true, 9) builds
		/// "BackgroundColorHome9". Slot 1 is written on every call to SetActivePlayerAndTarget,
		/// whichever side is passed. Slots 2 to 11 are written only when the home side is passed.
		/// </summary>
		public Color BackgroundColorHome1
		{ get => _backgroundColorHome1;
		  set => SetProperty(backingStore: ref _backgroundColorHome1, value: value); }

		public Color BackgroundColorHome2
		{ get => _backgroundColorHome2;
		  set => SetProperty(backingStore: ref _backgroundColorHome2, value: value); }

		public Color BackgroundColorHome3
		{ get => _backgroundColorHome3;
		  set => SetProperty(backingStore: ref _backgroundColorHome3, value: value); }

		public Color BackgroundColorHome4
		{ get => _backgroundColorHome4;
		  set => SetProperty(backingStore: ref _backgroundColorHome4, value: value); }

		public Color BackgroundColorHome5
		{ get => _backgroundColorHome5;
		  set => SetProperty(backingStore: ref _backgroundColorHome5, value: value); }

		public Color BackgroundColorHome6
		{ get => _backgroundColorHome6;
		  set => SetProperty(backingStore: ref _backgroundColorHome6, value: value); }

		public Color BackgroundColorHome7
		{ get => _backgroundColorHome7;
		  set => SetProperty(backingStore: ref _backgroundColorHome7, value: value); }

		public Color BackgroundColorHome8
		{ get => _backgroundColorHome8;
		  set => SetProperty(backingStore: ref _backgroundColorHome8, value: value); }

		public Color BackgroundColorHome9
		{ get => _backgroundColorHome9;
		  set => SetProperty(backingStore: ref _backgroundColorHome9, value: value); }

		public Color BackgroundColorHome10
		{ get => _backgroundColorHome10;
		  set => SetProperty(backingStore: ref _backgroundColorHome10, value: value); }

		public Color BackgroundColorHome11
		{ get => _backgroundColorHome11;
		  set => SetProperty(backingStore: ref _backgroundColorHome11, value: value); }

		/// <summary>
		/// Away background colours. Slot 1 follows the same every-call rule as the home goalkeeper
		/// frame. Slots 2 to 11 change only on away updates.
		/// </summary>
		public Color BackgroundColorAway1
		{ get => _backgroundColorAway1;
		  set => SetProperty(backingStore: ref _backgroundColorAway1, value: value); }

		public Color BackgroundColorAway2
		{ get => _backgroundColorAway2;
		  set => SetProperty(backingStore: ref _backgroundColorAway2, value: value); }

		public Color BackgroundColorAway3
		{ get => _backgroundColorAway3;
		  set => SetProperty(backingStore: ref _backgroundColorAway3, value: value); }

		public Color BackgroundColorAway4
		{ get => _backgroundColorAway4;
		  set => SetProperty(backingStore: ref _backgroundColorAway4, value: value); }

		public Color BackgroundColorAway5
		{ get => _backgroundColorAway5;
		  set => SetProperty(backingStore: ref _backgroundColorAway5, value: value); }

		public Color BackgroundColorAway6
		{ get => _backgroundColorAway6;
		  set => SetProperty(backingStore: ref _backgroundColorAway6, value: value); }

		public Color BackgroundColorAway7
		{ get => _backgroundColorAway7;
		  set => SetProperty(backingStore: ref _backgroundColorAway7, value: value); }

		public Color BackgroundColorAway8
		{ get => _backgroundColorAway8;
		  set => SetProperty(backingStore: ref _backgroundColorAway8, value: value); }

		public Color BackgroundColorAway9
		{ get => _backgroundColorAway9;
		  set => SetProperty(backingStore: ref _backgroundColorAway9, value: value); }

		public Color BackgroundColorAway10
		{ get => _backgroundColorAway10;
		  set => SetProperty(backingStore: ref _backgroundColorAway10, value: value); }

		public Color BackgroundColorAway11
		{ get => _backgroundColorAway11;
		  set => SetProperty(backingStore: ref _backgroundColorAway11, value: value); }
		#endregion
	}
}
