/*
 * Ends the game and returns to the main menu. Execute locks input under the SequenceLock region,
 * makes the player invulnerable and removes them from combat, then progresses the final quest and
 * plays the credits popup with a save of all modules passed in. After that it goes to full black,
 * releases input, marks itself complete, loads the MainMenu scene in single mode and fades back in
 * over two seconds.
 */
using System;
using System.Collections;
using MIVEREX.Player;
using MIVEREX.Player.Combat;
using MIVEREX.Quests;
using MIVEREX.SaveLoading;
using MIVEREX.SceneManagement;
using MIVEREX.VisualUtilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Input = MIVEREX.Input;

namespace MIVEREX.SceneSequence.GameEndings
{
    using Time = UnityEngine.Time;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/EndGameLeaveSequenceState", fileName = "EndGameLeaveSequenceState", order = 5)]
    public class EndGameLeaveSequenceState : SequenceState
    {
        [SerializeField] private string finalQuestID;
        [SerializeField] private int objectiveVisibleIndex;
        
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

            // Passing true lets FindObjectOfType also find a CreditsPopup on an inactive object.
            CreditsPopup creditsPopup = GameObject.FindObjectOfType<CreditsPopup>(true);
            yield return creditsPopup.Play(SaveLoadingController.SaveAllModules);
            FadeViewController.SetFade(1f);
            yield return new WaitForSeconds(0.5f);
            Input.RemoveRegion(Input.InputRegion.SequenceLock);
            isComplete = true;
            PlayerController.CanTakeDamage = true;
            LevelController.LoadScene("MainMenu", LoadSceneMode.Single);
            float time = 0f;
            float duration = 2f;
            // MoveTowards caps time at duration, so the last frame sets the fade to exactly 0. For
            // example, at time 1 the fade is 0.5.
            while (time < duration)
            {
                time = Mathf.MoveTowards(time, duration, Time.deltaTime);
                FadeViewController.SetFade(1f - (time / duration));
                yield return null;
            }
        }
    }
}
