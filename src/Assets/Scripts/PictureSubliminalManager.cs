/*
 * Flashes brief pictures in front of the main camera. A pool of PictureSubliminal objects is
 * spawned as camera children, and every Interval seconds the next one in turn gets a random
 * position, texture, scale, eye layer and stay time before it appears. Textures come either from
 * Resources in Start when OverrideForHardcoded is set, or from image files through
 * LoadSubliminalPictures. Both paths set running only once a texture exists, and Update does
 * nothing before that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;
using UnityEngine.XR;

public class PictureSubliminalManager : MonoBehaviour {
    public string resourcePath = "SubliminalPics";

    /// <summary>
    /// The textures each shown picture is drawn from at random; LoadSubliminalPicturesAsync
    /// replaces the whole list.
    /// </summary>
    public List<Texture>  textures;
    public List<PictureSubliminal> SublimPics;
    public GameObject SublimPicPrefab;
    public float Interval = 1f;
    public int SublimPicsToSpawn = 1;
    public int DebugIndex = 0;
    public bool DebugTrigger = false;

    public float FadeInTime = 0.1337f;
    public float FadeOutTime = 0.1337f;
    public float StayTime = 0.1337f;

    /// <summary>
    /// Override for StayTIme if bigger than 0, then rng is taken between these Values
    /// </summary>
    public float StayTimeMin = -1f;
    /// <summary>
    /// Override for StayTIme if bigger than 0, then rng is taken between these Values
    /// </summary>
    public float StayTimeMax = -1f;
    public float MaxAlpha = 1.0f;
    /// <summary>
    /// The next pool slot to show; it wraps to 0 at SublimPicsToSpawn.
    /// </summary>
    private int currentSublimIndex;

    private float countDown;

    public bool OverrideForHardcoded = false;

    public float minScale = 1f;
    public float maxScale = 2f;

    private bool running = false;

    // Use this for initialization
    void Start()
    {
        if (OverrideForHardcoded)
        {
            // The pool is spawned before loading, so if loading throws, the pool exists but
            // running stays false and nothing is shown.
            SpawnSublimanalPictures();
            countDown = Interval;
            try
            {
                if (textures == null || textures.Count == 0)
                {
                    textures = new List<Texture>();
                    // Loads every Texture under resourcePath in Resources; this only runs when no
                    // textures were assigned in the inspector.
                    IEnumerable<Texture> loadAll = Resources.LoadAll(resourcePath, typeof(Texture)).Cast<Texture>();//getting all pictures of a folder :D
                    foreach (var texture in loadAll)
                    {
                        Debug.Log(texture.name);
                        textures.Add(texture);
                    }
                }
                if (textures.Count > 0)
                {
                    running = true;
                }
            }
            catch (Exception e)
            {
                Debug.Log("Proper Method failed with the following exception: ");
                Debug.Log(e);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(!running)
            return;
        countDown -= Time.deltaTime;
        if (countDown < 0)
        {
            // Adding Interval rather than resetting keeps the leftover time, so overshooting a
            // frame does not shift the schedule.
            countDown += Interval;
            ShowNextSublim();
        }
        else if (DebugTrigger)
        {
            DebugTrigger = false;
            CheckAndIncreasePoolSize();
            ShowNextSublim();
        }
    }

    private void CheckAndIncreasePoolSize() {
        // The pool must cover how many pictures can overlap. Fade 0.1337 + 0.1337 plus stay 0.1337
        // is 0.4011 s; with Interval 0.1 that is 4.011, so the pool grows to 5, and with Interval
        // 1 it needs only 1.
        float closeTimeMin = FadeInTime + FadeOutTime + Mathf.Max(StayTimeMax,StayTime);
        float minPossiblePool = closeTimeMin / Interval;
        if((int)(minPossiblePool + 1) > SublimPicsToSpawn) {
            SublimPicsToSpawn = (int)(minPossiblePool + 1);
            SpawnSublimanalPictures();
        }
    }

    public void LoadSubliminalPictures(string[] allPicPaths) {
        StartCoroutine(LoadSubliminalPicturesAsync(allPicPaths));
    }

    private IEnumerator LoadSubliminalPicturesAsync(string[] allPicPaths) {
        textures = new List<Texture>();

        for (int i = 0; i < allPicPaths.Length; i++)
        {
            byte[] pngdata = System.IO.File.ReadAllBytes(allPicPaths[i]);
            // The 2x2 size is a placeholder that LoadImage replaces with the image's own size.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(pngdata);

            textures.Add(tex);
            yield return null;
        }
        
        countDown = Interval;

        if (textures.Count > 0)
        {
            // Never more pool slots than textures: with 3 textures and 5 requested, the pool gets
            // 3.
            SublimPicsToSpawn = Math.Min(textures.Count, SublimPicsToSpawn);
            SpawnSublimanalPictures();
            running = true;
        }
        yield return null;
    }

    /// <summary>
    /// StayTime itself is left unchanged, because ShowNextSublim picks from StayMin to StayMax
    /// whenever StayMin is above zero.
    /// </summary>
    public void SetSubliminalSettings(Session.SubliminalSettings settings) {
        FadeInTime = settings.FadeInTime;
        FadeOutTime = settings.FadeOutTime;
        StayTimeMin = settings.StayMin;
        StayTimeMax = settings.StayMax;
        MaxAlpha = settings.MaxOpacity;
        Interval = settings.Interval;
        minScale = settings.ScaleMin;
        maxScale = settings.ScaleMax;
    }

    private void ShowNextSublim()
    {
        SublimPics[currentSublimIndex].transform.localPosition = NewRandomSubliminalPosition();
        SublimPics[currentSublimIndex].minScale = minScale;
        SublimPics[currentSublimIndex].maxScale = maxScale;
        // Integer Random.Range excludes the upper bound, so any index from 0 to Count-1 can come
        // up.
        SublimPics[currentSublimIndex].SetTexture(textures[UnityEngine.Random.Range(0, textures.Count)]);

        // With an XR device present, half the pictures go to a single eye layer chosen 50/50. Each
        // eye alone then gets about a quarter of the pictures, and both eyes get the other half.
        if (XRDevice.isPresent)
        {
            if (UnityEngine.Random.value < 0.5)
            {
                SublimPics[currentSublimIndex].gameObject.layer = UnityEngine.Random.value < 0.5 ? LayerMask.NameToLayer("LeftEye") : LayerMask.NameToLayer("RightEye");
            }
            else
            {
                SublimPics[currentSublimIndex].gameObject.layer = 0; // default
            }
        } else
        {
            SublimPics[currentSublimIndex].gameObject.layer = 0; // default
        }

        var stayTime = StayTime;
        if(StayTimeMin > 0f) {
            stayTime = UnityEngine.Random.Range(StayTimeMin,StayTimeMax);
        }

        SublimPics[currentSublimIndex].FadeInTime = FadeInTime;
        SublimPics[currentSublimIndex].FadeOutTime = FadeOutTime;
        SublimPics[currentSublimIndex].MaxAlpha = MaxAlpha;
        SublimPics[currentSublimIndex].StayTime = stayTime;

        SublimPics[currentSublimIndex].Appear();
        currentSublimIndex++;
        // Wraps at SublimPicsToSpawn, which can be below SublimPics.Count because the list never
        // shrinks.
        if (currentSublimIndex >= SublimPicsToSpawn)
        {
            currentSublimIndex = 0;
        }
    }

    static Vector3 NewRandomSubliminalPosition()
    {
        // x is in [-2, 2], z is in [5, 7], and y has a size in [1, 3] with a random sign, so it
        // never falls inside (-1, 1). All values are relative to the camera parent.
        Vector3 position = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(5, 7f));
        if (UnityEngine.Random.Range(0, 2) == 1)
            position.y = -position.y;
        return position;
    }

    private void SpawnSublimanalPictures()
    {
        if (SublimPics == null)
            SublimPics = new List<PictureSubliminal>(SublimPicsToSpawn);

        // Adds only the missing slots, from the current count up to SublimPicsToSpawn, and keeps
        // existing pictures.
        for (int i = SublimPics.Count; i < SublimPicsToSpawn; i++)
        {
            var picObj = TorradorSceneManager.GetInstance().InstantiateSceneObject(SublimPicPrefab, Vector3.zero, Quaternion.identity);

            picObj.transform.SetParent(Camera.main.transform);
            // Integer Range gives -2 to 1 here; ShowNextSublim overwrites this position before a
            // picture appears.
            picObj.transform.localPosition = new Vector3(UnityEngine.Random.Range(-2, 2), UnityEngine.Random.Range(-2, 2), 6);
            picObj.transform.localRotation = Quaternion.identity;
            SublimPics.Add(picObj.GetComponent<PictureSubliminal>());
        }
    }
}
