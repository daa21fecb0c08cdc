/*
 * Runs additive scene transitions behind a fading loading screen and tracks scene objects so they
 * can be destroyed. TransitionTo stores the target. If a scene is already loaded, the loading and
 * blackness canvases fade in and the current scene is unloaded. The sceneUnloaded event then calls
 * LoadNextScene, which destroys tracked objects and loads the target additively. The sceneLoaded
 * handler makes the target current, records its objects, activates it, configures the camera and
 * fades the canvases out. ShutDown fades to the quitting screen and then quits.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

public class TorradorSceneManager : MonoBehaviour
{
	/// <summary>
	/// Null until the first load completes; TransitionTo uses this to skip the fade and unload on
	/// the first transition.
	/// </summary>
	private string currentScene;
	private string nextScene;
	[SerializeField] private CanvasGroup LoadingCanvasGroup;
	[SerializeField] private CanvasGroup QuittingCanvasGroup;
	[SerializeField] private CanvasGroup BlacknessCanvasGroup;
	[SerializeField] private float LoadingFadeInTime = 0.25f;
	[SerializeField] private float LoadingFadeOutTime = 0.25f;

	/// <summary>
	/// Set by TransitionTo; the fade, unload and load handlers do nothing while it is false, so
	/// scene events not started here are ignored.
	/// </summary>
	private bool sceneProgression;

	/// <summary>
	/// Holds the current scene's objects plus those spawned through InstantiateSceneObject;
	/// CleanupRogueObjects destroys the live ones and empties the list before the next load.
	/// </summary>
	private List<WeakReference> SceneObjects = new List<WeakReference>();

	[SerializeField] private GameObject _playerObject;

	private Staredown GazerObject;

	public static TorradorSceneManager GetInstance()
	{
		// Searches the loaded scenes on every call and returns null when no instance exists.
		return FindObjectOfType<TorradorSceneManager>();
	}

	private void Start()
	{
		DOTween.Init();

		SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
		SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;

		GazerObject = FindObjectOfType<Staredown>();

		// The first transition finds currentScene empty, so "splash" loads at once with no fade.
		TransitionTo("splash");

		if (_playerObject == null)
		{
			Debug.LogError("player object not Set");
			Debug.Break();
		}
	}

	public void TransitionTo(string sceneName)
	{
		nextScene = sceneName;
		sceneProgression = true;
		if (!string.IsNullOrEmpty(currentScene))
		{
			FadeInLoadingScreen();
		}
		else
		{
			LoadNextScene();
		}

		// hide controllers on scene change
		TorradorVrManager torradorVrManager = FindObjectOfType<TorradorVrManager>();
		torradorVrManager.ShowControllers(false);
	}

	private void FadeInLoadingScreen()
	{
		LoadingCanvasGroup.gameObject.SetActive(true);
		BlacknessCanvasGroup.gameObject.SetActive(true);
		// Only the loading tween's completion starts the unload; the blackness tween runs
		// alongside it for the same duration.
		DOTween.To(() => LoadingCanvasGroup.alpha, (alpha) => LoadingCanvasGroup.alpha = alpha, 1f, LoadingFadeInTime)
			.OnComplete(OnFadeLoadingInCompleted);
		DOTween.To(() => BlacknessCanvasGroup.alpha, (alpha) => BlacknessCanvasGroup.alpha = alpha, 1f, LoadingFadeInTime);
	}

	private void OnFadeLoadingInCompleted()
	{
		if (sceneProgression)
		{
			// Completion raises sceneUnloaded, which continues the chain in LoadNextScene.
			SceneManager.UnloadSceneAsync(currentScene);
		}
	}

	private void SceneManagerOnSceneUnloaded(Scene scene)
	{
		LoadNextScene();
	}

	private void LoadNextScene()
	{
		if (sceneProgression)
		{
			// Runs before loading so objects tracked from the old scene, including spawned ones,
			// are destroyed first.
			CleanupRogueObjects();
			SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);
		}
	}

	private void AddAllNewSceneObjects(string sceneName)
	{
		List<GameObject> newSceneObjects = FindSceneObjects(sceneName);
		foreach (GameObject gameObject in newSceneObjects)
		{
			SceneObjects.Add(new WeakReference(gameObject));
		}
	}

	private List<GameObject> FindSceneObjects(string sceneName)
	{
		List<GameObject> newSceneObjects = new List<GameObject>();
		foreach (GameObject gameObject in FindObjectsOfType(typeof(GameObject)))
		{
			// Matches by scene name, so objects in other loaded scenes are skipped.
			if (gameObject.scene.name.Equals(sceneName))
			{
				newSceneObjects.Add(gameObject);
			}
		}

		return newSceneObjects;
	}

	private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (!sceneProgression)
		{
			return;
		}

		// Promotes the pending scene; nextScene is cleared until the next TransitionTo.
		currentScene = nextScene;
		nextScene = string.Empty;

		if (GazerObject != null)
		{
			GazerObject.gameObject.SetActive(true);
		}

		Scene newScene = SceneManager.GetSceneByName(currentScene);
		GameObject[] rootObjects = newScene.GetRootGameObjects();
		AddAllNewSceneObjects(currentScene);

		Debug.Log("rootGameObjects.Length = " + rootObjects.Length);
		Debug.Log("-> SceneObjects.Count = " + SceneObjects.Count);

		// Making the new scene active means later Instantiate calls place their objects in it.
		SceneManager.SetActiveScene(newScene);
		ManageCameraUpdate();
		FadeOutLoadingScreen();
	}

	private void ManageCameraUpdate()
	{
		TorradorCameraConfig[] cameraCfg = FindObjectsOfType<TorradorCameraConfig>();
		// With no config the camera is left as is; with more than one, the editor pauses and both
		// camera and canvas setup are skipped.
		if (cameraCfg.Length == 0)
		{
			// no camera config found, just continue with defaults

			return;
		}

		if (cameraCfg.Length > 1)
		{
			Debug.LogWarning("More than one CameraConfig!");
			Debug.Break();
			return;
		}

		cameraCfg[0].SetupCamera();

		// setup canvas
		Canvas[] canvases = FindObjectsOfType<Canvas>();
		foreach (Canvas canvas in canvases)
		{
			if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
			{
				// Points screen-space-camera canvases at Camera.main as it stands after
				// SetupCamera.
				canvas.worldCamera = Camera.main;
			}
		}
	}

	private void FadeOutLoadingScreen()
	{
		DOTween.To(() => LoadingCanvasGroup.alpha, (alpha) => LoadingCanvasGroup.alpha = alpha, 0f, LoadingFadeOutTime)
			.OnComplete(OnLoadingScreenGone);
		DOTween.To(() => BlacknessCanvasGroup.alpha, (alpha) => BlacknessCanvasGroup.alpha = alpha, 0f, LoadingFadeOutTime);
	}

	private void OnLoadingScreenGone()
	{
		// Canvases are deactivated only once their alpha reaches 0.
		LoadingCanvasGroup.gameObject.SetActive(false);
		BlacknessCanvasGroup.gameObject.SetActive(false);
	}

	private void CleanupRogueObjects()
	{
		Debug.Log("Before Cleanup: SceneObjects.Count = " + SceneObjects.Count);

		int destroyedObjectsCount = 0;
		for (int i = 0; i < SceneObjects.Count; i++)
		{
			// Only targets still alive are destroyed and counted; the list is cleared afterwards
			// either way.
			if (SceneObjects[i].IsAlive)
			{
				UnityEngine.Object.Destroy(SceneObjects[i].Target as UnityEngine.Object);
				destroyedObjectsCount++;
			}
		}

		SceneObjects.Clear();
		Debug.Log("cleaned up " + destroyedObjectsCount + " 'rogue' objects");
	}

	public GameObject InstantiateSceneObject(GameObject original, Vector3 position, Quaternion rotation)
	{
		GameObject result = Instantiate(original, position, rotation);
		// Tracked so the spawned object is destroyed at the next transition.
		SceneObjects.Add(new WeakReference(result));
		return result;
	}

	public void ShutDown()
	{
		// show before fading out
		BlacknessCanvasGroup.gameObject.SetActive(true);

		// The quit fade uses LoadingFadeOutTime, and Application.Quit runs when the quitting
		// canvas reaches alpha 1.
		DOTween.To(() => QuittingCanvasGroup.alpha, (alpha) => QuittingCanvasGroup.alpha = alpha, 1f, LoadingFadeOutTime)
			.OnComplete(OnQuitFadeOut);
		DOTween.To(() => BlacknessCanvasGroup.alpha, (alpha) => BlacknessCanvasGroup.alpha = alpha, 1f, LoadingFadeOutTime);
	}

	private static void OnQuitFadeOut()
	{
		Application.Quit();
	}

	public GameObject GetPlayer()
	{
		return _playerObject;
	}
}
