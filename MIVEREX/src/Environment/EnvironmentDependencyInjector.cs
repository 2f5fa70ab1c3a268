/*
 * Connects the enemy, interior, temperature, cooking, lighting and sound systems, so none of them
 * needs to reference the others directly. Init subscribes to the interior-state event and to enemy
 * lifecycle events. Each enemy handler looks up the enemy's SoundsType in EnemyDatabase and plays
 * the matching one-shot sound from SoundDatabase. Update feeds the snowstorm extinguishing rate
 * into the cooking spot timers. Deinit detaches only the interior handler; the enemy handlers are
 * anonymous lambdas with no stored reference, so they stay subscribed.
 */
using MIVEREX.Enemies;
using MIVEREX.Cooking;
using MIVEREX.CustomLighting;
using MIVEREX.Temperature;
using MIVEREX.Time;
using MIVEREX.Interior;
using MIVEREX.Sound;
using UnityEngine;

namespace MIVEREX.Environment
{
    public static class EnvironmentDependencyInjector
    {
        public static void Init()
        {
            // This handler is a named method rather than a lambda so that Deinit can pass the same
            // delegate to RemoveListener.
            InteriorController.PlayerInteriorStateChanged.AddListener(OnInteriorStateChanged);

            EnemyController.OnEnemySpawned.AddListener((enemyView, enemyState) =>
            {
                // The sound family comes from the database settings for the enemy's ID, not from
                // the view. Several enemy IDs can share one SoundsType and therefore share one set
                // of sounds.
                EnemySettings enemySettings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);

                switch (enemySettings.SoundsType)
                {
                    // Any SoundsType without a case here, including values added later, plays no
                    // spawn sound.
                    default:
                        break;
                    case EnemySoundsType.Wolf:
                        // Spawn, hit and attack sounds are positioned at the enemy, so the sound
                        // system can place them in 3D.
                        SoundController.PlayOneTimeSound(SoundDatabase.WolfSpawnSettings, enemyView.transform.position);
                        break;
                    case EnemySoundsType.Paranormal:
                        SoundController.PlayOneTimeSound(SoundDatabase.ParanormalSpawnSettings, enemyView.transform.position);
                        break;
                    case EnemySoundsType.Rabbit:
                        SoundController.PlayOneTimeSound(SoundDatabase.RabbitSpawnSettings, enemyView.transform.position);
                        break;
                    case EnemySoundsType.AngryRabbit:
                        SoundController.PlayOneTimeSound(SoundDatabase.AngryRabbitSpawnSettings, enemyView.transform.position);
                       break;
                }
            });

            // The hit event passes its own Transform, and the sound is positioned there. The
            // attack and wind-up handlers use enemyState.MainTransform instead.
            EnemyController.OnEnemyHit.AddListener((transform, enemyState) => 
            {
                EnemySettings enemySettings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);

                switch (enemySettings.SoundsType)
                {
                    default:
                        break;
                    case EnemySoundsType.Wolf:
                        SoundController.PlayOneTimeSound(SoundDatabase.WolfHitSettings, transform.position);
                        break;
                    case EnemySoundsType.Paranormal:
                        SoundController.PlayOneTimeSound(SoundDatabase.ParanormalHitSettings, transform.position);
                        break;
                    case EnemySoundsType.Rabbit:
                        SoundController.PlayOneTimeSound(SoundDatabase.RabbitHitSettings, transform.position);
                        break;
                    case EnemySoundsType.AngryRabbit:
                        SoundController.PlayOneTimeSound(SoundDatabase.AngryRabbitHitSettings, transform.position);
                        break;
                }
            });

