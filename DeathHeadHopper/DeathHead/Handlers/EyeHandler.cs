/*
 * Drives the head's eye material and spot light in LateUpdate once the game's own eye flash has
 * finished. The colour blends toward the game's negative colour while any registered negative
 * condition holds. Brightness then comes either from random flicker pulses, when the config allows
 * it and any flicker condition holds, or from a steady shine ramp. Other code adds the condition
 * callbacks to the two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeathHeadHopper.Managers;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

public class EyeHandler : MonoBehaviour
{
	[Space]
	public Color eyeColor = new Color(1f, 0.9047236f, 0.5801887f);

	public Color eyeLightColor = new Color(1f, 0.6744879f, 0.3820755f);

	[Space]
	public float eyeShineIntensity = 1.2f;

	public float eyeLightRange = 8f;

	[Space]
	public float eyeFlickerIntensity = 0.8f;

	[Range(0f, 1f)]
	public float eyeFlickerColorMultiplier = 1f;

	public float eyeFlickerSpeed = 8f;

	public float eyeFlickerMinDelay = 0.1f;

	public float eyeFlickerMaxDelay = 1f;

	private DeathHeadController controller;

	private PlayerDeathHead deathHead;

	private float eyeWarningLerp;

	private float eyeShineLerp;

	internal List<Func<bool>> eyeFlickerConditions = new List<Func<bool>>();

	internal List<Func<bool>> eyeNegativeConditions = new List<Func<bool>>();

	private AnimationCurve eyeFlickerCurve;

	private float nextFlickerTimer;

	private float eyeFlickerLerp = 1f;

	protected void Awake()
	{
		controller = GetComponent<DeathHeadController>();
		deathHead = controller.deathHead;
		eyeFlickerCurve = AssetManager.instance.animationCurveInOut;
		deathHead.eyeFlashLight.transform.localPosition = new Vector3(0f, 0.13f, 0.008f);
		// The eye light becomes a hard-shadowed 120-degree spot and starts at zero intensity until
		// one of the effects raises it.
		deathHead.eyeFlashLight.type = LightType.Spot;
		deathHead.eyeFlashLight.spotAngle = 120f;
		deathHead.eyeFlashLight.shadows = LightShadows.Hard;
		deathHead.eyeFlashLight.range = eyeLightRange;
		deathHead.eyeFlashLight.color = eyeLightColor;
		deathHead.eyeFlashLight.intensity = 0f;
	}

	protected void LateUpdate()
	{
		// While the game's flash is still running, the shine resets so it ramps up again
		// afterwards.
		if (!deathHead.eyeFlash || deathHead.eyeFlashLerp >= 1f)
		{
			deathHead.eyeFlash = false;
			EyeColor();
			if (DHHConfigManager.flashLightFlicker.Value && eyeFlickerConditions.Any(x => x()))
			{
				EyeFlicker();
			}
			else
			{
				EyeFlash();
			}
		}
		else
		{
			eyeShineLerp = 0f;
		}
	}

	private void EyeColor()
	{
		if (eyeNegativeConditions.Any(x => x()))
		{
			// At 2 per second the warning colour fades fully in or out in 0.5 s.
			eyeWarningLerp = Mathf.Min(eyeWarningLerp + 2f * Time.deltaTime, 1f);
		}
		else if (eyeWarningLerp > 0f)
		{
			eyeWarningLerp = Mathf.Max(eyeWarningLerp - 2f * Time.deltaTime, 0f);
		}
		Color materialColor = Color.Lerp(eyeColor, deathHead.eyeFlashNegativeColor, eyeWarningLerp);
		Color lightColor = Color.Lerp(eyeLightColor, deathHead.eyeFlashNegativeColor, eyeWarningLerp);
		deathHead.eyeMaterial.SetColor(deathHead.eyeMaterialColor, materialColor);
		deathHead.eyeFlashLight.color = lightColor;
	}

	private void EyeFlicker()
	{
		eyeShineLerp = 0f;
		// A shine that reached 1 left the light inactive; the flicker needs it lit.
		deathHead.eyeFlashLight.gameObject.SetActive(true);
		nextFlickerTimer -= Time.deltaTime;
		if (nextFlickerTimer <= 0f)
		{
			eyeFlickerLerp = 0f;
			// A new pulse starts after a random delay between the min and max delay settings.
			nextFlickerTimer = UnityEngine.Random.Range(eyeFlickerMinDelay, eyeFlickerMaxDelay);
		}
		if (eyeFlickerLerp < 1f)
		{
			eyeFlickerLerp = Mathf.Min(eyeFlickerLerp + eyeFlickerSpeed * Time.deltaTime, 1f);
			// Maps progress to a triangle that rises 0 to 1 and falls back; at speed 8 one pulse
			// lasts 0.125 s.
			float time = ((eyeFlickerLerp <= 0.5f) ? eyeFlickerLerp : (1f - eyeFlickerLerp)) * 2f;
			deathHead.eyeMaterial.SetFloat(deathHead.eyeMaterialAmount, eyeFlickerCurve.Evaluate(time) * eyeFlickerColorMultiplier);
			deathHead.eyeFlashLight.intensity = eyeFlickerCurve.Evaluate(time) * eyeFlickerIntensity;
		}
	}

	private void EyeFlash()
	{
		nextFlickerTimer = 0f;
		eyeFlickerLerp = 0f;
		if (controller.spectated)
		{
			// When spectated, a full shine restarts from 0. The shine then settles at 0.1, rising
			// at 0.2 per second (0.5 s from zero) or falling at 2 per second.
			if (eyeShineLerp == 1f)
			{
				eyeShineLerp = 0f;
			}
			if (eyeShineLerp > 0.1f)
			{
				eyeShineLerp = Mathf.Max(eyeShineLerp - 2f * Time.deltaTime, 0.1f);
			}
			else if (eyeShineLerp < 0.1f)
			{
				eyeShineLerp = Mathf.Min(eyeShineLerp + 0.2f * Time.deltaTime, 0.1f);
			}
		}
		else if (eyeShineLerp < 1f)
		{
			// When not spectated, the shine rises to 1 over 0.5 s.
			eyeShineLerp = Mathf.Min(eyeShineLerp + 2f * Time.deltaTime, 1f);
		}
		// The light stays active only while the shine is below 1, and SetActive is called only
		// when that differs from the current state.
		if (deathHead.eyeFlashLight.gameObject.activeSelf ^ eyeShineLerp < 1f)
		{
			deathHead.eyeFlashLight.gameObject.SetActive(eyeShineLerp < 1f);
		}
		if (deathHead.eyeFlashLight.gameObject.activeSelf)
		{
			deathHead.eyeMaterial.SetFloat(deathHead.eyeMaterialAmount, deathHead.eyeFlashCurve.Evaluate(eyeShineLerp));
			deathHead.eyeFlashLight.intensity = deathHead.eyeFlashCurve.Evaluate(eyeShineLerp) * eyeShineIntensity;
		}
	}
}
