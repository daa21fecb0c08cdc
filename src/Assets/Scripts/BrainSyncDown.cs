using System;
using UnityEngine;

/// <summary>
/// mind sync: a binaural beat (Sinus) and a slow strobe, whose beat frequency goes down linearly
/// from StartFrequency to EndFrequency over the session time.
/// Sinus and Strobe are switched on and off by their GameObjects, so they need objects of their own.
/// </summary>
public class BrainSyncDown : MonoBehaviour {
    public Sinus Sinus;
    public Renderer Strobe;
    public float StrobeMaxAlpha = 0.5f;

    public float StartFrequency = 12f;
    public float EndFrequency = 4f;

    /// <summary>
    /// seconds to go down over in an endless session, the frequency holds after that
    /// </summary>
    public float DefaultLength = 600f;

    private bool wantsBinauralBeats;
    private bool wantsSlowStrobe;
    private bool soundOn;
    private bool strobeOn;
    private bool running;
    private float sessionTime = -1f;
    private float timer;
    private float strobePhase;

    void Awake() {
        SetOutputs(false, false); // quiet until the session starts
    }

    public void InitFromFileSettings(Session.MindSyncSettings settings) {
        wantsBinauralBeats = settings.UseBinauralBeats;
        wantsSlowStrobe = settings.UseSlowStrobe;
    }

    /// <summary>
    /// seconds to go down over, -1 = endless
    /// </summary>
    public void SetSessionTime(float seconds) {
        sessionTime = seconds;
    }

    public void StartNow() {
        bool sfxAllowed = PlayerPrefs.GetInt(SettingsUiManager.brainSyncSfxPrefString, 1) > 0;
        bool vfxAllowed = PlayerPrefs.GetInt(SettingsUiManager.brainSyncVfxPrefString, 1) > 0;
        SetOutputs(wantsBinauralBeats && sfxAllowed, wantsSlowStrobe && vfxAllowed);

        timer = 0f;
        strobePhase = 0f;
        running = true;
        ShowFrequency(StartFrequency);
    }

    /// <summary>
    /// built-in sessions want both
    /// </summary>
    public void HardcodedSessionStartNow() {
        wantsBinauralBeats = true;
        wantsSlowStrobe = true;
        StartNow();
    }

    void Update() {
        if (!running) {
            return;
        }
        timer += Time.deltaTime;
        float length = sessionTime > 0 ? sessionTime : DefaultLength;
        float progress = Mathf.Min(1f, timer / length);
        float frequency = StartFrequency + (EndFrequency - StartFrequency) * progress;

        strobePhase = (strobePhase + frequency * Time.deltaTime) % 1f;
        ShowFrequency(frequency);
    }

    private void ShowFrequency(float frequency) {
        if (soundOn) {
            Sinus.BinauralFrequency = frequency;
        }
        if (strobeOn) {
            Color color = Strobe.material.color;
            color.a = StrobeMaxAlpha * 0.5f * (1f - (float)Math.Cos(2f * Mathf.PI * strobePhase));
            Strobe.material.color = color;
        }
    }

    private void SetOutputs(bool sound, bool strobe) {
        soundOn = sound && Sinus != null;
        strobeOn = strobe && Strobe != null;
        if (Sinus != null) {
            Sinus.gameObject.SetActive(soundOn);
        }
        if (Strobe != null) {
            Strobe.gameObject.SetActive(strobeOn);
        }
    }
}
