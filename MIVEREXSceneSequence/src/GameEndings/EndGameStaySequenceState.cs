/*
 * Ends the game while keeping the player in the current scene. Execute locks input, makes the
 * player invulnerable, removes them from combat, progresses the final quest and plays the credits
 * with a save of all modules. It then resets the player to the default spawn point, reinitializes
 * them, plays lay-down then wake-up and shows a localized wake-up hint. Finally it fades in over
 * two seconds, and only after that does it release input and mark itself complete.
 */
using System.Collections;
using MIVEREX.Hints;
using MIVEREX.Localization;
using MIVEREX.Player;
using MIVEREX.Player.Combat;
using MIVEREX.Quests;
using MIVEREX.SaveLoading;
using MIVEREX.VisualUtilities;
using UnityEngine;
using Input = MIVEREX.Input;
using ALVETRO;

namespace MIVEREX.SceneSequence.GameEndings
{
    using Time = UnityEngine.Time;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/EndGameStaySequenceState", fileName = "EndGameStaySequenceState", order = 5)]
    public class EndGameStaySequenceState : SequenceState
    {
        [SerializeField] private string finalQuestID;
        [SerializeField] private int objectiveVisibleIndex;
        /// <summary>
        /// This localization key is turned into text only when the hint is shown after the credits.
        /// </summary>
        [SerializeField, LocalizationKeyReference] private string wakeUpHintTextKey;
        
        public override bool IsComplete()
        {
            return isComplete;
        }

        public override IEnumerator Execute()
        {
            Input.PushRegion(Input.InputRegion.SequenceLock);
            PlayerController.CanTakeDamage = false;
            PlayerCombatController.DeregisterPlayerFromCombat();
            QuestController.ProgressQuest(finalQuestID, objectiveVisibleIndex, 1);

            CreditsPopup creditsPopup = GameObject.FindObjectOfType<CreditsPopup>(true);
            yield return creditsPopup.Play(SaveLoadingController.SaveAllModules);
            FadeViewController.SetFade(1f);
            yield return new WaitForSeconds(0.5f);
            PlayerController.CanTakeDamage = true;
            PlayerController.ResetLastVisitedSpawnPointToDefault();
            PlayerController.Reinitialize();
            PlayerController.LayDown();
            PlayerController.WakeUp();
            HintsViewController.ShowHint(LocalizationController.GetLocalizedString(wakeUpHintTextKey), HintSource.GameEvent, false, 0f);
            float time = 0f;
            float duration = 2f;
            while (time < duration)
            {
                time = Mathf.MoveTowards(time, duration, Time.deltaTime);
                FadeViewController.SetFade(1f - (time / duration));
                yield return null;
            }
            // Input stays locked and the state stays incomplete until the fade-in has fully
            // finished.
            Input.RemoveRegion(Input.InputRegion.SequenceLock);
            isComplete = true;
        }
    }
}
