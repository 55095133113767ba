/*
 * Builds the head's sounds in Awake by cloning clip lists from existing game sounds and giving
 * each its own volume and pitch, and exposes the play and stop calls that the other handlers use.
 * Sounds with a Source play through AudioSources added to one child object, which is created on
 * first use; jumpSound gets no source here. The two mouse-talk sounds share one source, and
 * PlayMouseTalkSound spaces them with a random cooldown.
 */
using System.Linq;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

public class AudioHandler : MonoBehaviour
{
	public Sound jumpSound;

	public Sound anchorBreakSound;

	public Sound anchorAttachSound;

	public Sound unAnchoringSound;

	public Sound windupSound;

	public Sound rechargeSound;

	[Space]
	public Sound mouseTalkSound1;

	public Sound mouseTalkSound2;

	public Vector2 mouseTalkCooldownRange = new Vector2(1.5f, 5f);

	private float mouseTalkCooldown;

	private GameObject audioSourceContainer;

	private DeathHeadController controller;

	protected void Awake()
	{
		controller = GetComponent<DeathHeadController>();
		// The clip arrays are cloned, so these Sounds hold their own arrays apart from the game's
		// lists.
		jumpSound = new Sound
		{
			Sounds = (gameObject.GetComponent<NotValuableObject>().audioPreset.impactMedium.Sounds.Clone() as AudioClip[]),
			Volume = 0.12f,
			VolumeRandom = 0f,
			Pitch = 0.8f,
			PitchRandom = 0f
		};
		anchorBreakSound = new Sound
		{
			Source = CreateAudioSource(),
			Sounds = (controller.deathHead.playerAvatar.tumbleBreakFreeSound.Sounds.Clone() as AudioClip[]),
			Volume = 0.1f,
			VolumeRandom = 0f,
			Pitch = 1f,
			PitchRandom = 0f
		};
		// If no Rug material exists, Sounds becomes null instead of throwing.
		unAnchoringSound = new Sound
		{
			Source = CreateAudioSource(),
			Sounds = (Materials.Instance.MaterialList.FirstOrDefault(x => x.Type == Materials.Type.Rug)?.SlideOneShot.Sounds.Clone() as AudioClip[]),
			Volume = 1f,
			VolumeRandom = 0f,
			Pitch = 0.6f,
			PitchRandom = 0f
		};
		anchorAttachSound = new Sound
		{
			Source = CreateAudioSource(),
			Sounds = (controller.deathHead.eyeFlashNegativeSound.Sounds.Clone() as AudioClip[]),
			Volume = 0.5f,
			VolumeRandom = 0f,
			Pitch = 0.3f,
			PitchRandom = 0.03f
		};
		windupSound = new Sound
		{
			Source = CreateAudioSource(),
			Sounds = (PlayerAvatar.instance.tumble.tumbleMoveSound.Sounds.Clone() as AudioClip[]),
			Volume = 0.4f,
			VolumeRandom = 0.02f,
			Pitch = 0.8f,
			PitchRandom = 0f
		};
		rechargeSound = new Sound
		{
			Source = CreateAudioSource(),
			Sounds = (AssetManager.instance.batteryChargeSound.Sounds.Clone() as AudioClip[]),
			Volume = 0.2f,
			VolumeRandom = 0.01f,
			Pitch = 1f,
			PitchRandom = 0.02f
		};
		AudioSource audioSource = CreateAudioSource();
		// The clips come from the first TrapTV returned by Resources.FindObjectsOfTypeAll, which
		// also searches inactive objects and loaded assets.
		mouseTalkSound1 = new Sound
		{
			Source = audioSource,
			Sounds = Resources.FindObjectsOfTypeAll<TrapTV>().ToList().FirstOrDefault().mouseTalkSound1.Sounds.Clone() as AudioClip[],
			Volume = 0.1f,
			VolumeRandom = 0f,
			Pitch = 1f,
			PitchRandom = 0.05f
		};
		mouseTalkSound2 = new Sound
		{
			Source = audioSource,
			Sounds = Resources.FindObjectsOfTypeAll<TrapTV>().ToList().FirstOrDefault().mouseTalkSound2.Sounds.Clone() as AudioClip[],
			Volume = 0.1f,
			VolumeRandom = 0f,
			Pitch = 1f,
			PitchRandom = 0.05f
		};
	}

	internal void PlayJumpSound()
	{
		jumpSound?.Play(transform.position);
	}

	internal void PlayAnchorBreakSound()
	{
		anchorBreakSound?.Play(transform.position);
	}

	internal void PlayUnAnchoringSound()
	{
		unAnchoringSound?.Play(transform.position);
	}

	internal void StopUnAnchoringSound()
	{
		unAnchoringSound?.Stop();
	}

	internal void PlayAnchorAttachSound()
	{
		anchorAttachSound?.Play(transform.position);
	}

	/// <summary>
	/// The controller calls this every frame while its conditions hold, so the cooldown drains only
	/// during those frames. The first call plays at once, and each play picks one of the two clips
	/// evenly, then waits 1.5 to 5 s.
	/// </summary>
	internal void PlayMouseTalkSound()
	{
		mouseTalkCooldown -= Time.deltaTime;
		if (mouseTalkCooldown <= 0f)
		{
			if (Random.value > 0.5f)
			{
				mouseTalkSound1?.Play(transform.position);
			}
			else
			{
				mouseTalkSound2?.Play(transform.position);
			}
			mouseTalkCooldown = Random.Range(mouseTalkCooldownRange.x, mouseTalkCooldownRange.y);
		}
	}

	internal void PlayWindupSoundLoop(float pitch)
	{
		windupSound?.PlayLoop(loop: true, 3f, 3f, pitch);
	}

	internal void StopWindupSound()
	{
		windupSound?.Stop();
	}

	internal void PlayRechargeSound()
	{
		rechargeSound?.Play(transform.position);
	}

	/// <summary>
	/// All sources sit on one child at the head's local origin, so they move with the head.
	/// </summary>
	private AudioSource CreateAudioSource()
	{
		if (audioSourceContainer == null)
		{
			audioSourceContainer = new GameObject("Death Head Hopper Audio Sources");
			audioSourceContainer.transform.SetParent(transform, worldPositionStays: false);
		}
		return audioSourceContainer.AddComponent<AudioSource>();
	}
}
