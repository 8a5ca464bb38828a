/*
 * Holds the bindable state of one roster grid row: shirt, role, player name, star, misc info,
 * rating, performance, energy and vitality, most with both a text and a color. Every value except
 * ShirtNumber and PlayerGuid is stored through SetProperty. The flags come in pairs such as
 * HasPlayer and HasNoPlayer: FillEntry sets each pair to opposite values, and ClearEntry sets both
 * to false.
 */
using System;
using Sidelines.App.DisplayManager.Base;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Roster
{
    public class DmPlayerEntry : ElroFenGridItemEntry
    {
        // The shirt of the row (1-18), or 0 for a row of a player without a line-up shirt
        public byte ShirtNumber { get; set; }

        /// <summary>
        /// Guid.Empty means no player, and star toggling and player clicks ignore such rows.
        /// </summary>
        public Guid PlayerGuid { get; set; }

        /// <summary>
        /// Overrides the base flag. False marks a cleared row, which is skipped when shirt colors
        /// are redrawn.
        /// </summary>
        private bool _hasData;
        public override bool HasData
        {
            get => _hasData;
            set => SetProperty(ref _hasData, value);
        }

        /// <summary>
        /// Two digits for shirts, such as "07", and "-" for rows without a shirt.
        /// </summary>
        private string _shirtNumberText;
        public string ShirtNumberText
        {
            get => _shirtNumberText;
            set => SetProperty(ref _shirtNumberText, value);
        }

        private Color _shirtColor;
        public Color ShirtColor
        {
            get => _shirtColor;
            set => SetProperty(ref _shirtColor, value);
        }

        private bool _isAssignableShirtNumber;
        public bool IsAssignableShirtNumber
        {
            get => _isAssignableShirtNumber;
            set => SetProperty(ref _isAssignableShirtNumber, value);
        }

        /// <summary>
        /// The opposite of IsAssignableShirtNumber on filled rows; both are false on a cleared row.
        /// </summary>
        private bool _notAssignableShirtNumber;
        public bool NotAssignableShirtNumber
        {
            get => _notAssignableShirtNumber;
            set => SetProperty(ref _notAssignableShirtNumber, value);
        }

        private string _roleName;
        public string RoleName
        {
            get => _roleName;
            set => SetProperty(ref _roleName, value);
        }

        private Color _roleColor;
        public Color RoleColor
        {
            get => _roleColor;
            set => SetProperty(ref _roleColor, value);
        }

        /// <summary>
        /// LinkColor for a favorite player, light gray otherwise.
        /// </summary>
        private Color _starColor;
        public Color StarColor
        {
            get => _starColor;
            set => SetProperty(ref _starColor, value);
        }

        private bool _showStar;
        public bool ShowStar
        {
            get => _showStar;
            set => SetProperty(ref _showStar, value);
        }

        private Color _nameColor;
        public Color NameColor
        {
            get => _nameColor;
            set => SetProperty(ref _nameColor, value);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _hasPlayer;
        public bool HasPlayer
        {
            get => _hasPlayer;
            set => SetProperty(ref _hasPlayer, value);
        }

        private bool _hasNoPlayer;
        public bool HasNoPlayer
        {
            get => _hasNoPlayer;
            set => SetProperty(ref _hasNoPlayer, value);
        }

        /// <summary>
        /// The joined captain, set piece, injury, ban and sale markers; HasPlayerWithMiscText tells
        /// whether there is any part.
        /// </summary>
        private FormattedString _miscInfoText;
        public FormattedString MiscInfoText
        {
            get => _miscInfoText;
            set => SetProperty(ref _miscInfoText, value);
        }

        private bool _hasPlayerWithMiscText;
        public bool HasPlayerWithMiscText
        {
            get => _hasPlayerWithMiscText;
            set => SetProperty(ref _hasPlayerWithMiscText, value);
        }

        private string _ratingText;
        public string RatingText
        {
            get => _ratingText;
            set => SetProperty(ref _ratingText, value);
        }

        /// <summary>
        /// The average match rating with one decimal, or "-" when there is none.
        /// </summary>
        private string _perfText;
        public string PerfText
        {
            get => _perfText;
            set => SetProperty(ref _perfText, value);
        }

        private Color _perfColor;
        public Color PerfColor
        {
            get => _perfColor;
            set => SetProperty(ref _perfColor, value);
        }

        /// <summary>
        /// Energy from skill index 8, colored by the thresholds in GetEnergyOrVitalityColor.
        /// </summary>
        private string _energyText;
        public string EnergyText
        {
            get => _energyText;
            set => SetProperty(ref _energyText, value);
        }

        private Color _energyColor;
        public Color EnergyColor
        {
            get => _energyColor;
            set => SetProperty(ref _energyColor, value);
        }

        /// <summary>
        /// Vitality from skill index 9, colored by the same thresholds as energy.
        /// </summary>
        private string _vitalityText;
        public string VitalityText
        {
            get => _vitalityText;
            set => SetProperty(ref _vitalityText, value);
        }

        private Color _vitalityColor;
        public Color VitalityColor
        {
            get => _vitalityColor;
            set => SetProperty(ref _vitalityColor, value);
        }
    }
}
