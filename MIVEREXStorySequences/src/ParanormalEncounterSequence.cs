/*
 * A scripted encounter that waits for one area trigger and then runs a timed scene in an interior.
 * First the lights go out. Then a dummy enemy spawns with a sound and is sent toward its
 * destination while the lights return. Next the lights go out again and the enemy is removed, and
 * finally the lights come back on and completion is reported. Init subscribes to the global
 * area-trigger event, and Deinit unsubscribes and cancels any run in progress. Every wait shares
 * one cancellation token, and a cancelled wait ends the run at that step.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using NaughtyAttributes;
using MIVEREX.AreaTriggers;
using MIVEREX.Enemies;
using MIVEREX.Interior;
using MIVEREX.Sound;
using UnityEngine;

namespace MIVEREX.StorySequences
{
    [CreateAssetMenu(menuName = "Modules/StorySequences/Sequences/ParanormalEnemyEncounter")]
    public class ParanormalEncounterSequence : BaseStorySequence
    {
        [SerializeField] private AreaTriggerID sequenceTrigger;
        
        #region Encounter Settings
        [DropdownAttribute("GetInteriorIDs")]
        [SerializeField] private string interiorID;
        [SerializeField] private float initialLightsOutDurationInSeconds;
        [SerializeField] private float paranormalEncounterDurationInSeconds;
        [SerializeField] private float finalLightsOutDurationInSeconds;
        [SerializeField] private EnemyID enemyToSpawn;
        [SerializeField] private Vector3 enemySpawnPosition;
        [SerializeField] private Vector3 enemyDestinationPosition;
        
        /// <summary>
        /// Belongs to the current run; it is replaced on each trigger and is cancelled, disposed
        /// and cleared in Deinit.
        /// </summary>
        private CancellationTokenSource _encounterCts;

        #endregion
        
        public override void Init(System.Action<string> onSequenceCompleted)
        {
            base.Init(onSequenceCompleted);
            AreaTriggerController.OnAreaTriggered.AddListener(OnTriggered);
        }

        public override void Deinit()
        {
            AreaTriggerController.OnAreaTriggered.RemoveListener(OnTriggered);
            _encounterCts?.Cancel();
            _encounterCts?.Dispose();
            _encounterCts = null;
        }
        
        /// <summary>
        /// Ignores triggers for any other ID.
        /// </summary>
        private async void OnTriggered(AreaTriggerID triggerID)
        {
            if (triggerID != sequenceTrigger)
            {
                return;
            }
            // Deinit removes the listener, so later triggers cannot start an overlapping run, and
            // it cancels any earlier run before the new token source is made.
            Deinit();
            _encounterCts = new CancellationTokenSource();
            CancellationToken token = _encounterCts.Token;
            
            InteriorViewController.SetInteriorLightsEnabled(interiorID, false);
            
            // Seconds are truncated to whole milliseconds, so 2.5 becomes 2500 and 0.0004 becomes
            // 0. SuppressCancellationThrow yields true on cancellation, so the method returns
            // instead of throwing.
            if (await UniTask.Delay((int)(initialLightsOutDurationInSeconds * 1000), cancellationToken: token).SuppressCancellationThrow())
            {
                return;
            }
            
            object enemy = EnemyViewController.SpawnDummyEnemy(enemyToSpawn.ID, enemySpawnPosition);
            if (await UniTask.DelayFrame(1, cancellationToken: token).SuppressCancellationThrow()) // We need a delay here, so the sound play on top of the dummy enemy
            {
                return;
            }
            
            SoundController.PlayOneTimeSound(SoundDatabase.ParanormalSpawnSettings, enemySpawnPosition, 1);
            EnemyViewController.SetTargetPositionForDummyEnemy(enemy, enemyDestinationPosition);
            EnemyViewController.SetAnimationForDummyEnemy(enemyToSpawn.ID, enemy, EnemyAnimationState.ATTACK);
            InteriorViewController.SetInteriorLightsEnabled(interiorID, true);
            
            if (await UniTask.Delay((int)(paranormalEncounterDurationInSeconds * 1000), cancellationToken: token).SuppressCancellationThrow())
            {
                return;
            }
            
            InteriorViewController.SetInteriorLightsEnabled(interiorID, false);
            EnemyViewController.DespawnDummyEnemy(enemyToSpawn.ID, enemy);
            
            if (await UniTask.Delay((int)(finalLightsOutDurationInSeconds * 1000), cancellationToken: token).SuppressCancellationThrow())
            {
                return;
            }
            
            InteriorViewController.SetInteriorLightsEnabled(interiorID, true);
            
            // The controller records this ID, so the next Init skips this sequence.
            _onSequenceCompleted.Invoke(ID);
        }
        
        /// <summary>
        /// Supplies the inspector dropdown options for interiorID.
        /// </summary>
        private IReadOnlyList<string> GetInteriorIDs()
        {
            return InteriorsSettingsBase.GetAllInteriorIDs();
        }
    }
}
