/*
 * Loads the scene named "app" as soon as this component starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OblaNia.BlindDrive {
    public class Loader : MonoBehaviour {
        void Start() {
            SceneManager.LoadScene("app");
        }
    }
}
