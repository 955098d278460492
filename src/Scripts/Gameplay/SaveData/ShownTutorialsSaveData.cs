/*
 * Tracks tutorial progress in two dictionaries keyed by tutorial id, one for started and one for
 * shown tutorials. It also keeps a few one-off flags and the UTC time of the last shown tutorial.
 * Enum-typed overloads forward to the int-keyed ones, a missing key reads as false, and mutators
 * notify subscribers through Save.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
    public class ShownTutorialsSaveData : ISaveData
    {
        public DateTime lastShownTutorialTime { get; private set; }
        public bool fastControlsButtonHasClicked { get; private set; }

        public event Action<ISaveData> DataInvalidatedEvent;
        public Dictionary<int, bool> startedTutorials = new Dictionary<int, bool>();
        public Dictionary<int, bool> shownTutorials = new Dictionary<int, bool>();
        public bool shownForOldPlayers { get; private set; }

        public ShownTutorialsSaveData()
        {

        }

        public void SetFastControlsButtonHasClicked()
        {
            fastControlsButtonHasClicked = true;
            Save();
        }

        public bool IsTutorialStarted(TutorialKeys tutorialKey)
        {
            return IsTutorialStarted((int) tutorialKey);
        }

        public bool IsTutorialShown(TutorialKeys tutorialKey)
        {
            return IsTutorialShown((int) tutorialKey);
        }

        public bool IsTutorialStarted(int key)
        {
            return startedTutorials.ContainsKey(key) && startedTutorials[key];
        }

        public bool IsTutorialShown(int key)
        {
            return shownTutorials.ContainsKey(key) && shownTutorials[key];
        }

        /// <summary>
        /// Marks every TutorialKeys value as started and shown with notifications suppressed, then
        /// raises one notification for the whole batch.
        /// </summary>
        public void SetAllTutorialsShown()
        {
            foreach (TutorialKeys key in Enum.GetValues(typeof(TutorialKeys)))
            {
                SetTutorialStarted((int) key, false);
                SetTutorialShown((int) key, false);
            }

            Save();
        }

        /// <summary>
        /// Returns true only when every TutorialKeys value is shown, and false at the first one
        /// that is not.
        /// </summary>
        public bool AreAllTutorialsShown()
        {
            foreach (TutorialKeys key in Enum.GetValues(typeof(TutorialKeys)))
            {
                if (!IsTutorialShown((int) key))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the UTC timestamp on every call, even for a key that is already shown.
        /// </summary>
        public void SetTutorialShown(int key, bool invalidate = true)
        {
            shownTutorials[key] = true;
            lastShownTutorialTime = DateTime.UtcNow;

            if (invalidate)
                Save();
        }

        public void SetTutorialStarted(int key, bool invalidate = true)
        {
            startedTutorials[key] = true;

            if (invalidate)
                Save();
        }

        /// <summary>
        /// Stores false instead of removing the key, so the id stays in the dictionary.
        /// </summary>
        public void ResetTutorialShown(int key)
        {
            shownTutorials[key] = false;
            Save();
        }

        public void ResetTutorial(int key)
        {
            shownTutorials[key] = false;
            Save();
        }

        public void SetShowForOldPlayers()
        {
            shownForOldPlayers = true;
            Save();
        }

        private void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
