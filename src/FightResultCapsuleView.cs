/*
 * Displays a crate model that wobbles gently and, when it starts, slides the camera in from a
 * sideways offset. Start sets spin, which lets Update rotate the crate every frame. Start also
 * stops the flares, tweens the camera and, once the tween finishes, plays the flares and raises
 * OnComplete. SetCrateModel and SetColor fill the crate container, and Hide and Show toggle the
 * whole object.
 */
using System;
using Pellabex.Utils;
using MKGlowSystem;
using UnityEngine;

public class FightResultCapsuleView : MonoBehaviour 
{
    [SerializeField]
    private Transform crateRotationTransform;

    [SerializeField]
	private Transform crateContainer;

    [SerializeField]
    private Transform camera;

    [SerializeField]
    private ParticleSystem flares;

    public event Action OnComplete;

    private bool spin;

    void Update() 
    {
        if (!spin) 
        {
            return;
        }

        // Unscaled time keeps the wobble going when Time.timeScale is zero; the axes use rates of
        // 0.5, 0.75 and 1 radian per second, and each angle stays within plus or minus 3 degrees.
        float x = (Mathf.Sin(Time.unscaledTime * 0.5f)) * 3;
        float y = (Mathf.Sin(Time.unscaledTime * 0.75f)) * 3;
        float z = (Mathf.Cos(Time.unscaledTime)) * 3;

        crateRotationTransform.localRotation = Quaternion.Euler(x, y, z);
    }

    void Start() 
    {
        spin = true;

        // On OpenGL2 the camera's glow component is switched off, but only if the camera has one.
        if (Pellabex.Quaneno.GraphicsUtils.IsOpenGL2) 
        {
            MKGlow mkGlow = camera.GetComponent<MKGlow>();
            if (mkGlow != null) 
            {
                mkGlow.enabled = false;
            }
        }

        // move camera, stop the particle effect while the camera moves, then play them
        GoTween cameraTween = camera.transform.localPositionFrom(0.5f, new Vector3(1.0f, 0, 0), true);
        cameraTween.easeType = GoEaseType.SineOut;

        flares.Stop();
        // OnComplete is raised only once, when the tween finishes, so handlers added after that
        // are never called.
        cameraTween.setOnCompleteHandler((t) => 
        {
            t.destroy();
            flares.Play();

            if (OnComplete != null) 
            {
                OnComplete();
            }
        });
	}

    public void SetColor(Color colorA, Color colorB)
    {
        // Shader.EnableKeyword is global, so rim lighting is turned on for every shader using this
        // keyword, not only this crate.
        Shader.EnableKeyword(ShaderKeywords.RIM_LIGHT);

        Pellabex.Quaneno.CrateAssetBuilder.SetColors(crateContainer.gameObject, colorA, colorB);
    }

    public void SetCrateModel(string crateModel, Texture crateTexture) 
    {
        GameObject crate = Pellabex.Quaneno.CrateAssetBuilder.SetCrateModel(crateContainer.gameObject, crateModel, crateTexture);

        // disable the animator
	    Destroy(crate.GetComponent<Animator>());
    }

    public void Hide() 
    {
        gameObject.SetActive(false);
    }

    public void Show() 
    {
        gameObject.SetActive(true);
    }
}
