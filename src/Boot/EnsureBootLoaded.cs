using UnityEngine;
using UnityEngine.SceneManagement;

namespace Elbevo.Boot
{
    /// <summary>
    /// Attach to ANY GameObject in ANY scene.
    /// On Awake(), guarantees that <see cref="BootSceneName" /> is loaded.
    /// If the boot scene is already present it does nothing.
    /// </summary>
    [DefaultExecutionOrder(-2000000000)]          // fire *before* most gameplay scripts
    public class EnsureBootLoaded : MonoBehaviour
    {
        /// <summary>
        /// Must match a scene name in the build settings. Loading by name only finds scenes added
        /// there.
        /// </summary>
        private const string BootSceneName = "Boot";

        /// <summary>
        /// LoadScene does not finish inside Awake. The boot scene's objects appear once the load
        /// completes on a later frame.
        /// </summary>
        private void Awake()
        {
            // Already inside the boot scene? ->  nothing to do
            if (SceneManager.GetSceneByName(BootSceneName).isLoaded)
                return;

            // Always additive  never tear down the current test scene
            SceneManager.LoadScene(BootSceneName, LoadSceneMode.Additive);
        }
    }
}
