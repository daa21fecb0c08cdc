/*
 * Shows and hides a VR menu by fading a CanvasGroup with DOTween, opening it on any key press or a
 * Cardboard magnet trigger. isMenuOpen and isMenuTransitioning gate input: nothing is handled
 * mid-fade, and while the menu is open a key press matters only in realign mode, where it ends the
 * realignment. The menu also drives the spiral lock setting through FxPositionManager and shows
 * the realign button only when the lock is off.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;




public class MenuManager : MonoBehaviour
{
    public bool ShouldDrawReticle = false;

    /// <summary>
    /// This is the menu gaze cursor.
    /// </summary>
    public Staredown GazerObject;

    private bool isMenuOpen = false;
    public GameObject MenuGameObject;

    [SerializeField]
    private GameObject GazerPrefab;

    [SerializeField]
    private VrUGuiToggle LockSpiralToHeadToggle;

    [SerializeField]
    private VrUGuiButton RealignButton;

    [SerializeField]
    private GameObject TapToSetText;

    private CanvasGroup menuFadingCanvasGroup;

    /// <summary>
    /// True from the start of a fade until its OnComplete callback; Update ignores input meanwhile.
    /// </summary>
    private bool isMenuTransitioning = false;

    public float FadeTimeSeconds = 0.5f;

    /// <summary>
    /// True between StartRealign and FinishRealign; the next key press ends the realignment.
    /// </summary>
    private bool isRealigning = false;

    // Use this for initialization
    void Start()
    {
        DG.Tweening.DOTween.Init();

        GeneralManager gen = FindObjectOfType<GeneralManager>();

        // A GeneralManager override can deactivate the menu object entirely, skipping all setup
        // below.
        if (gen != null && gen.overrideIsSet == true && gen.overrideNoMenu == true)
        {
            gameObject.SetActive(false);
            return;
        }



        if (GazerObject == null)
        {
            GazerObject = FindObjectOfType<Staredown>();
        }

        if (GazerObject != null)
        {
            GazerObject.gameObject.SetActive(false);
        }

        // The static trigger event is subscribed only when a CardboardMagnetSensor sits on this
        // object. OnDestroy unsubscribes regardless, which does nothing when no handler was added.
        var magSensor = GetComponent<CardboardMagnetSensor>();
        if(magSensor != null)
        {
            CardboardMagnetSensor.OnCardboardTrigger += OnCardBoardTrigger;
        }

        // A stored preference above 0 means the lock toggle starts on.
        int valFromPref = PlayerPrefs.GetInt(SettingsUiManager.lockSpiralToHeadPrefString, 0);
        LockSpiralToHeadToggle.IsOn = valFromPref > 0;

        // Calls the close callback directly so the menu starts hidden with the gaze cursor off.
        OnMenuClosed();
    }

    private void OnEnable()
    {
        if (GazerObject != null)
        {
            GazerObject.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        CardboardMagnetSensor.OnCardboardTrigger -= OnCardBoardTrigger;
    }

    private void OnCardBoardTrigger()
    {
        if (!isMenuOpen)
        {
            OpenMenu();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isMenuTransitioning)
        {
            return;
        }

        if (GetInputDown())
        {
            if (!isMenuOpen)
            {
                OpenMenu();
            }
            else if (isRealigning)
            {
                FinishRealign();
            }

        }
    }

    private bool GetInputDown()
    {
        return Input.anyKeyDown;
    }

    /// <summary>
    /// The menu object is activated after the tween starts. Raycast blocking is only switched on in
    /// OnMenuOpened, after the fade completes.
    /// </summary>
    private void OpenMenu()
    {
        isMenuTransitioning = true;
        CanvasGroup cg = getCanvasGroupForFading();
        DOTween.To(() => cg.alpha, (alpha) => cg.alpha = alpha, 1, FadeTimeSeconds).OnComplete(OnMenuOpened);
        MenuGameObject.SetActive(true);
    }

    private void OnMenuOpened()
    {
        isMenuTransitioning = false;

        CanvasGroup cg = getCanvasGroupForFading();
        cg.blocksRaycasts = true;

        if (GazerObject != null)
        {
            GazerObject.gameObject.SetActive(true);
        }

        isMenuOpen = true;
        var mVr = FindObjectOfType<TorradorVrManager>();
        mVr.ShowControllers(true);
    }

    public void CloseMenu()
    {
        // Raycasts are disabled before the fade-out so the menu cannot be clicked while it
        // disappears.
        isMenuTransitioning = true;
        CanvasGroup cg = getCanvasGroupForFading();
        cg.blocksRaycasts = false;
        DOTween.To(() => cg.alpha, (alpha) => cg.alpha = alpha, 0, FadeTimeSeconds).OnComplete(OnMenuClosed);
        if (GazerObject != null)
        {
            GazerObject.gameObject.SetActive(false);
        }

        var mVr = FindObjectOfType<TorradorVrManager>();
        mVr.ShowControllers(false);
    }

    private void OnMenuClosed()
    {
        isMenuTransitioning = false;

        if (GazerObject != null)
        {
            GazerObject.gameObject.SetActive(false);
        }
        MenuGameObject.SetActive(false);
        isMenuOpen = false;
    }

    private CanvasGroup getCanvasGroupForFading()
    {
        if (menuFadingCanvasGroup == null)
        {
            // Passing true includes inactive children, since the menu object may still be inactive
            // on first use.
            menuFadingCanvasGroup = MenuGameObject.GetComponentInChildren<CanvasGroup>(true);
        }

        return menuFadingCanvasGroup;
    }

    /// <summary>
    /// Called when the lock toggle changes. Locked uses LockSpiralToHead; unlocked re-aligns once
    /// and shows the realign button.
    /// </summary>
    public void UpdateLock()
    {
        var fxManager = FindObjectOfType<FxPositionManager>();

        if (LockSpiralToHeadToggle.IsOn)
        {
            fxManager.LockSpiralToHead();
        }
        else
        {
            fxManager.RealignSpiralToHead();
        }


        RealignButton.gameObject.SetActive(!LockSpiralToHeadToggle.IsOn);
    }

    /// <summary>
    /// Dims the menu to 0.25 and turns off its raycasts while the tap prompt shows. The spiral
    /// stays locked to the head until FinishRealign re-aligns it on the next key press.
    /// </summary>
    public void StartRealign()
    {
        CanvasGroup cg = getCanvasGroupForFading();
        cg.blocksRaycasts = false;
        cg.alpha = 0.25f;
        TapToSetText.SetActive(true);
        isRealigning = true;

        var fxManager = FindObjectOfType<FxPositionManager>();
        fxManager.LockSpiralToHead();
    }

    private void FinishRealign()
    {
        Debug.Log("FinishRealign...");
        CanvasGroup cg = getCanvasGroupForFading();
        cg.blocksRaycasts = true;
        cg.alpha = 1;
        TapToSetText.SetActive(false);
        isRealigning = false;

        var fxManager = FindObjectOfType<FxPositionManager>();
        fxManager.RealignSpiralToHead();
    }

    /// <summary>
    /// Dims the menu and turns off its raycasts, then asks QuitSessionOnEscape, if one exists, to
    /// exit the session.
    /// </summary>
    public void OnClickQuit()
    {
        CanvasGroup cg = getCanvasGroupForFading();
        cg.blocksRaycasts = false;
        cg.alpha = 0.25f;


        QuitSessionOnEscape qos = FindObjectOfType<QuitSessionOnEscape>();
        if (qos)
        {
            qos.ExitSession();
        }
    }
}
