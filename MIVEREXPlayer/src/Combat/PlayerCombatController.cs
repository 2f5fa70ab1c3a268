using ALVETRO;
using MIVEREX.Combat;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Items.Tools;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Player.Combat
{
    using Event = ALVETRO.Event;
    /// <summary>
    /// The player's melee and defence. An attack winds up, lands one cone attack from the player's
    /// position and facing, then winds down; its phases are the settings' times divided by the
    /// equipped tool's attack speed (or the unarmed one), in step with the attack clip. While
    /// blocking, a hit costs stamina and tool durability instead of health; inside the dodge
    /// window a hit does nothing.
    /// </summary>
    public static class PlayerCombatController
    {
        public struct OnHitBlockedInfo
        {
            public Transform AttackerTransform;
            public bool WasBlockSuccessful;
            public bool HasToolBroken;
        }

        public static readonly Event<int> OnPlayerHit = new Event<int>();
        public static readonly Event OnAttackEnded = new Event();
        public static readonly Event OnAttackBlockEnded = new Event();
        public static readonly Event<OnHitBlockedInfo> OnHitBlocked = new Event<OnHitBlockedInfo>();
        /// <summary>
        /// Raised when an attack hits something, with the tool durability that hit costs.
        /// </summary>
        public static readonly Event<float> OnAttackSucceed = new Event<float>();

        private static PlayerCombatSettings _settings;
        private static bool _isRegistered;
        private static int _removalRequestFrame = -1;
        private static bool _registrationPending;

        private static bool _isAttacking;
        private static bool _isWindingUp;
        private static bool _isBlocking;
        private static bool _isDodging;
        private static bool _attackBlockEndRaised;
        private static float _attackTime;
        private static float _cooldownLeft;
        private static float _toolSpeedMultiplier = 1f;
        private static int _attackDamage;
        private static float _attackDurabilityCost;

        public static PlayerCombatSettings Settings => _settings;
        public static bool IsAttacking => _isAttacking;
        public static bool IsWindingUp => _isWindingUp;
        public static bool IsBlocking => _isBlocking;

        /// <summary>
        /// Listens for hits in this scene (CombatController.Deinit drops every listener).
        /// </summary>
        public static void Init(PlayerCombatSettings settings)
        {
            _settings = settings;
            CombatController.OnAttackLanded.AddListener(OnAttackLanded);
        }

        /// <summary>
        /// Clears the fight and makes the player a target again. A removal queued in this same
        /// frame is applied in LateUpdate and would drop a new registration (CombatController
        /// ignores a second one), so registering then waits for the next Update.
        /// </summary>
        public static void Reinitialize()
        {
            _isAttacking = false;
            _isWindingUp = false;
            _isBlocking = false;
            _isDodging = false;
            _cooldownLeft = 0f;

            if (UnityEngine.Time.frameCount == _removalRequestFrame)
                _registrationPending = true;
            else
                RegisterPlayer();
        }

        public static void Update()
        {
            if (_registrationPending && UnityEngine.Time.frameCount != _removalRequestFrame)
                RegisterPlayer();

            var deltaTime = GameTimeController.DeltaTime;
            if (_cooldownLeft > 0f)
                _cooldownLeft -= deltaTime;

            if (!_isAttacking)
                return;

            _attackTime += deltaTime;

            if (!_attackBlockEndRaised && _attackTime >= _settings.AttackMovementBlockDuration / _toolSpeedMultiplier)
            {
                _attackBlockEndRaised = true;
                OnAttackBlockEnded.Invoke();
            }

            var windUpTime = _settings.AttackWindupTime / _toolSpeedMultiplier;
            if (_isWindingUp && _attackTime >= windUpTime)
            {
                _isWindingUp = false;
                LandAttack();
            }

            if (_isAttacking && !_isWindingUp && _attackTime >= windUpTime + _settings.AttackWinddownTime / _toolSpeedMultiplier)
            {
                _isAttacking = false;
                OnAttackEnded.Invoke();
            }
        }

        /// <summary>
        /// CombatController.Deinit, which runs first, has already emptied the registry, so nothing
        /// is queued for removal here.
        /// </summary>
        public static void Deinit()
        {
            _isRegistered = false;
            _registrationPending = false;
            _isAttacking = false;
            _isWindingUp = false;
            _isBlocking = false;
            _isDodging = false;

            OnPlayerHit.Clear();
            OnAttackEnded.Clear();
            OnAttackBlockEnded.Clear();
            OnHitBlocked.Clear();
            OnAttackSucceed.Clear();
        }

        public static bool CanPerformAnAttack()
        {
            return !_isAttacking && _cooldownLeft <= 0f;
        }

        public static void PerformAnAttack()
        {
            _toolSpeedMultiplier = _settings.UnarmedAttackSpeedMultiplier;
            _attackDamage = _settings.UnarmedDamage;
            _attackDurabilityCost = 0f;

            if (InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out var tool))
            {
                _toolSpeedMultiplier = 1f;
                _attackDamage = ItemDatabase.GetItemSettings(tool.Definition).Damage;
                if (ToolsDatabase.GetSettingsForItem(tool.Definition) is ToolSettings toolSettings)
                {
                    _toolSpeedMultiplier = toolSettings.AttackSpeedMultiplier;
                    _attackDurabilityCost = toolSettings.AttackDurabilityCost;
                }
            }

            _isAttacking = true;
            _isWindingUp = true;
            _attackBlockEndRaised = false;
            _attackTime = 0f;
        }

        public static bool IsAttackCancellable()
        {
            return _isAttacking && _attackTime >= _settings.AttackCancelDelay / _toolSpeedMultiplier;
        }

        /// <summary>
        /// Does nothing when no attack runs. OnAttackEnded is raised so that the view lets the
        /// player move again.
        /// </summary>
        public static void CancelCurrentAttack()
        {
            if (!_isAttacking)
                return;

            _isAttacking = false;
            _isWindingUp = false;
            OnAttackEnded.Invoke();
        }

        public static void StartBlocking()
        {
            _isBlocking = true;
        }

        public static void StopBlocking()
        {
            _isBlocking = false;
        }

        public static void StartDodging()
        {
            _isDodging = true;
        }

        public static void StopDodging()
        {
            _isDodging = false;
        }

        /// <summary>
        /// Safe to call more than once: only a registered player is queued for removal.
        /// </summary>
        public static void DeregisterPlayerFromCombat()
        {
            _registrationPending = false;
            if (!_isRegistered)
                return;

            _isRegistered = false;
            _removalRequestFrame = UnityEngine.Time.frameCount;
            CombatController.RequestRemovalOfACombatParticipant(Faction.Player, PlayerController.PlayerTransform);
        }

        public static void Debug_DamagePlayer(int amount)
        {
            TakeHit(amount);
        }

        private static void RegisterPlayer()
        {
            _registrationPending = false;
            if (_isRegistered)
                return;

            _isRegistered = true;
            CombatController.RegisterCombatParticipant(Faction.Player, PlayerController.PlayerTransform, PlayerController.CombatCollider);
        }

        private static void LandAttack()
        {
            var playerTransform = PlayerController.PlayerTransform;
            var cone = new AttackCone
            {
                AttackerTransform = playerTransform,
                AttackerWorldPositionXZ = playerTransform.position.xz(),
                ForwardDirectionXZ = playerTransform.forward.xz(),
                Angle = _settings.AttackAngle,
                Range = _settings.AttackRange,
                ConeWorldPositionY = playerTransform.position.y + _settings.AttackConeOffsetY,
                ConeDepth = _settings.AttackConeDepth
            };

            CombatController.PerformConeAttack(Faction.Player, cone, _attackDamage, out bool success);

            _cooldownLeft = _settings.AttackCooldown / _toolSpeedMultiplier;
            if (success)
                OnAttackSucceed.Invoke(_attackDurabilityCost);
        }

        private static void OnAttackLanded(Transform attacker, Transform target, int damage)
        {
            if (target != PlayerController.PlayerTransform || _isDodging)
                return;

            if (_isBlocking)
            {
                if (PlayerController.CheckStamina(_settings.BlockRequiredStamina))
                {
                    PlayerController.DepleteStamina(_settings.BlockRequiredStamina);

                    var hasToolBroken = false;
                    if (InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out var tool) &&
                        ToolsDatabase.GetSettingsForItem(tool.Definition) is ToolSettings toolSettings)
                    {
                        InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, toolSettings.BlockDurabilityCost);
                        hasToolBroken = !InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out _);
                    }

                    OnHitBlocked.Invoke(new OnHitBlockedInfo
                    {
                        AttackerTransform = attacker, WasBlockSuccessful = true, HasToolBroken = hasToolBroken
                    });
                    return;
                }

                // Too little stamina: the block breaks and the hit goes through.
                OnHitBlocked.Invoke(new OnHitBlockedInfo { AttackerTransform = attacker, WasBlockSuccessful = false });
            }

            TakeHit(damage);
        }

        private static void TakeHit(int damage)
        {
            PlayerController.DepleteHealth(damage);
            OnPlayerHit.Invoke(damage);
        }
    }
}
