/*
 * Deactivates its GameObject at Start and on each enable unless whether the current platform is
 * listed matches activeOnMaskInclusion. With true and only Android listed, it turns itself off on
 * Windows.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformDependendGameObject : MonoBehaviour {
    [SerializeField] 
    private bool activeOnMaskInclusion;

    [SerializeField] 
    private List<RuntimePlatform> platformFilterMask = new List<RuntimePlatform>();
    
    private void Start()
    {
        DeactivateIfNeedBe();
    }

    private void OnEnable()
    {
        DeactivateIfNeedBe();
    }

    private void DeactivateIfNeedBe()
    {
        if (activeOnMaskInclusion == platformFilterMask.Contains(Application.platform))
        {
            return;
        }
        gameObject.SetActive(false);
    }
}
