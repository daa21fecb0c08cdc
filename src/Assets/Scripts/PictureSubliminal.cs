/*
 * A picture that stays invisible until Appear uses DOTween to fade its material up to MaxAlpha,
 * hold it, and fade it back to zero. SetTexture swaps the image and rescales the object to a
 * random size that keeps the texture's aspect ratio.
 */
using UnityEngine;
using DG.Tweening;

public class PictureSubliminal : Subliminal
{
    public enum Mode {
        Mode_Default
    }

    public bool debugAppear;
    public Mode RenderMode;
    public float FadeInTime = 0.1337f;
    public float FadeOutTime = 0.1337f;
    public float StayTime = 0.1337f;
    public float MaxAlpha = 1.0f; 

    public float minScale = 1f;
    public float maxScale = 2f;

    void Start() {
        DOTween.Init();
        switch (RenderMode) {
        case Mode.Mode_Default:
            Material mat = GetComponent<Renderer>().material;
            // White with zero alpha, so the picture is hidden until Appear runs.
            mat.color = new Color(1f,1f,1f,0f);
            break;
        }
    }

    void Update() {
        if(debugAppear) {
            // Cleared first, so one inspector toggle plays the picture only once.
            debugAppear = false;
            Appear(FadeInTime,StayTime, FadeOutTime);
        }
    }

    public void Appear(float fadeIn, float stay, float fadeout) {
        switch (RenderMode) {
        case Mode.Mode_Default:
            Material mat = gameObject.GetComponent<Renderer>().material;
            DOTween.To(()=>mat.color,x=> mat.color = x, new Color(1f,1f,1f,MaxAlpha), fadeIn);
            // Delayed by stay + fadeIn so it begins when the fade-in ends. With 0.1337 for each
            // time, the picture is gone after 0.4011 s.
            DOTween.To(()=>mat.color,x=> mat.color = x, new Color(1f,1f,1f,0f), fadeout).SetDelay(stay + fadeIn);
            break;
        default:
            break;
        }
    }

    public void SetTexture (Texture texture2D){
        if(RenderMode == Mode.Mode_Default)
        {
            var mat = gameObject.GetComponent<Renderer>().material;
            mat.mainTexture = texture2D;
            float height = texture2D.height;
            float width = texture2D.width;
            float generalScale = UnityEngine.Random.Range(minScale, maxScale);
            // The longer side gets generalScale. A 200x100 texture with scale 1.5 gives (1.5,
            // 0.75, 1.5), and square textures take the else branch.
            if(height > width)
                transform.localScale = new Vector3(generalScale * width / height,generalScale, generalScale);
            else
                transform.localScale = new Vector3(generalScale, generalScale * height / width, generalScale);
        }
    }

    public void Appear() {
        Appear(FadeInTime,StayTime,FadeOutTime);
    }
}
