/*
 * Connects the enemy simulation in EnemyController to the EnemyView components. It listens to
 * spawn, despawn, show, hide, hit, attack and death events and keeps a dictionary from each
 * enemy's main transform to its active view. Init must run before those events fire, since the
 * handlers index that dictionary and throw on a missing key. Update picks walk, run or idle
 * animations from agent speed for nearby enemies. TransitionEnemyToState is the one path that
 * plays enemy clips and schedules the despawn after a death, while the dummy-enemy methods drive
 * pooled views for dialogues without using the dictionary.
 */
using System.Collections.Generic;
using ALVETRO;
using DG.Tweening;
using MIVEREX.CameraSystem;
using MIVEREX.Items;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Enemies
{
    using Input = UnityEngine.Input;
    public static class EnemyViewController
    {
        /// <summary>
        /// Spawns add view.transform here while lookups use state.MainTransform, so the two must be
        /// the same transform. A view stays registered from Init, spawn or respawn until
        /// OnEnemyDespawned removes it, and adding the same key twice throws.
        /// </summary>
        private static readonly Dictionary<Transform, EnemyView> _activeEnemyViews =
            new Dictionary<Transform, EnemyView>(64);
        
        /// <summary>
        /// Centre of the 75-unit distance cut-off in Update.
        /// </summary>
        private static MainCamera _mainCamera;
        
        public static void Init()
        {
            _mainCamera = Object.FindAnyObjectByType<MainCamera>();

            // Cleared first so that a repeated Init does not throw on duplicate keys.
            _activeEnemyViews.Clear();
            // Find all of the active enemy views
            EnemyView[] manuallyPlacedViews = GameObject.FindObjectsByType<EnemyView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // Inactive scene views are found too, but only those EnemyController already has a
            // state for are registered.
            foreach (var view in manuallyPlacedViews)
            {
                if (EnemyController.EnemyStates.ContainsKey(view.transform))
                {
                    _activeEnemyViews.Add(view.transform, view);
                }
            }

            EnemyController.OnEnemySpawned.AddListener(OnEnemySpawned);
            EnemyController.OnEnemyRespawned.AddListener(OnEnemyRespawned);
            EnemyController.OnEnemyDespawned.AddListener(OnEnemyDespawned);
            EnemyController.OnEnemyShown.AddListener(OnEnemyShown);
            EnemyController.OnEnemyHidden.AddListener(OnEnemyHidden);
            EnemyController.OnEnemyDied.AddListener(OnEnemyDied);

            EnemyController.OnEnemyHit.AddListener(OnEnemyHit);
            EnemyController.OnEnemyStartedWindUp.AddListener(StartWindUp);
            EnemyController.OnEnemyStartedWindDown.AddListener(StartWindDown);
            EnemyController.OnEnemyStartedActiveAttack.AddListener(StartActiveAttack);
            EnemyController.OnEnemyAttackEnded.AddListener(OnAttackEnded);

            // Pause and resume reach every registered view; inside SetPaused, views of hidden
            // enemies do nothing because they are inactive.
            GameTimeController.OnGamePaused.AddVoidListener(() =>
            {
                foreach (var (_,view) in _activeEnemyViews)
                {
                    view.SetPaused(true);
                }
            });
            
            GameTimeController.OnGameResumed.AddVoidListener(() =>
            {
                foreach (var (_,view) in _activeEnemyViews)
                {
                    view.SetPaused(false);
                }
            });
        }

        // Spawn and despawng enemies
        private static void OnEnemyRespawned(Transform transform, EnemyState state)
        {
            // Brings back a view that despawn removed: it is shown, made hittable again and
            // registered. Idle is then forced even if the state already reads Idle, and the visual
            // child's pose is reset.
            var view = transform.GetComponent<EnemyView>();
            transform.gameObject.SetActive(true); // In case the enemy was hidden (hp = 0), show it.
            view.CombatCollider.enabled = true;
            // Must come before the transition, which looks the view up in the dictionary.
            _activeEnemyViews.Add(transform, view);
            
            TransitionEnemyToState(state, EnemyAnimationState.Idle, forceRestart: true);
           
            view.ResetToDefaultPosition();
        }
        
        private static void OnEnemyShown(EnemyState state)
        {
            // Show and hide only toggle the GameObject; the view stays registered, so pause and
            // animation updates still find it.
            _activeEnemyViews[state.MainTransform].gameObject.SetActive(true);
        }

        private static void OnEnemyHidden(EnemyState state)
        {
            _activeEnemyViews[state.MainTransform].gameObject.SetActive(false);
        }
        
        private static void OnEnemyDespawned(EnemyState state)
        {
            // Called when a non-core enemy died.
            OnEnemyDespawned(state.EnemyID, state.MainTransform);
        }
        
        /// <summary>
        /// A null enemyID skips the pool, so the view is only deactivated and unregistered. After
        /// removal, any lookup by this transform throws until a spawn or respawn adds it again.
        /// </summary>
        private static void OnEnemyDespawned(string enemyID, Transform transform)
        {
            // Called when a non-core enemy died.
            var view = _activeEnemyViews[transform];
            if (enemyID != null)
                EnemyController.ReturnViewToPool(enemyID, view);
            _activeEnemyViews[transform].gameObject.SetActive(false);
            _activeEnemyViews.Remove(transform);
        }

        /// <summary>
        /// The view must not be registered yet, since Add throws on a duplicate transform.
        /// </summary>
        private static void OnEnemySpawned(EnemyView view, EnemyState state)
        {
            view.gameObject.SetActive(true);
            _activeEnemyViews.Add(view.transform, view);
            view.CombatCollider.enabled = true;
            view.ResetToDefaultPosition();
        }

        // Hit
        private static void OnEnemyHit(Transform transform, EnemyState state)
        {
            // A hit only plays effects; the animation state is left as it is.
            _activeEnemyViews[transform].PlayHitEffect();
        }

        public static void Deinit()
        {
        }


        /// <summary>
        /// Reads _mainCamera, so it must not run before Init.
        /// </summary>
        public static void Update()
        {
            // With E and left Shift held, a left, right or middle click raycasts up to 500 units
            // from the cursor and force-spawns the database's enemy ID at index 0, 4 or 6 at the
            // hit point.
            if (Input.GetMouseButtonDown(0) &&
                Input.GetKey(KeyCode.E) &&
                Input.GetKey(KeyCode.LeftShift))
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 500f))
                {
                    EnemyController.TrySpawnEnemy(EnemyDatabase.AllEnemyIDs[0],
                        hit.point, force: true);
                }
            }

            if (Input.GetMouseButtonDown(1) &&
                Input.GetKey(KeyCode.E) &&
                Input.GetKey(KeyCode.LeftShift))
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 500f))
                {
                    EnemyController.TrySpawnEnemy(EnemyDatabase.AllEnemyIDs[4],
                        hit.point, force: true);
                }
            }
            
            if (Input.GetMouseButtonDown(2) &&
                Input.GetKey(KeyCode.E) &&
                Input.GetKey(KeyCode.LeftShift))
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 500f))
                {
                    EnemyController.TrySpawnEnemy(EnemyDatabase.AllEnemyIDs[6],
                        hit.point, force: true);
                }
            }
            
            var cameraPosition = _mainCamera.transform.position;
            // Enemies more than 75 units from the camera keep their current animation. Death and
            // Attack are left to the event handlers, so movement does not interrupt them.
            foreach (var (_, enemyState) in EnemyController.EnemyStates)
            {
                if (Vector3.Distance(enemyState.MainTransform.position, cameraPosition) > 75f)
                {
                    continue;
                }
                
                if (enemyState.CurrentAnimationState == EnemyAnimationState.Death ||
                    enemyState.CurrentAnimationState == EnemyAnimationState.Attack)
                {
                    continue;
                }
                
                // Compares squared speed, so a value above 1.5 (about 1.22 units/s) runs, any
                // other non-zero speed walks and zero idles. Since the transition returns early on
                // an unchanged state, clips are not restarted every frame.
                float sqrMagnitude = enemyState.NavMeshAgent.velocity.sqrMagnitude;
                if (sqrMagnitude > 0f)
                {
                    TransitionEnemyToState(enemyState, sqrMagnitude > 1.5f ? 
                        EnemyAnimationState.Run : EnemyAnimationState.Walk);
                }
                else
                {
                    TransitionEnemyToState(enemyState, EnemyAnimationState.Idle);
                }
            }
        }
        
        // Dummy enemies, for dialogues
        public static object SpawnDummyEnemy(string enemyID, Vector3 position)
        {
            // These dummies are spawned exclusively for dialogues, and are fully decoupled from
            // the main EnemyController architecture (they are made "enemies" only when the dialogue
            // starts).
            var enemyView = EnemyController.GetViewFromPool(enemyID);
            // Turning the agent off while the position is set and back on afterwards lets it
            // attach at the new spot rather than keep its old one.
            enemyView.NavMeshAgent.enabled = false;
            enemyView.gameObject.SetActive(true);
            enemyView.transform.position = position;
            enemyView.NavMeshAgent.enabled = true;
            // Returned as object, so callers hold an opaque handle; the other dummy methods cast
            // it back and do nothing when it is not an EnemyView.
            return enemyView;
        }
        
        public static void DespawnDummyEnemy(string enemyID, object obj)
        {
            var enemyView = obj as EnemyView;
            if (enemyView == null)
            {
                return;
            }
            // Dummies have no state or dictionary entry, so deactivating the view and returning it
            // to the pool is all the cleanup they get.
            enemyView.gameObject.SetActive(false);
            EnemyController.ReturnViewToPool(enemyID, enemyView);
        }

        public static void SetTargetPositionForDummyEnemy(object obj, Vector3 position)
        {
            var enemyView = obj as EnemyView;
            if (enemyView == null)
            {
                return;
            }
            enemyView.NavMeshAgent.SetDestination(position);
        }

        public static void SetAnimationForDummyEnemy(string enemyID, object obj, EnemyAnimationState animationState)
        { 
            var enemyView = obj as EnemyView;
            if (enemyView == null)
            {
                return;
            }

            // Playback speed is the clip's default speed times the enemy's attack-speed
            // multiplier, the same rule used for real enemies: for example 1.0 × 1.5 plays at 1.5.
            var settings = EnemyDatabase.GetSettingsForEnemyID(enemyID);
            var animationConfig = EnemyDatabase.GetSettingsForEnemyID(enemyID).AnimationSettings
                .FindConfigForState(animationState);
            
            enemyView.PlayAnimation(animationConfig.Clip,
                animationConfig.TransitionDuration,
                animationConfig.DefaultAnimationSpeed * settings.AttackSpeedMultiplier);
        }
        
        // EnemyController events
        static void TransitionEnemyToState(EnemyState enemyState, EnemyAnimationState animationState, 
            AnimationClip overrideAnimationClip = null, bool forceRestart = false)
        {
            // An unchanged state is a no-op unless forceRestart is set; the event handlers use it
            // to replay Attack, Death or Idle.
            if (enemyState.CurrentAnimationState == animationState && !forceRestart)
            {
                return;
            }
            
            var settings = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID);
            // Read now: the state goes back to its pool at death and may be reused before the
            // despawn callbacks below run. Placed enemies' views belong to the scene, not a pool.
            var despawnPoolID = enemyState.IsSpawned ? enemyState.EnemyID : null;
            var enemyView = _activeEnemyViews[enemyState.MainTransform];
            var animationConfig = EnemyDatabase.GetSettingsForEnemyID(enemyState.EnemyID).AnimationSettings
                .FindConfigForState(animationState);
            // overrideAnimationClip is used when given; otherwise the state's configured clip is
            // played.
            var animationClip = overrideAnimationClip == null ?
                animationConfig.Clip : overrideAnimationClip;
                
            // A death with no clip uses the scripted fall. The collider is turned off, both attack
            // effects stop and the tip-over tween runs; after 1 s the 2 s sink starts, and the
            // despawn follows.
            if (animationClip == null && animationState == EnemyAnimationState.Death)
            {
                enemyView.CombatCollider.enabled = false;
                enemyView.StopWindUpVFX();
                enemyView.StopAttackVFX();
                enemyView.PlayDeathEffect();
                enemyView.PlayDisappearEffect(view =>
                {
                    OnEnemyDespawned(despawnPoolID, view.transform);
                },  1f);
            }
            else
            {
                enemyView.PlayAnimation(animationClip, 
                    animationConfig.TransitionDuration,
                    animationConfig.DefaultAnimationSpeed * 
                    settings.AttackSpeedMultiplier);
                
                // Dummy and IdleWandering states leave the renderer as it is; every other state
                // switches it on when a clip plays.
                if (enemyState.BehaviourState != EnemyBehaviourState.Dummy &&
                    enemyState.BehaviourState != EnemyBehaviourState.IdleWandering)
                {
                    enemyView.SetMeshRendererOn(true);
                }
                 
                // An enemy at zero or less HP plays its clip through, and the sink starts after
                // the clip's length. A 1.2 s clip, for example, leads to the despawn about 3.2 s
                // later.
                if (enemyState.CurrentHP <= 0)
                {
                    enemyView.CombatCollider.enabled = false;
                    enemyView.PlayDisappearEffect(view =>
                    {
                        OnEnemyDespawned(despawnPoolID, view.transform);
                    }, animationClip.length);
                }
            }

            // Recorded even when a despawn is scheduled, so Update keeps skipping this enemy while
            // it is in Death.
            enemyState.CurrentAnimationState = animationState;
        }
        
        private static void StartWindUp(EnemyState state)
        { 
            // Attack is force-restarted so every wind-up replays the clip from the start. The
            // wind-up cue is then shaped by the enemy's attack range and angle.
            TransitionEnemyToState(state, EnemyAnimationState.Attack, forceRestart: true);
            var enemyView = _activeEnemyViews[state.MainTransform];
            var enemySettings = EnemyDatabase.GetSettingsForEnemyID(state.EnemyID);
            enemyView.PlayWindUpVFX(enemySettings.AttackRange, enemySettings.AttackAngle);
        }

        private static void StartActiveAttack(EnemyState state)
        {
            // Swaps the wind-up particles for the attack particles with the same range and arc.
            // The Attack animation started in StartWindUp keeps running.
            var enemyView = _activeEnemyViews[state.MainTransform];  
            enemyView.StopWindUpVFX();
            var enemySettings = EnemyDatabase.GetSettingsForEnemyID(state.EnemyID);
            enemyView.PlayAttackVFX(enemySettings.AttackRange, enemySettings.AttackAngle);
        }

        private static void StartWindDown(EnemyState state)
        { 
        }

        private static void OnAttackEnded(EnemyState state)
        { 
            // Going back to Idle releases the Attack skip in Update, so movement animations take
            // over again on the next frame.
            TransitionEnemyToState(state, EnemyAnimationState.Idle);
        }

        private static void OnEnemyDied(Transform target, EnemyState enemyState, int __, List<ItemStack> x)
        {
            // The hit effect plays first. Death is then forced, which picks either the death clip
            // or the scripted fall and schedules the despawn.
            _activeEnemyViews[target].PlayHitEffect();
            TransitionEnemyToState(enemyState, EnemyAnimationState.Death, forceRestart: true);
        }
    }
}
