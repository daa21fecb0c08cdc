/*
 * Treats each child of this object as a spiral and keeps one of them active. NextSpiral cycles
 * through them, fading the screen out and back in when a ScreenFader exists; the busy flag drops
 * calls made during a fade. SetSpiral picks a spiral by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpiralChanger : MonoBehaviour {
    [SerializeField]
    private ScreenFader ScreenFader;
    private bool busy = false;
    private List<GameObject> spirals = new List<GameObject>();
    private int activechild = -1;

    // Use this for initialization
    void Start() {
        // If SetSpiral already filled the list, Start keeps that selection instead of forcing the
        // first child.
        if (spirals.Count==0) {
            BuildSpiralsArray();
            activechild = 0;
            spirals[activechild].SetActive(true);
        }

        ScreenFader = GameObject.FindObjectOfType<ScreenFader>();
    }

    void BuildSpiralsArray() {
        int childcount = this.transform.childCount;
        for (int i = 0; i < childcount; i++) {
            spirals.Add(this.transform.GetChild(i).gameObject);
        }
    }

    public void NextSpiral() {
        if (ScreenFader == null) {
            SetNextSpiral();
            return;
        }

        if (busy) {
            return;
        }

        busy = true;
        // SetNextSpiral runs once the fade-out completes, and busy clears after the fade-in.
        ScreenFader.FadeOut(0.125f, SetNextSpiral);
    }

    private void SetNextSpiral() {
        spirals[activechild].SetActive(false);

        activechild++;
        if (activechild >= spirals.Count) {
            activechild = 0;
        }
        spirals[activechild].SetActive(true);

        if (ScreenFader != null) {
            ScreenFader.FadeIn(0.125f, () => busy = false);
        }
    }

    public void SetSpiral(string prefabName) {
        if (spirals.Count == 0) {
            BuildSpiralsArray();
        }

        // Matches child names case-insensitively. With duplicate names, the last match stays
        // active. With no match, the previously active spiral, or else the first child, is shown.
        var name = prefabName.ToLowerInvariant();
        var filterindex = -1;
        for (int i = 0; i < spirals.Count; i++) {
            if (spirals[i].name.ToLowerInvariant().Equals(name)) {
                filterindex = i;
                spirals[filterindex].SetActive(true);
                activechild = i;
            }
            else {
                spirals[i].SetActive(false);
            }
        }

        if (filterindex == -1) {
            if (activechild == -1) {
                activechild = 0;
            }

            spirals[activechild].SetActive(true);
        }
    }
}
