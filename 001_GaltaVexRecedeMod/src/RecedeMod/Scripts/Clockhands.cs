/*
 * Turns the number in CurrentTime into hour and minute hand angles each frame while Running.
 * ExecuteInEditMode makes Update run in the editor too. There the hands snap straight to their
 * angles; elsewhere they ease toward them.
 */
using UnityEngine;

namespace RecedeMod;

[ExecuteInEditMode]
public class Clockhands : MonoBehaviour
{
    public Transform HourHand = null;
    public Transform MinuteHand = null;
    public float HourHandDegreesPerHour = 30f;
    public float MinuteHandDegreesPerMinute = 6f;
    public float MinuteHandDegreesPerHour = 360f;
    public int NumberOfHours = 18;
    public float LengthOfHours = 60f;
    public float MaxTime = 1080f;
    public float RotationOffset = 0f;

    public float CurrentTime = 0f;
    public bool Running = false;

    public void Update()
    {
        if (!Running)
        {
            return;
        }

        // Calculate total hour component
        float total_hours = CurrentTime / LengthOfHours % NumberOfHours;
        float total_minutes = (CurrentTime % LengthOfHours) / LengthOfHours * 60f;

        // Angles are negated, so the hands turn against positive Z rotation: 2.5*30 = 75 gives -75
        // degrees, and 30*6 = 180 gives -180, plus RotationOffset.
        float target_hour = -(total_hours * HourHandDegreesPerHour) + RotationOffset;
        float target_minute = -(total_minutes * MinuteHandDegreesPerMinute) + RotationOffset;

        if (Application.isEditor)
        {
            HourHand.localRotation = Quaternion.Euler(0, 0, target_hour);
            MinuteHand.localRotation = Quaternion.Euler(0, 0, target_minute);
        }
        else
        {
            // Slerp eases toward the target by deltaTime*14 each frame, about 0.23 at 60 fps.
            // Slerp clamps this to 1 when frames are slow.
            HourHand.localRotation = Quaternion.Slerp(HourHand.localRotation, Quaternion.Euler(0, 0, target_hour), Time.deltaTime * 14f);
            MinuteHand.localRotation = Quaternion.Slerp(MinuteHand.localRotation, Quaternion.Euler(0, 0, target_minute), Time.deltaTime * 14f);
        }
    }
}
