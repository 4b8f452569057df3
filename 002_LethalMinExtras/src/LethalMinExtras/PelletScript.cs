/*
 * Defines a grabbable pellet whose Pikmin type can be set at runtime. SetColorFromType records the
 * preferred type on the child PikminItemSettings, tints the child sprite at once and fades the
 * main material to the type colour over half a second. DisableLatch turns off the child latch
 * trigger, also finding it while inactive.
 */
using System.Collections;
using GameNetcodeStuff;
using LethalMin;
using Unity.Netcode;
using UnityEngine;

namespace LethalMinExtras
{
    public class PelletItem : GrabbableObject
    {
        public void SetColorFromType(PikminType type)
        {
            var pikminItemSettings = GetComponentInChildren<PikminItemSettings>();
            pikminItemSettings.PerferedType = type;
            GetComponentInChildren<SpriteRenderer>().color = type.PikminPrimaryColor;
            StartCoroutine(fadeBetweenColors(mainObjectRenderer.material.color, type.PikminPrimaryColor, 0.5f));
        }
        private IEnumerator fadeBetweenColors(Color startColor, Color endColor, float duration)
        {
            float elapsedTime = 0f;
            while (elapsedTime < duration)
            {
                // At 0.25 s of 0.5 the colour is halfway; the final assignment after the loop
                // lands exactly on the end colour.
                mainObjectRenderer.material.color = Color.Lerp(startColor, endColor, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            mainObjectRenderer.material.color = endColor;
        }

        public void DisableLatch()
        {
            var latchTrigger = GetComponentInChildren<PikminLatchTrigger>(true);

            if (latchTrigger != null)
            {
                latchTrigger.SetLatchActive(false);
            }
        }
    }
}
