/*
 * Holds the bindable state of one trainer slot in a grid. It records whether the slot is unlocked
 * and filled, the trainer's title, the expertise, proficient and decent texts, notes, fire button
 * text, current teaching text and the trainer id. Every value is stored through SetProperty. The
 * slot flags come in pairs with opposite meanings, so each state has its own flag to bind to.
 */
using Sidelines.App.DisplayManager.Base;

namespace Sidelines.App.DisplayManager.Training
{
    public class DmMyTrainerEntry : ElroFenGridItemEntry
    {
        /// <summary>
        /// Overrides the base HasData flag with its own stored value.
        /// </summary>
        private bool _hasData;
        public override bool HasData
        {
            get => _hasData;
            set => SetProperty(ref _hasData, value);
        }

        private bool _hasTrainerInSlot;
        public bool HasTrainerInSlot
        {
            get => _hasTrainerInSlot;
            set => SetProperty(ref _hasTrainerInSlot, value);
        }

        /// <summary>
        /// NoTrainerInSlot and NotUnlockedSlot are stored on their own and not computed from
        /// HasTrainerInSlot and HasUnlockedSlot, so whoever fills the entry must set both flags of
        /// each pair.
        /// </summary>
        private bool _noTrainerInSlot;
        public bool NoTrainerInSlot
        {
            get => _noTrainerInSlot;
            set => SetProperty(ref _noTrainerInSlot, value);
        }

        private bool _hasUnlockedSlot;
        public bool HasUnlockedSlot
        {
            get => _hasUnlockedSlot;
            set => SetProperty(ref _hasUnlockedSlot, value);
        }

        private bool _notUnlockedSlot;
        public bool NotUnlockedSlot
        {
            get => _notUnlockedSlot;
            set => SetProperty(ref _notUnlockedSlot, value);
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _expertiseText;
        public string ExpertiseText
        {
            get => _expertiseText;
            set => SetProperty(ref _expertiseText, value);
        }

        private string _proficientText;
        public string ProficientText
        {
            get => _proficientText;
            set => SetProperty(ref _proficientText, value);
        }

        private string _decentText;
        public string DecentText
        {
            get => _decentText;
            set => SetProperty(ref _decentText, value);
        }

        private string _notes;
        public string Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        private string _fireButtonText;
        public string FireButtonText
        {
            get => _fireButtonText;
            set => SetProperty(ref _fireButtonText, value);
        }

        private string _currentlyTeachingText;
        public string CurrentlyTeachingText
        {
            get => _currentlyTeachingText;
            set => SetProperty(ref _currentlyTeachingText, value);
        }

        private short _trainerId;
        public short TrainerId
        {
            get => _trainerId;
            set => SetProperty(ref _trainerId, value);
        }
    }
}