            EnemyController.OnEnemyStartedActiveAttack.AddListener((enemyState) =>
            {
                EnemySettings enemySettings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);
                // MainTransform is read before the switch. For a Rabbit, which plays nothing here,
                // the value is read but not used.
                Transform enemyTransform = enemyState.MainTransform;

                switch (enemySettings.SoundsType)
                {
                    default:
                        break;
                    case EnemySoundsType.Wolf:
                        SoundController.PlayOneTimeSound(SoundDatabase.WolfAttackSettings, enemyTransform.position);
                        break;
                    case EnemySoundsType.Paranormal:
                        SoundController.PlayOneTimeSound(SoundDatabase.ParanormalAttackSettings, enemyTransform.position);
                        break;
                    // Plain rabbits have an explicit empty case, so their active attack is silent.
                    // AngryRabbit has its own attack sound.
                    case EnemySoundsType.Rabbit:
                        break;
                    case EnemySoundsType.AngryRabbit:
                        SoundController.PlayOneTimeSound(SoundDatabase.AngryRabbitAttackSettings, enemyTransform.position);
                        break;
                }
            });

            EnemyController.OnEnemyStartedWindUp.AddListener((enemyState) =>
            {
                EnemySettings enemySettings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);
                Transform enemyTransform = enemyState.MainTransform;

                // This switch has no Paranormal case, so paranormal enemies fall through to
                // default and make no wind-up sound.
                switch (enemySettings.SoundsType)
                {
                    default:
                        break;
                    case EnemySoundsType.Wolf:
                        SoundController.PlayOneTimeSound(SoundDatabase.WolfPrepareAttackSettings, enemyTransform.position);
                        break;
                    case EnemySoundsType.Rabbit:
                        break;
                    case EnemySoundsType.AngryRabbit:
                        SoundController.PlayOneTimeSound(SoundDatabase.AngryRabbitPrepareAttackSettings, enemyTransform.position);
                        break;
                }
            });

            // The last two event arguments are discarded because only the enemy's sound family
            // decides which death sound plays.
            EnemyController.OnEnemyDied.AddListener((enemyTransform, enemyState, _, _) =>
            {
                EnemySettings enemySettings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);

                switch (enemySettings.SoundsType)
                {
                    default:
                        break;
                    case EnemySoundsType.Wolf:
                        // Death sounds use the 2D variant and take no position. The player
                        // therefore hears them without spatial falloff, wherever the enemy died.
                        SoundController.PlayOneTimeSound2D(SoundDatabase.WolfDeathSettings);
                        break;
                    case EnemySoundsType.Paranormal:
                        SoundController.PlayOneTimeSound2D(SoundDatabase.ParanormalDeathSettings);
                        break;
                    case EnemySoundsType.Rabbit:
                        SoundController.PlayOneTimeSound2D(SoundDatabase.RabbitDeathSettings);
                        break;
                    case EnemySoundsType.AngryRabbit:
                        SoundController.PlayOneTimeSound2D(SoundDatabase.AngryRabbitDeathSettings);
                        break;
                }
            });
            
            EnemyController.OnEnemyBehaviourStateChanged.AddListener((enemyTransform, enemyState, lastBehaviourState, newBehaviourState) => 
            {
                EnemySettings enemySettings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);

                // The aggro sound depends only on the new state. Any change into Chasing plays it,
                // whatever lastBehaviourState was, and changes into other states stay silent.
                if(newBehaviourState == EnemyBehaviourState.Chasing)
                {
                    switch (enemySettings.SoundsType)
                    {
                        default:
                            break;
                        case EnemySoundsType.Wolf:
                            SoundController.PlayOneTimeSound2D(SoundDatabase.WolfAgroSettings);
                            break;
                        case EnemySoundsType.Paranormal:
                            SoundController.PlayOneTimeSound2D(SoundDatabase.ParanormalAgroSettings);
                            break;
                        case EnemySoundsType.Rabbit:
                            SoundController.PlayOneTimeSound2D(SoundDatabase.RabbitAgroSettings);
                            break;
                        case EnemySoundsType.AngryRabbit:
                            SoundController.PlayOneTimeSound2D(SoundDatabase.AngryRabbitAgroSettings);
                            break;
                    }
                }
            });
        }

        public static void Update()
        {
            // Each call removes the current snowstorm extinguishing rate from every cooking spot's
            // remaining time. Any scaling by frame time has to be inside that rate or inside
            // CookingController, because none is applied here.
            CookingController.SubtractFromRemainingCookingSpotsTime(WorldTemperatureController.SnowstormFireExtinguishingRate);
        }

        public static void Deinit()
        {
            InteriorController.PlayerInteriorStateChanged.RemoveListener(OnInteriorStateChanged);
        }

        /// <summary>
        /// enteredInterior is true on entry and false on exit. The lighting and snowstorm toggles
        /// below are mirrored: what turns off indoors turns back on outdoors.
        /// </summary>
        private static void OnInteriorStateChanged(bool enteredInterior, InteriorEffect interiorEffect)
        {
            WorldTemperatureViewController.ToggleSnowstormVisualsAndAudio(!enteredInterior);

            CustomLightingViewController.SetGlobalLightOn(!enteredInterior);
            CustomLightingViewController.SetInteriorLightOn(enteredInterior);
            // The ambient light is on outdoors, and indoors only when the interior does not
            // override it. Entering an interior with an override gives false || false, so the
            // ambient light is off, and the interior's AmbientLightColor is passed. Entering an
            // interior without an override turns the ambient light on with black. The color
            // depends only on the override flag, so leaving an overriding interior turns the
            // ambient light on with that interior's color.
            CustomLightingViewController.SetAmbientLightOn(!enteredInterior || !interiorEffect.OverrideAmbientLight, 
                interiorEffect.OverrideAmbientLight ? interiorEffect.AmbientLightColor : Color.black);
        }
    }
}
