/*
 * Line-of-sight tests against physics layers. CanSeePosition casts a ray from the eye toward the
 * target, limited to their distance, and is true when nothing in the mask is hit. CanSeeObject
 * also counts a hit on the target object or one of its children as visible.
 */
using Player;
using UnityEngine;

namespace BetterBots.Utils
{
    public static class PlayerAgentExtraExtensions
    {

        public static bool CanSeePosition(this PlayerAgent player, Vector3 eyePos, Vector3 targetPos, int layerMask, out RaycastHit hitInfo)
        {
            Ray ray = new Ray { origin = eyePos };
            Vector3 dirVec = targetPos - eyePos;
            float dist = dirVec.magnitude;
            // The vector is normalized by hand, reusing the distance already computed as the ray
            // length.
            dirVec /= dist;
            ray.direction = dirVec;
            return !Physics.Raycast(ray, out hitInfo, dist, layerMask);
        }

        public static bool CanSeeObject(this PlayerAgent player, Vector3 eyePos, GameObject targetObj)
        {
            Vector3 targetPos = targetObj.transform.position;
            // When the path is clear, the || short-circuits, so hitInfo is read only after an
            // actual hit.
            return player.CanSeePosition(eyePos, targetPos, LayerManager.MASK_WORLD, out var hitInfo) ||
                (hitInfo.transform.gameObject == targetObj || hitInfo.transform.IsChildOf(targetObj.transform));
        }
    }
}
