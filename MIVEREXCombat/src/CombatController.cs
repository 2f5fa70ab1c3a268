/*
 * Tracks combat participants per faction and resolves attacks against them, reporting each hit
 * through the OnAttackLanded event. Participants are registered into per-faction dictionaries
 * keyed by their transform. Each entry is a pooled object holding the transform and its box
 * collider. Removals are queued and applied in LateUpdate, so no dictionary changes while an
 * attack is enumerating it. A cone attack scales the damage by an externally supplied bonus, then
 * tests every participant of the other factions: it projects each collider onto the ground plane
 * as a rotated rectangle and intersects it with a circular sector and a vertical slab.
 * SetExternalFunctions must be called before any cone attack.
 */
using UnityEngine;
using ALVETRO;
using ALVETRO.Pooling;
using System;
using System.Collections.Generic;
using Math = ALVETRO.Math;

namespace MIVEREX.Combat
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Describes a sector on the XZ ground plane, extruded vertically into a slab; the attacker
    /// transform only travels with the hit event, while the geometry uses the separate XZ position.
    /// </summary>
    public struct AttackCone
    {
        public Transform AttackerTransform;
        public Vector2 AttackerWorldPositionXZ;
        /// <summary>
        /// Expected to be unit length, since the cone edges and tip are this vector scaled by
        /// Range.
        /// </summary>
        public Vector2 ForwardDirectionXZ;
        /// <summary>
        /// Full opening angle in degrees; each edge is rotated half of it away from the forward
        /// direction.
        /// </summary>
        public float Angle;
        public float Range;
        /// <summary>
        /// Centre height of the slab, which spans half of ConeDepth above and below it, e.g. Y 1
        /// with depth 2 covers 0 to 2.
        /// </summary>
        public float ConeWorldPositionY;
        public float ConeDepth;
    }

    /// <summary>
    /// Values must stay contiguous from 0, since each one indexes the per-faction dictionary array
    /// sized by the number of names.
    /// </summary>
    public enum Faction { Player = 0, Enemy = 1, Animals = 2, Humans = 3 }

    public static class CombatController
    {
        private const int COMBAT_ENTITY_POOL_SIZE = 256;
        private static readonly ObjectPool<CombatEntity> _combatEntitiesPool;
        /// <summary>
        /// Removal requests queued by RequestRemovalOfACombatParticipant and drained by LateUpdate.
        /// </summary>
        private static readonly List<CombatEntityDefinition> _combatEntitiesToRemove;
        /// <summary>
        /// One dictionary per faction, indexed by the faction's int value; a transform appears at
        /// most once per faction but may sit in several factions.
        /// </summary>
        private static readonly Dictionary<Transform, CombatEntity>[] _activeCombatEntities;

        private static ExternalFunctions _externalFunctions;

        /// <summary>
        /// Raised with attacker, target and final damage for every hit; Deinit clears its
        /// listeners.
        /// </summary>
        public readonly static Event<Transform, Transform, int> OnAttackLanded = new(false);

        /// <summary>
        /// Pooled holder of a participant's transform and the box collider whose footprint is
        /// tested; Reset drops both references.
        /// </summary>
        private class CombatEntity : IPoolElement
        {
            private Transform _mainTransform;
            public Transform MainTransform => _mainTransform;

            private BoxCollider _collider;
            public BoxCollider Collider => _collider;

            public void Init(Transform mainTransform, BoxCollider collider)
            {
                _mainTransform = mainTransform;
                _collider = collider;
            }

            public void Reset()
            {
                _mainTransform = null;
                _collider = null;
            }
        }

        private struct CombatEntityDefinition
        {
            public Transform Transform;
            public Faction Faction;
        }

        /// <summary>
        /// Runs before the first use of any static member, so the pool and every faction dictionary
        /// exist before any registration.
        /// </summary>
        static CombatController()
        {
            _combatEntitiesPool = new ObjectPool<CombatEntity>();
            _combatEntitiesPool.Init(COMBAT_ENTITY_POOL_SIZE, () => new CombatEntity());

            _combatEntitiesToRemove = new List<CombatEntityDefinition>(4);

            _activeCombatEntities = new Dictionary<Transform, CombatEntity>[Enum.GetNames(typeof(Faction)).Length];
            for(int i = 0; i < _activeCombatEntities.Length; i++)
            {
                _activeCombatEntities[i] = new Dictionary<Transform, CombatEntity>(32);
            }
        }

        /// <summary>
        /// Empty, but calling it triggers the static constructor, so setup happens at a moment the
        /// caller chooses.
        /// </summary>
        public static void Init()
        {
        }
        
        public static void SetExternalFunctions(ExternalFunctions externalFunctions)
        {
            _externalFunctions = externalFunctions;
        }

        /// <summary>
        /// Returns every active entry to the pool and empties all dictionaries, event listeners and
        /// pending removals; queued removals are dropped, not applied.
        /// </summary>
        public static void Deinit()
        {
            foreach (var activeCombatEntitiesPerFaction in _activeCombatEntities)
            {
                foreach (var entity in activeCombatEntitiesPerFaction)
                {
                    var activeCombatEntity = entity.Value;
                    _combatEntitiesPool.ReturnToPool(activeCombatEntity);
                }
                activeCombatEntitiesPerFaction.Clear();
            }
            OnAttackLanded.Clear();

            _combatEntitiesToRemove.Clear();
        }

        public static void LateUpdate()
        {
            // Each queued pair must name a transform still registered under that faction, because
            // the indexer throws otherwise, e.g. when the same participant is queued twice before
            // this runs.
            foreach(var definition in _combatEntitiesToRemove)
            {
                var factionId = (int)definition.Faction;
                var activeEntity = _activeCombatEntities[factionId][definition.Transform];
                _activeCombatEntities[factionId].Remove(definition.Transform);
                _combatEntitiesPool.ReturnToPool(activeEntity);
            }

            _combatEntitiesToRemove.Clear();
        }

        public static void RegisterCombatParticipant(Faction faction, Transform mainTransform, BoxCollider collider)
        {
            // A repeat registration in the same faction is ignored and keeps the first collider.
            if(_activeCombatEntities[(int)faction].ContainsKey(mainTransform))
            {
                return;
            }
            var combatEntity = _combatEntitiesPool.GetObject(true);
            combatEntity.Init(mainTransform, collider);

            _activeCombatEntities[(int)faction].Add(mainTransform, combatEntity);
        }

        /// <summary>
        /// Deferred to LateUpdate, so calling this from an OnAttackLanded handler does not change a
        /// dictionary that PerformConeAttack is enumerating.
        /// </summary>
        public static void RequestRemovalOfACombatParticipant(Faction faction, Transform participant)
        {
            _combatEntitiesToRemove.Add(new CombatEntityDefinition{Transform = participant, Faction = faction});
        }

        /// <summary>
        /// Checks only planar distance, inclusive of range; no faction, registration, height or
        /// damage bonus is involved, and the raw damage goes out with the event.
        /// </summary>
        public static bool PerformRangeAttack(Transform attacker, Transform target, int damage, float range)
        {
            if(Vector2.Distance(attacker.position.xz(), target.position.xz()) <= range)
            {
                OnAttackLanded.Invoke(attacker, target, damage);
                return true;
            }

            return false;
        }

        public struct ExternalFunctions
        {
            /// <summary>
            /// Returns a percentage bonus for the attacking faction; it has no default, so it must
            /// be set before PerformConeAttack.
            /// </summary>
            public Func<Faction, float> CalcDamageBonus;
        }

        public static void PerformConeAttack(Faction attackerFaction, AttackCone cone, int damage, out bool success)
        {
            success = false;
            // The bonus is rounded up: damage 10 with 25 gives 10 + ceil(2.5) = 13, and with -25
            // gives 10 + ceil(-2.5) = 8.
            var damageModifierPercentage = _externalFunctions.CalcDamageBonus(attackerFaction);
            damage += Mathf.CeilToInt(damage * (damageModifierPercentage / 100f));

            for (int i = 0; i < _activeCombatEntities.Length; i++) // iterate through factions
            {
                if ((int)attackerFaction == i)
                {
                    // Skip if attacking faction
                    continue;
                }

                // this is an enemy faction
                foreach (var entity in _activeCombatEntities[i])
                {
                    var targetCombatEntity = entity.Value;
                    
                    // Edge vectors of the sector: the forward direction rotated by minus and plus
                    // half the angle in the 2D plane and scaled to range; they depend only on the
                    // cone.
                    Vector2 attackRectBottomLeft =
                        (Quaternion.Euler(0f, 0f, -cone.Angle / 2f) * (Vector3)cone.ForwardDirectionXZ * cone.Range).xy();
                    Vector2 attackRectBottomRight =
                        (Quaternion.Euler(0f, 0f, cone.Angle / 2f) * (Vector3)cone.ForwardDirectionXZ * cone.Range).xy();

                    // The collider centre and size, taken on X and Z and used unscaled, give the
                    // footprint rectangle in the target's local frame.
                    Vector2 offset = targetCombatEntity.Collider.center.xz();
                    Vector2 rectSize = targetCombatEntity.Collider.size.xz();
                    Vector3 rotation = targetCombatEntity.MainTransform.eulerAngles;

                    // Unity's yaw turns the XZ plane opposite to how a Z rotation turns the XY
                    // plane, so the inverse of a Z rotation by the yaw reproduces the target's
                    // facing in these 2D coordinates.
                    var frozenTransformQuaternion = Quaternion.Inverse(Quaternion.Euler(0f, 0f, rotation.y));
                    var targetPos = targetCombatEntity.MainTransform.position.xz();

                    // Corners are built around the collider centre before rotating, so an
                    // off-centre collider swings around the transform's pivot.
                    Vector2 bottomLeft = offset + new Vector2(-rectSize.x / 2f, -rectSize.y / 2f);
                    Vector2 topRight = offset + new Vector2(rectSize.x / 2f, rectSize.y / 2f);
                    Vector2 bottomRight = offset + new Vector2(rectSize.x / 2f, -rectSize.y / 2f);
                    Vector2 topLeft = offset + new Vector2(-rectSize.x / 2f, rectSize.y / 2f);

                    bottomLeft = (Vector2)(frozenTransformQuaternion * (Vector3)bottomLeft);
                    bottomRight = (Vector2)(frozenTransformQuaternion * (Vector3)bottomRight);
                    topRight = (Vector2)(frozenTransformQuaternion * (Vector3)topRight);
                    topLeft = (Vector2)(frozenTransformQuaternion * (Vector3)topLeft);

                    // Shifts the rotated corners from the pivot into world XZ.
                    bottomLeft += targetPos;
                    topRight += targetPos;
                    bottomRight += targetPos;
                    topLeft += targetPos;

                    // The vertical test compares the collider's world bounds against the cone
                    // height plus and minus half its depth.
                    if (IsInRange(cone.AttackerWorldPositionXZ, cone.ForwardDirectionXZ, attackRectBottomLeft, attackRectBottomRight, frozenTransformQuaternion,
                         bottomLeft, bottomRight, topRight, topLeft,
                        targetCombatEntity.MainTransform.position.xz(),
                        cone.Range, 
                        targetCombatEntity.Collider.bounds.max.y, 
                        targetCombatEntity.Collider.bounds.min.y, 
                        cone.ConeWorldPositionY + (cone.ConeDepth / 2f), 
                        cone.ConeWorldPositionY - (cone.ConeDepth / 2f)))
                    {
                        Debug.Log($"Landed hit for {damage} damage!");
                        OnAttackLanded.Invoke(cone.AttackerTransform, targetCombatEntity.MainTransform, damage);
                        // success stays true once any target is hit, and later targets are still
                        // tested, so one attack can hit several.
                        success = true;
                    }

                }
            }
        }
        public static void DrawGizmos()
        {

        }

        public static void DrawGUI()
        {
        }
        /// <summary>
        /// Rejects on a vertical gap, then when the rectangle's nearest perimeter point lies beyond
        /// range, then accepts if any sector tip lies inside the rectangle or any corner or that
        /// nearest point lies inside the sector. The edge parameters are already range-scaled
        /// vectors relative to the attacker.
        /// </summary>
        private static bool IsInRange(Vector2 attackerPosition, Vector2 segmentForwardNormalizedDirection, Vector2 segmentStartNormalizedDirecton, Vector2 segmentEndNormalizedDirection, Quaternion targetRotation, Vector2 bottomLeft, Vector2 bottomRight, Vector2 topRight, Vector2 topLeft, Vector2 targetPosition, float range, float targetTopYPos, float targetBottomYPos, float attackerTopYPos, float attackerBottomYPos)
        {
            // Slabs that only touch at one height still count as overlapping, since only a strict
            // gap rejects.
            if (targetBottomYPos > attackerTopYPos) return false;
            if (attackerBottomYPos > targetTopYPos) return false;

            Vector2 nearestPoint = FindClosestPoint(targetRotation, attackerPosition, bottomLeft, topRight, targetPosition);

            if (Vector2.Distance(attackerPosition, nearestPoint) > range) return false;

            // Catches a rectangle that crosses the sector without containing any of its own
            // corners, by testing the tip along forward and the two edge ends.
            if (Math.IsPointInRectangle(bottomLeft, topLeft, topRight, (segmentForwardNormalizedDirection * range) + attackerPosition)) return true;
            if (Math.IsPointInRectangle(bottomLeft, topLeft, topRight, segmentStartNormalizedDirecton + attackerPosition)) return true;
            if (Math.IsPointInRectangle(bottomLeft, topLeft, topRight, segmentEndNormalizedDirection + attackerPosition)) return true;

            // Points are passed as offsets from the attacker because the sector is defined
            // relative to it.
            if (Math.CircleSegmentContainsPoint(range, segmentStartNormalizedDirecton, segmentEndNormalizedDirection, bottomLeft - attackerPosition)) return true;
            if (Math.CircleSegmentContainsPoint(range, segmentStartNormalizedDirecton, segmentEndNormalizedDirection, bottomRight - attackerPosition)) return true;
            if (Math.CircleSegmentContainsPoint(range, segmentStartNormalizedDirecton, segmentEndNormalizedDirection, topLeft - attackerPosition)) return true;
            if (Math.CircleSegmentContainsPoint(range, segmentStartNormalizedDirecton, segmentEndNormalizedDirection, topRight - attackerPosition)) return true;
            if (Math.CircleSegmentContainsPoint(range, segmentStartNormalizedDirecton, segmentEndNormalizedDirection, nearestPoint - attackerPosition)) return true;

            // An attacker standing inside the footprint may match nothing above; it then hits only
            // when the target's pivot lies less than 90 degrees from forward.
            if (Math.IsPointInRectangle(bottomLeft, topLeft, topRight, attackerPosition))
            {
                if (Vector3.Dot((targetPosition - attackerPosition).normalized, segmentForwardNormalizedDirection.normalized) > 0f) return true;
            }

            return false;
        }

        /// <summary>
        /// Works in the rectangle's unrotated frame. The inverse of the passed rotation undoes the
        /// corners' rotation about offset, so the perimeter search sees an axis-aligned box, and
        /// the result is rotated back and shifted to world space. With zero yaw, both rotations are
        /// identity and only the shift by offset applies.
        /// </summary>
        private static Vector2 FindClosestPoint(Quaternion rotation, Vector2 relativeToXZ, Vector2 bottomLeft, Vector2 topRight, Vector2 offset)
        {
            var inverseRotation = Quaternion.Inverse(rotation);
            Vector2 closestPoint = Math.GetNearestPointInPerimeter((inverseRotation * (Vector3)(relativeToXZ - offset)).xy(), (inverseRotation * (Vector3)(bottomLeft - offset)).xy(), (inverseRotation * (Vector3)(topRight - offset)).xy());

            closestPoint = (Vector2)(rotation * (Vector3)closestPoint); // unrotate
            closestPoint += offset;

            return closestPoint;
        }
    }
}
