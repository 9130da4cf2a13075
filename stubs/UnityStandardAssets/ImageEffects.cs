// Stand-in for Unity's standard assets (UnityStandardAssets.ImageEffects), written from this game's callers; they do
// nothing (the renderer's part), the game only switches them off.
namespace UnityStandardAssets.ImageEffects
{
    public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour
    {
    }

    public class Twirl : UnityEngine.MonoBehaviour
    {
    }
}
