/*
 * Shows a rotating pool of TextSubliminal clones, parented to the main camera, one every Interval
 * seconds. Each show moves the next pooled item to a random spot in the spawn box, gives it a
 * random line from subliminals, copies the current fade, opacity, stay and scale settings into it
 * and calls Appear. SetSubliminalSettings takes session values and grows the pool so an item is
 * not reused while still fading; the pool never shrinks.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextSubliminalsManager : MonoBehaviour {

    public string[] subliminals = new string[]{
       "Work harder",
       "Get things done",
       "Get rid of debt",
       "Save money",
       "Pay bills timely",
       "Be happy",
    };

    public float Interval = 1f;
    public int SublimTextsToSpawn = 1;

    public float FadeInTime = 0.4f;
    public float FadeOutTime = 0.4f;
    public float StayTime = 0.1337f;
    /// <summary>
    /// A StayTimeMin above 0 switches to a random stay between StayTimeMin and StayTimeMax; the -1
    /// defaults keep the fixed StayTime.
    /// </summary>
    public float StayTimeMin = -1f;
    public float StayTimeMax = -1f;
    public float MaxAlpha = 0.3f;

    public float minScale = 1f;
    public float maxScale = 1f;

    public List<TextSubliminal> SublimTexts;
    public GameObject SublimTextPrefab;

    public float spawnPosMinX = -2;
    public float spawnPosMaxX = 2;
    public float spawnPosMinY = -2;
    public float spawnPosMaxY = 2;
    public float spawnPosMinZ = 5;
    public float spawnPosMaxZ = 7;

    private int currentSublimIndex;
    private float countDown;
    public int DebugIndex;
    public bool DebugTrigger;

    void Start()
    {
        this.SpawnSublimanalTexts();

        this.countDown = Interval;
    }

    // Update is called once per frame
    void Update () {

        countDown -= Time.deltaTime;
        if(countDown < 0)
        {
            // Adding Interval instead of resetting keeps the schedule from drifting; at most one
            // item is shown per frame.
            countDown += Interval;
            this.ShowNextSublim();
        }
        else if(DebugTrigger)
        {
            DebugTrigger = false;
            this.CheckAndIncreasePoolSize();
            this.ShowNextSublim(); 
        }
    }

    private void CheckAndIncreasePoolSize()
    {
        // Pool size = item lifetime / Interval + 1, truncated. Example: 0.4 + 0.4 + 0.1337 =
        // 0.9337 s with Interval 0.25 gives 3.73 + 1, so 4 items; with Interval 1 it gives 1.
        float duration = FadeInTime + FadeOutTime + Mathf.Max(StayTimeMax, StayTime);
        float necessaryPoolSize = duration / Interval;
        if ((int)(necessaryPoolSize + 1) > SublimTextsToSpawn)
        {
            SublimTextsToSpawn = (int)(necessaryPoolSize + 1);
            this.SpawnSublimanalTexts();
        }
    }

    public void SetupWithNewSublims(string newlineSeperatedSubliminals)
    {
        // Splits on '\n' only, so a trailing newline adds an empty line and Windows line ends keep
        // their '\r'.
        subliminals  = newlineSeperatedSubliminals.Split('\n');            
    }

    public void SetSubliminalSettings(Session.SubliminalSettings settings)
    {
        FadeInTime = settings.FadeInTime;      
        FadeOutTime = settings.FadeOutTime;

        StayTimeMin = settings.StayMin;
        StayTimeMax = settings.StayMax;
        MaxAlpha = settings.MaxOpacity;

        Interval = settings.Interval;

        minScale = settings.ScaleMin;
        maxScale = settings.ScaleMax;

        this.CheckAndIncreasePoolSize();
    }

    private void ShowNextSublim()
    {
        if(SublimTexts.Count <= 0)
        {
            return;
        }

        SublimTexts[currentSublimIndex].transform.localPosition = new Vector3(Random.Range(spawnPosMinX, spawnPosMaxX)
                , Random.Range(spawnPosMinY, spawnPosMaxY)
                , Random.Range(spawnPosMinZ, spawnPosMaxZ)
           );
            
        SublimTexts[currentSublimIndex].SetText(subliminals[Random.Range(0, subliminals.Length)]);

        // With an XR device present, half the items go to the LeftEye or RightEye layer at even
        // odds; the rest use layer 0.
        if(UnityEngine.XR.XRDevice.isPresent && Random.value < 0.5)
        {
            SublimTexts[currentSublimIndex].gameObject.layer = (Random.value < 0.5) ? LayerMask.NameToLayer("LeftEye") : LayerMask.NameToLayer("RightEye");
        }
        else
        {
            SublimTexts[currentSublimIndex].gameObject.layer = 0;
        }
        float staytime = StayTime;
        if (StayTimeMin > 0)
        {
            staytime = Random.Range(StayTimeMin, StayTimeMax);
        }

        SublimTexts[currentSublimIndex].FadeInTime = FadeInTime;
        SublimTexts[currentSublimIndex].FadeOutTime = FadeOutTime;
        SublimTexts[currentSublimIndex].MaxAlpha = MaxAlpha;
        SublimTexts[currentSublimIndex].StayTime = staytime;
        SublimTexts[currentSublimIndex].minScale = minScale;
        SublimTexts[currentSublimIndex].maxScale = maxScale;

        SublimTexts[currentSublimIndex].Appear();

        currentSublimIndex++;
        // Wraps at SublimTextsToSpawn, cycling through the pool in order.
        if(currentSublimIndex >= SublimTextsToSpawn)
        {
            currentSublimIndex = 0;
        }
    }

    private void SpawnSublimanalTexts()
    {
        if (this.SublimTexts == null)
        {
            this.SublimTexts = new List<TextSubliminal>(this.SublimTextsToSpawn);
        }
        // Starts at the current count, so repeated calls only add the missing clones.
        for (int i = this.SublimTexts.Count; i < SublimTextsToSpawn; i++)
        {
            GameObject clone = TorradorSceneManager.GetInstance().InstantiateSceneObject(this.SublimTextPrefab, Vector3.zero, Quaternion.identity);

            clone.transform.SetParent(Camera.main.transform);
            // Integer Random.Range excludes the maximum, so x and y fall in -2..1; ShowNextSublim
            // replaces this position anyway.
            clone.transform.localPosition = new Vector3(Random.Range(-2, 2), Random.Range(-2, 2), 6);
            clone.transform.localRotation = Quaternion.identity;
            this.SublimTexts.Add(clone.GetComponent<TextSubliminal>());
        }
    }
}
