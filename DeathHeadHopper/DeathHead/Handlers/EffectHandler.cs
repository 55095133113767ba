/*
 * Copies the player's tumble break-free particle systems under the head and replays them at a
 * fixed offset on demand. It also shows the valuable discovery graphic on the head for the local
 * player. That happens only when the player is not disabled, is within 10 units, has the head on
 * screen and has no Default-layer geometry between them.
 */
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

public class EffectHandler : MonoBehaviour
{
	private DeathHeadController controller;

	private ParticleSystem[] breakEffect;

	public Vector3 particleOffset = new Vector3(0f, 0.2f, 0f);

	internal void Awake()
	{
		controller = GetComponent<DeathHeadController>();
		// One copy is made for each source particle system, all under a single child object at the
		// head's origin.
		ParticleSystem[] tumbleBreakFreeEffect = controller.deathHead.playerAvatar.playerAvatarVisuals.tumbleBreakFreeEffect;
		GameObject breakEffectObject = new GameObject("Death Head Hopper Break Effect")
		{
			transform = 
			{
				parent = transform,
				localPosition = Vector3.zero
			}
		};
		breakEffect = new ParticleSystem[tumbleBreakFreeEffect.Length];
		for (int i = 0; i < tumbleBreakFreeEffect.Length; i++)
		{
			breakEffect[i] = Object.Instantiate(tumbleBreakFreeEffect[i], breakEffectObject.transform);
			breakEffect[i].transform.localPosition = Vector3.zero;
		}
	}

	internal void PlayBreakEffect()
	{
		for (int i = 0; i < breakEffect.Length; i++)
		{
			breakEffect[i].transform.position = transform.TransformPoint(particleOffset);
			// The position is set on each play, so the local offset follows the head's current
			// rotation.
			breakEffect[i].Play();
		}
	}

	public bool TryCreateDiscoverEffect(ValuableDiscoverGraphic.State state = ValuableDiscoverGraphic.State.Normal)
	{
		if (!PlayerController.instance.playerAvatarScript.isDisabled)
		{
			Vector3 localCameraPosition = PlayerController.instance.playerAvatarScript.localCameraPosition;
			float distance = Vector3.Distance(transform.position, localCameraPosition);
			// Both the 10-unit range and the on-screen test must pass before the line-of-sight ray
			// is cast.
			if (distance <= 10f && SemiFunc.OnScreen(transform.position, -0.15f, -0.15f))
			{
				Vector3 direction = (localCameraPosition - transform.position).normalized;
				// The ray runs from the head's centre toward the camera for exactly the measured
				// distance, so any Default hit in between blocks the effect. True is returned only
				// when the graphic was created.
				if (!Physics.Raycast(controller.deathHead.physGrabObject.centerPoint, direction, out var _, distance, LayerMask.GetMask("Default")))
				{
					ValuableDiscover.instance.New(controller.deathHead.physGrabObject, state);
					return true;
				}
			}
		}
		return false;
	}
}
