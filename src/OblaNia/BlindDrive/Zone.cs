/*
 * Base hooks for zones: Enter, Continue and Exit return a duration, zero by default, and Crash
 * does nothing.
 */
using UnityEngine;

namespace OblaNia.BlindDrive
{
  public abstract class Zone : MonoBehaviour
  {
    public virtual float Enter() { return 0f; }
    public virtual float Continue() { return 0f; }
    public virtual float Exit() { return 0f; }

    public virtual void Crash() { }
  }
}
