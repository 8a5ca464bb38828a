/*
 * Holds a weight setup for each of four positions, with weights for seven skills. It computes a
 * player's custom rating as a weighted sum of those skills and fills bindable texts for a settings
 * page with an example player card. Club-info and pause events decide whether custom ratings are
 * in use. Setups arrive as JSON through OnUpdatedCustomRatingJsonReceived and are stored per
 * position. LoadDataForPosition picks the player, position and setup that the texts read. Slider
 * moves edit the selected setup in place, and SliderSettledAsync saves it and swaps in the
 * server's returned version. A setup must be received or selected before any slider call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.ViewModels;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Global
{
    /// <summary>
    /// Reads from Data, Pref, Api, Toolkit and Styling. Its bindable properties write through
    /// SetProperty, inherited from DmBase.
    /// </summary>
    public class DmCustomRating : DmBase
    {
        #region Local fields
        
        /// <summary>
        /// The position in use on the settings page, from 1 (keeper) to 4 (attacker). It stays 0
        /// until LoadDataForPosition succeeds, and SliderSettledAsync sends this value with the
        /// setup.
        /// </summary>
        private byte _selectedPos;
        /// <summary>
        /// The player shown on the example card. While it is null, UpdateExample leaves every card
        /// text unchanged.
        /// </summary>
        private PlayerVm _selectedPlayer;
        /// <summary>
        /// Points at the same object as one of the four per-position setups below, not a copy.
        /// Slider edits therefore change that position's stored setup directly. It is null when no
        /// setup has been received for the position.
        /// </summary>
        private CustomRatingSetupVm _selectedSetup;
        /// <summary>
        /// These stay null until OnUpdatedCustomRatingJsonReceived stores a setup for their
        /// position id (1 to 4). A null setup yields weight 0 for every skill, so that position's
        /// custom rating is 0.
        /// </summary>
        private CustomRatingSetupVm _localSetupGk;
        private CustomRatingSetupVm _localSetupDef;
        private CustomRatingSetupVm _localSetupMid;
        private CustomRatingSetupVm _localSetupAtt;

        #endregion

        #region Bindable fields
        
        private bool _hasPremium;
        private bool _isUsingCustomRating;
        private bool _shouldShowCustomRatingIsPausedLabel;
        private bool _shouldShowRequiresPremiumLabel;
        
        private string _playerName;
        private string _currentPlayerPositionNameLabel;
        private string _playerCustomRatingText;
        private string _playerDefaultRatingText;
        
        private string _playerTacklingValueText;
        private string _playerPassingValueText;
        private string _playerDribblingValueText;
        private string _playerShootingValueText;
        private string _playerStrengthValueText;
        private string _playerPlaymakerValueText;
        private string _playerIntuitionValueText;
        
        private string _playerTacklingContributionToCustomRating;
        private string _playerPassingContributionToCustomRating;
        private string _playerDribblingContributionToCustomRating;
        private string _playerShootingContributionToCustomRating;
        private string _playerStrengthContributionToCustomRating;
        private string _playerPlaymakerContributionToCustomRating;
        private string _playerIntuitionContributionToCustomRating;

        private string _weightTextTackling;
        private string _weightTextPassing;
        private string _weightTextDribbling;
        private string _weightTextShooting;
        private string _weightTextStrength;
        private string _weightTextPlaymaker;
        private string _weightTextIntuition;

        private string _importanceLabelText;
        private Color _posGkColor;
        private Color _posDefColor;
        private Color _posMidColor;
        private Color _posAttColor;

        #endregion


        /// <summary>
        /// Subscribes at construction, so later club-info and pause changes recompute the premium
        /// and custom-rating flags.
        /// </summary>
        public DmCustomRating()
        {
            Data.OnClubInfoChanged += (sender, args) =>
            {
                OnClubInfoChanged();
            };

            Pref.OnToggleCustomRatingPaused += (sender, args) =>
            {
                OnCustomRatingDependenciesChanged();
            };
        }


        /// <summary>
        /// Guards only the premium and custom-rating flag updates. Selection, texts and setups are
        /// changed without it.
        /// </summary>
        private readonly object _lock = new object();
        
        #region Trigger logic

        private void OnClubInfoChanged()
        {
            lock (_lock)
            {
                // Until club info with a manager name is present, the premium flags keep their
                // previous values. The pause-based flags are then recomputed as well.
                if (string.IsNullOrEmpty(Data?.ClubInfo?.ManagerName))
                {
                    // We don't have the current data so skip
                    return;
                }

                // Sets HasPremium from the club's premium-until ticks, checked by Toolkit against
                // server time. The requires-premium label is always its inverse.
                HasPremium = Toolkit.IsServerTimeUtcProbablyInTheFuture(Data.ClubInfo.IsPremiumUntilUtcTicks, 5);
                ShouldShowRequiresPremiumLabel = !HasPremium;
            }

            // Called after the lock is released, so the two flags below are derived from the
            // HasPremium value just set.
            OnCustomRatingDependenciesChanged();
        }

        private void OnCustomRatingDependenciesChanged()
        {
            lock (_lock)
            {
                // With premium and not paused, custom ratings are used and the paused label is
                // hidden. With premium and paused, the label shows and defaults apply. Without
                // premium, both are false.
                IsUsingCustomRating = HasPremium && !Pref.IsCustomRatingPaused;
                ShouldShowCustomRatingIsPausedLabel = HasPremium && Pref.IsCustomRatingPaused;
            }
        }

        /// <summary>
        /// Replaces a position's setup with one parsed from JSON, either sent by the server after a
        /// save or loaded at startup.
        /// </summary>
        public void OnUpdatedCustomRatingJsonReceived(byte positionId, string json)
        {
            // When parsing fails, the result is an empty setup, not null, so all its weights read
            // as 0.
            var setup = BuildSetupFromJson(json);

            // Ids outside 1 to 4 are parsed but stored nowhere.
            if (positionId == 1) _localSetupGk = setup;
            else if (positionId == 2) _localSetupDef = setup;
            else if (positionId == 3) _localSetupMid = setup;
            else if (positionId == 4) _localSetupAtt = setup;

            // Re-points the selection to the position just received, even if the page currently
            // shows another one. This also moves it to the new object, so edits to the old one no
            // longer count. An unknown id makes the selection null.
            _selectedSetup = GetSetupForPositionId(positionId);
        }
        
        #endregion
        
        /// <summary>
        /// Switches the page to a position. An explicit customPlayer wins; otherwise the first
        /// listed player assigned to that position is used. With no such player, nothing changes
        /// and the previous selection stays. playerListCopy must be non-null unless customPlayer is
        /// given.
        /// </summary>
        public void LoadDataForPosition(byte positionId, List<PlayerVm> playerListCopy, PlayerVm customPlayer = null)
        {
            // Select custom player, or player from clubinfo playerlist with an assigned position of the current position.
            var selected = customPlayer ?? playerListCopy.FirstOrDefault(p => p.PositionId == positionId);
            if (selected == null) return;            

            _selectedPlayer = selected;
            _selectedPos = positionId;
            // Must be set before UpdateWeightTexts and UpdateExample below, since both read the
            // selected setup.
            _selectedSetup = GetSetupForPositionId(positionId);
            
            // Highlights the chosen position's tab in green and shows the other three in the link
            // color.
            PosGkColor =  positionId == 1 ? Styling.ColorGreen : Styling.LinkColor;
            PosDefColor = positionId == 2 ? Styling.ColorGreen : Styling.LinkColor;
            PosMidColor = positionId == 3 ? Styling.ColorGreen : Styling.LinkColor;
            PosAttColor = positionId == 4 ? Styling.ColorGreen : Styling.LinkColor;

            // An id outside 1 to 4 still loads, but the label reads "???" and the weights all read
            // 0.
            var posText = positionId switch
            {
                1 => "keepers",
                2 => "defenders",
                3 => "midfielders",
                4 => "attackers",
                _ => "???"
            };

            ImportanceLabelText = "Select the importance of each skill for " + posText;
            UpdateWeightTexts();
            UpdateExample();
        }

        private CustomRatingSetupVm GetSetupForPositionId(byte positionId)
        {
            return positionId switch
            {
                1 => _localSetupGk,
                2 => _localSetupDef,
                3 => _localSetupMid,
                4 => _localSetupAtt,
                _ => null
            };
        }

        /// <summary>
        /// Always returns a setup with an entries list on parse failure, so
        /// AlterLocalSetupAndReturnIsDifferent can add entries to it.
        /// </summary>
        private CustomRatingSetupVm BuildSetupFromJson(string json)
        {
            if (!JsonTools.TryFromJson(json, out CustomRatingSetupVm deserialized))
            {
                deserialized = new CustomRatingSetupVm()
                {
                    Entries = new List<CustomRatingEntry>()
                };
            }

            return deserialized;
        }

        /// <summary>
        /// The setup is local (unsaved) until it is sent to the server and
        /// a new version is retrieved.
        /// </summary>
        private bool AlterLocalSetupAndReturnIsDifferent(byte skillId, byte newValue)
        {
            // Changes the shared setup object in place and requires a non-null selected setup. A
            // skill with no entry yet gets one. When duplicates exist, only the first matching
            // entry is changed, and lookups read that same one.
            var entry = _selectedSetup.Entries.FirstOrDefault(e => e.SkillId == skillId);
            if (entry == null)
            {
                entry = new CustomRatingEntry {SkillId = skillId};
                _selectedSetup.Entries.Add(entry);
            }
            // Reports whether the weight really changed, for example stored 40 and new 40 gives
            // false. The caller then skips refreshing the texts.
            var isDifferent = !(newValue == entry.WeightPercent);
            entry.WeightPercent = newValue;
            return isDifferent;
        }
        
        public Task SliderChangedAsync(byte skillId, ValueChangedEventArgs args)
        {
            // The slider value is bounded to 0 to 100 before the byte cast, which drops any
            // fraction.
            byte newValue = (byte)args.NewValue.AtLeast(0).AtMost(100);
            
            // Only edits the local setup. Nothing is sent until SliderSettledAsync runs, and the
            // work is synchronous, so the returned task is already complete.
            if (AlterLocalSetupAndReturnIsDifferent(skillId, newValue))
            {
                UpdateWeightTexts();
                UpdateExample();
            }

            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Saves the setup, including sending a JSON object with it.
        /// </summary>
        public async Task<bool> SliderSettledAsync()
        {
            // Sends the selected setup for the selected position. Both must come from an earlier
            // LoadDataForPosition or OnUpdatedCustomRatingJsonReceived.
            var response = await Api.SaveCustomRatingSetup(_selectedSetup, _selectedPos);

            if (response.ResultCode == Sidelines.Shared.ResultCode.Success)
            {
                // Replaces the local setup with the server's version and re-points the selection
                // to it, then refreshes the card. The weight texts are not refreshed here. On
                // failure, local edits stay in place and false is returned.
                OnUpdatedCustomRatingJsonReceived(_selectedPos, response.Json);
                UpdateExample();
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Skill ids 1 to 7 map to tackling, passing, dribbling, shooting, strength, playmaker and
        /// intuition, the same order used everywhere in this class. A weight of 40 shows as "40%",
        /// and a missing entry shows as "0%".
        /// </summary>
        private void UpdateWeightTexts()
        {
            WeightTextTackling = GetWeightPctInSelectedPosition(skillId: 1) + "%";
            WeightTextPassing = GetWeightPctInSelectedPosition(skillId: 2) + "%";
            WeightTextDribbling = GetWeightPctInSelectedPosition(skillId: 3) + "%";
            WeightTextShooting = GetWeightPctInSelectedPosition(skillId: 4) + "%";
            WeightTextStrength = GetWeightPctInSelectedPosition(skillId: 5) + "%";
            WeightTextPlaymaker = GetWeightPctInSelectedPosition(skillId: 6) + "%";
            WeightTextIntuition = GetWeightPctInSelectedPosition(skillId: 7) + "%";
        }
        
        /// <summary>
        /// This renders the skill values and CR number in the example player card.
        /// Very useful to see the idea.
        /// </summary>
        public void UpdateExample()
        {
            // Without a selected player, every card text keeps its last value.
            if (_selectedPlayer == null) return;

            PlayerName = _selectedPlayer.FullName;

            // Position
            CurrentPlayerPositionNameLabel = _selectedPos switch
            {
                1 => "Gk",
                2 => "Def",
                3 => "Mid",
                4 => "Att",
                _ => string.Empty
            };

            PlayerDefaultRatingText = _selectedPlayer.Rating.NiceNumber();
            
            // Uses the player's own PositionId, not _selectedPos. For a player taken from the list
            // they match; a customPlayer from another position is rated with that position's
            // setup.
            PlayerCustomRatingText = CalcCustomRating(_selectedPlayer, _selectedPlayer.PositionId).NiceNumber();

            // Skills is indexed by skill id 1 to 7, so it must hold entries for all seven ids.
            PlayerTacklingValueText = _selectedPlayer.Skills[1].ShortNum(decimals: 1);
            // Contribution is skill times weight percent, for example skill 80 at weight 50 gives
            // 0.01 * 80 * 50 = 40. The weights come from the selected setup, and neither
            // normalization nor mastery is applied. When either preference is on, the seven
            // contributions can add up to something other than the custom rating shown.
            PlayerTacklingContributionToCustomRating = (0.01 * _selectedPlayer.Skills[1] * GetWeightPctInSelectedPosition(skillId: 1)).ToInt().ShortNum(decimals: 1);
            
            PlayerPassingValueText = _selectedPlayer.Skills[2].ShortNum(decimals: 1);
            PlayerPassingContributionToCustomRating = (0.01 * _selectedPlayer.Skills[2] * GetWeightPctInSelectedPosition(skillId: 2)).ToInt().ShortNum(decimals: 1);
            
            PlayerDribblingValueText = _selectedPlayer.Skills[3].ShortNum(decimals: 1);
            PlayerDribblingContributionToCustomRating = (0.01 * _selectedPlayer.Skills[3] * GetWeightPctInSelectedPosition(skillId: 3)).ToInt().ShortNum(decimals: 1);
            
            PlayerShootingValueText = _selectedPlayer.Skills[4].ShortNum(decimals: 1);
            PlayerShootingContributionToCustomRating = (0.01 * _selectedPlayer.Skills[4] * GetWeightPctInSelectedPosition(skillId: 4)).ToInt().ShortNum(decimals: 1);
            
            PlayerStrengthValueText = _selectedPlayer.Skills[5].ShortNum(decimals: 1);
            PlayerStrengthContributionToCustomRating = (0.01 * _selectedPlayer.Skills[5] * GetWeightPctInSelectedPosition(skillId: 5)).ToInt().ShortNum(decimals: 1);
            
            PlayerPlaymakerValueText = _selectedPlayer.Skills[6].ShortNum(decimals: 1);
            PlayerPlaymakerContributionToCustomRating = (0.01 * _selectedPlayer.Skills[6] * GetWeightPctInSelectedPosition(skillId: 6)).ToInt().ShortNum(decimals: 1);
            
            PlayerIntuitionValueText = _selectedPlayer.Skills[7].ShortNum(decimals: 1);
            PlayerIntuitionContributionToCustomRating = (0.01 * _selectedPlayer.Skills[7] * GetWeightPctInSelectedPosition(skillId: 7)).ToInt().ShortNum(decimals: 1);
        }


        #region private/public methods for calcing (and returning) CR number(s)

        /// <summary>
        /// Gives 0 for null. Otherwise it returns the custom rating for the player's own position
        /// while custom ratings are in use, and the player's default Rating when they are not.
        /// </summary>
        public int CustomRatingOrDefault(IBasicPlayerVm player)
        {
            return player == null
                ? 0
                : IsUsingCustomRating
                    ? CalcCustomRating(player, player.PositionId)
                    : player.Rating;
        }

        /// <summary>
        /// Computes all four positions whatever IsUsingCustomRating is. A null player gives (0, 0,
        /// 0, 0).
        /// </summary>
        public (int gk, int def, int mid, int att) GetCustomRatings(IBasicPlayerVm player)
        {
            return (
                CalcCustomRating(player, 1), 
                CalcCustomRating(player, 2), 
                CalcCustomRating(player, 3), 
                CalcCustomRating(player, 4));
        }

        private int CalcCustomRating(IBasicPlayerVm player, byte positionId)
        {
            // Returns 0 for a null player or a position outside 1 to 4, before any setup is read.
            if (player == null || positionId < 1 || positionId > 4) return 0;
            
            // use setup for the position
            var setup = GetSetupForPositionId(positionId);

            // Weights are percents scaled to fractions. Example: tackling 50 and passing 50, all
            // others 0, with skills 80 and 60, gives weightedsum 0.5 * 80 + 0.5 * 60 = 70 and
            // totalWeight 1.0.
            double weightedsum = 0;
            double totalWeight = 0;

            for (byte skillId = 1; skillId <= 7; skillId++)
            {
                double weight = 0.01 * GetWeightPct(skillId, setup);
                totalWeight += weight;
                weightedsum += weight * player.Skills[skillId];
            }

            // Normalizing divides by the summed weights, so weights of 100 and 100 on skills 80
            // and 60 give 140 / 2.0 = 70 instead of 140. With every weight 0, this step and the
            // mastery step are skipped and the result is 0.
            if (totalWeight > 0 && Pref.CustomRatingNormalize)
            {
                weightedsum /= totalWeight;
            }

            if (totalWeight > 0 && Pref.CustomRatingWeightByMastery)
            {
                // Scales by the player's mastery percent in the role, so 70 with a mastery of 50
                // becomes 35. This runs after normalization when both preferences are on.
                weightedsum *= 0.01 * GetMasteryPctInRole(player, positionId);
            }

            return weightedsum.ToInt();
        }

        private double GetMasteryPctInRole(IBasicPlayerVm player, byte positionId)
        {
            // Any id other than 1 to 3 falls to AttPct. CalcCustomRating only calls this with ids
            // 1 to 4.
            return positionId switch
            {
                1 => player.GkPct,
                2 => player.DefPct,
                3 => player.MidPct,
                _ => player.AttPct
            };
        }
        
        #endregion


        #region Raw data returns

        private double GetWeightPct(byte skillId, CustomRatingSetupVm setup)
        {
            // Returns 0 when the setup, its entries or the skill's entry is missing, so a position
            // with no setup counts every skill at weight 0.
            return setup?.Entries?.FirstOrDefault(e => e.SkillId == skillId)?.WeightPercent ?? 0;
        }

        /// <summary>
        /// Reads the setup currently selected on the page, which may be null before any setup is
        /// loaded.
        /// </summary>
        public double GetWeightPctInSelectedPosition(byte skillId)
        {
            return GetWeightPct(skillId, _selectedSetup);
        }
        
        /// <summary>
        /// Maps a skill id to the name of its weight-text property. Every id other than 1 to 6
        /// falls to the intuition property.
        /// </summary>
        public string GetPropNameForSkillWeightText(byte skillId)
        {
            return skillId switch
            {
                1 => nameof(WeightTextTackling),
                2 => nameof(WeightTextPassing),
                3 => nameof(WeightTextDribbling),
                4 => nameof(WeightTextShooting),
                5 => nameof(WeightTextStrength),
                6 => nameof(WeightTextPlaymaker),
                _ => nameof(WeightTextIntuition)
            };
        }

        /// <summary>
        /// Maps a skill id to its skill-value text property, with the same fallback to intuition
        /// for ids outside 1 to 6.
        /// </summary>
        public string GetPropNameForSkillValue(byte skillId)
        {
            return skillId switch
            {
                1 => nameof(PlayerTacklingValueText),
                2 => nameof(PlayerPassingValueText),
                3 => nameof(PlayerDribblingValueText),
                4 => nameof(PlayerShootingValueText),
                5 => nameof(PlayerStrengthValueText),
                6 => nameof(PlayerPlaymakerValueText),
                _ => nameof(PlayerIntuitionValueText)
            };
        }
        
        /// <summary>
        /// Returns the name of the property holding the portion of the CR score
        /// that the given skill contributes with.
        /// </summary>
        public string GetPropNameCustomRatingForSkillId(byte skillId)
        {
            // Any id other than 1 to 6 maps to the intuition contribution property.
            return skillId switch
            {
                1 => nameof(PlayerTacklingContributionToCustomRating),
                2 => nameof(PlayerPassingContributionToCustomRating),
                3 => nameof(PlayerDribblingContributionToCustomRating),
                4 => nameof(PlayerShootingContributionToCustomRating),
                5 => nameof(PlayerStrengthContributionToCustomRating),
                6 => nameof(PlayerPlaymakerContributionToCustomRating),
                _ => nameof(PlayerIntuitionContributionToCustomRating)
            };
        }
        
        #endregion

        #region Bindable properties

        /// <summary>
        /// Written under _lock from OnClubInfoChanged. ShouldShowRequiresPremiumLabel is always set
        /// right after it, to its inverse.
        /// </summary>
        public bool HasPremium
        {
            get => _hasPremium;
            set => SetProperty(ref _hasPremium, value);
        }

        /// <summary>
        /// True only with premium and custom rating not paused. It decides whether
        /// CustomRatingOrDefault returns the custom rating or the default one.
        /// </summary>
        public bool IsUsingCustomRating
        {
            get => _isUsingCustomRating;
            set => SetProperty(ref _isUsingCustomRating, value);
        }

        public bool ShouldShowCustomRatingIsPausedLabel
        {
            get => _shouldShowCustomRatingIsPausedLabel;
            set => SetProperty(ref _shouldShowCustomRatingIsPausedLabel, value);
        }

        public bool ShouldShowRequiresPremiumLabel
        {
            get => _shouldShowRequiresPremiumLabel;
            set => SetProperty(ref _shouldShowRequiresPremiumLabel, value);
        }

        public string PlayerName
        {
            get => _playerName;
            set => SetProperty(ref _playerName, value);
        }
        
        public string CurrentPlayerPositionNameLabel
        {
            get => _currentPlayerPositionNameLabel;
            set => SetProperty(ref _currentPlayerPositionNameLabel, value);
        }

        public string PlayerCustomRatingText
        {
            get => _playerCustomRatingText;
            set => SetProperty(ref _playerCustomRatingText, value);
        }

        public string PlayerDefaultRatingText
        {
            get => _playerDefaultRatingText;
            set => SetProperty(ref _playerDefaultRatingText, value);
        }

        public string PlayerTacklingValueText
        {
            get => _playerTacklingValueText;
            set => SetProperty(ref _playerTacklingValueText, value);
        }

        public string PlayerPassingValueText
        {
            get => _playerPassingValueText;
            set => SetProperty(ref _playerPassingValueText, value);
        }

        public string PlayerDribblingValueText
        {
            get => _playerDribblingValueText;
            set => SetProperty(ref _playerDribblingValueText, value);
        }

        public string PlayerShootingValueText
        {
            get => _playerShootingValueText;
            set => SetProperty(ref _playerShootingValueText, value);
        }

        public string PlayerStrengthValueText
        {
            get => _playerStrengthValueText;
            set => SetProperty(ref _playerStrengthValueText, value);
        }

        public string PlayerPlaymakerValueText
        {
            get => _playerPlaymakerValueText;
            set => SetProperty(ref _playerPlaymakerValueText, value);
        }

        public string PlayerIntuitionValueText
        {
            get => _playerIntuitionValueText;
            set => SetProperty(ref _playerIntuitionValueText, value);
        }

        public string PlayerTacklingContributionToCustomRating
        {
            get => _playerTacklingContributionToCustomRating;
            set => SetProperty(ref _playerTacklingContributionToCustomRating, value);
        }

        public string PlayerPassingContributionToCustomRating
        {
            get => _playerPassingContributionToCustomRating;
            set => SetProperty(ref _playerPassingContributionToCustomRating, value);
        }

        public string PlayerDribblingContributionToCustomRating
        {
            get => _playerDribblingContributionToCustomRating;
            set => SetProperty(ref _playerDribblingContributionToCustomRating, value);
        }

        public string PlayerShootingContributionToCustomRating
        {
            get => _playerShootingContributionToCustomRating;
            set => SetProperty(ref _playerShootingContributionToCustomRating, value);
        }

        public string PlayerStrengthContributionToCustomRating
        {
            get => _playerStrengthContributionToCustomRating;
            set => SetProperty(ref _playerStrengthContributionToCustomRating, value);
        }

        public string PlayerPlaymakerContributionToCustomRating
        {
            get => _playerPlaymakerContributionToCustomRating;
            set => SetProperty(ref _playerPlaymakerContributionToCustomRating, value);
        }

        public string PlayerIntuitionContributionToCustomRating
        {
            get => _playerIntuitionContributionToCustomRating;
            set => SetProperty(ref _playerIntuitionContributionToCustomRating, value);
        }
        
        public string WeightTextTackling
        {
            get => _weightTextTackling;
            set => SetProperty(ref _weightTextTackling, value);
        }

        public string WeightTextPassing
        {
            get => _weightTextPassing;
            set => SetProperty(ref _weightTextPassing, value);
        }

        public string WeightTextDribbling
        {
            get => _weightTextDribbling;
            set => SetProperty(ref _weightTextDribbling, value);
        }

        public string WeightTextShooting
        {
            get => _weightTextShooting;
            set => SetProperty(ref _weightTextShooting, value);
        }

        public string WeightTextStrength
        {
            get => _weightTextStrength;
            set => SetProperty(ref _weightTextStrength, value);
        }

        public string WeightTextPlaymaker
        {
            get => _weightTextPlaymaker;
            set => SetProperty(ref _weightTextPlaymaker, value);
        }

        public string WeightTextIntuition
        {
            get => _weightTextIntuition;
            set => SetProperty(ref _weightTextIntuition, value);
        }

        public string ImportanceLabelText
        {
            get => _importanceLabelText;
            set => SetProperty(ref _importanceLabelText, value);
        }

        public Color PosGkColor
        {
            get => _posGkColor;
            set => SetProperty(ref _posGkColor, value);
        }

        public Color PosDefColor
        {
            get => _posDefColor;
            set => SetProperty(ref _posDefColor, value);
        }

        public Color PosMidColor
        {
            get => _posMidColor;
            set => SetProperty(ref _posMidColor, value);
        }

        public Color PosAttColor
        {
            get => _posAttColor;
            set => SetProperty(ref _posAttColor, value);
        }

        #endregion //bindable properties
    }
}
