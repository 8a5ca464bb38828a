/*
 * Holds the bindable state of one player row in the by-position grid: the name, the trainable
 * skills with the chosen skill, the available trainers with the chosen trainer, the last
 * training's skill-up text, a happiness colour and two notes. DmPlayersInPosition creates these
 * rows with the parameterless constructor, so every property starts at its default until filled
 * in.
 */
using System;
using System.Collections.Generic;
using Sidelines.App.DisplayManager.Base;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Training
{
    public class DmPlayersInPositionEntry : ElroFenGridItemEntry
    {
        // The player of the row and his saved and draft training setup
        public Guid PlayerGuid { get; set; }

        /// <summary>
        /// Unlike the other properties, Setup is a plain auto-property and does not go through
        /// SetProperty.
        /// </summary>
        public PlayerTrainingSetup Setup { get; set; }

        private bool _hasData;
        /// <summary>
        /// Overrides the base HasData and stores its value through SetProperty like the other
        /// fields.
        /// </summary>
        public override bool HasData
        {
            get => _hasData;
            set => SetProperty(ref _hasData, value);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private List<TrainableSkillIdName> _trainableSkills;
        public List<TrainableSkillIdName> TrainableSkills
        {
            get => _trainableSkills;
            set => SetProperty(ref _trainableSkills, value);
        }

        private TrainableSkillIdName _selectedSkill;
        /// <summary>
        /// Kept apart from TrainableSkills: nothing here checks that the selection is one of the
        /// listed skills, and the same holds for SelectedTrainer and AvailableTrainers.
        /// </summary>
        public TrainableSkillIdName SelectedSkill
        {
            get => _selectedSkill;
            set => SetProperty(ref _selectedSkill, value);
        }

        private List<SkillTrainerIdName> _availableTrainers;
        public List<SkillTrainerIdName> AvailableTrainers
        {
            get => _availableTrainers;
            set => SetProperty(ref _availableTrainers, value);
        }

        private SkillTrainerIdName _selectedTrainer;
        public SkillTrainerIdName SelectedTrainer
        {
            get => _selectedTrainer;
            set => SetProperty(ref _selectedTrainer, value);
        }

        private string _lastTrainingNumSkillupsText;
        public string LastTrainingNumSkillupsText
        {
            get => _lastTrainingNumSkillupsText;
            set => SetProperty(ref _lastTrainingNumSkillupsText, value);
        }

        private Color _trainingHappinessColor;
        public Color TrainingHappinessColor
        {
            get => _trainingHappinessColor;
            set => SetProperty(ref _trainingHappinessColor, value);
        }

        private string _trainingNote;
        public string TrainingNote
        {
            get => _trainingNote;
            set => SetProperty(ref _trainingNote, value);
        }

        private string _extraTrainingNote;
        public string ExtraTrainingNote
        {
            get => _extraTrainingNote;
            set => SetProperty(ref _extraTrainingNote, value);
        }
    }
}
