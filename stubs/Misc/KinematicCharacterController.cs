// Stand-in for the character controller library (KinematicCharacterController): the motor that keeps
// a character on the ground until it is told to let go for a while.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float ungroundedUntil;

        public void ForceUnground(float time = 0.1f)
        {
            ungroundedUntil = Mathf.Max(ungroundedUntil, Time.time + time);
        }
    }
}
