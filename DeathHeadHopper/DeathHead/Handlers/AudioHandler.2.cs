/*
 * Gives the death head its own sounds. Awake makes five AudioSources on a child object and builds
 * Sound entries from clip arrays copied out of existing game assets: an impact preset, the
 * player's tumble and eye-flash sounds, the metal slide sound and the mouse-talk clips from a
 * TrapTV. Each entry has its own volume and pitch. The other handlers and the controller call the
 * Play and Stop methods, which play at the head's position. Both mouse-talk variants share the
 * fifth source.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DeathHeadHopper.DeathHead.Handlers;

public class AudioHandler : MonoBehaviour
{
    private DeathHeadController controller = null!;

    private readonly List<AudioSource> audioSources = new();
    public Sound jumpSound = null!;
    public Sound anchorBreakSound = null!;
    public Sound anchorAttachSound = null!;

    public Sound unAnchoringSound = null!;

    [Space]
    public Sound mouseTalkSound1 = null!;
    public Sound mouseTalkSound2 = null!;
    public Vector2 mouseTalkCooldownRange = new(1.5f, 6f);
    private float mouseTalkCooldown;

    protected void Awake()
    {
        controller = GetComponent<DeathHeadController>();

        GameObject audioSourceContainer = new("Death Head Hopper Audio Sources");
        audioSourceContainer.transform.SetParent(transform);
        audioSourceContainer.transform.localPosition = Vector3.zero;

        const int audioSourcesCount = 5;

        audioSources.AddRange(Enumerable.Range(0, audioSourcesCount).Select(_ => audioSourceContainer.AddComponent<AudioSource>()).Where(x => x != null));

        // If any source is missing, the method returns before building the Sound entries, and the
        // null-conditional calls below then play nothing.
        if (audioSources.Count < audioSourcesCount)
        {
            DeathHeadHopper.Logger.LogError("Failed to create audio sources");
            return;
        }

        // Array.Clone makes a shallow copy, so this sound owns its own clip array separate from
        // the preset's.
        jumpSound = new Sound
        {
            Source = audioSources[0],
            Sounds = GetComponent<NotValuableObject>().audioPreset.impactMedium.Sounds.Clone() as AudioClip[],
            Volume = 0.12f,
            VolumeRandom = 0f,
            Pitch = 0.8f,
            PitchRandom = 0f
        };
        
        anchorBreakSound = new Sound
        {
            Source = audioSources[1],
            Sounds = controller.deathHead.playerAvatar.tumbleBreakFreeSound.Sounds.Clone() as AudioClip[],
            Volume = 0.1f,
            VolumeRandom = 0f,
            Pitch = 1.0f,
            PitchRandom = 0f
        };
        
        // Uses the slide clip of the first material whose type is Metal.
        unAnchoringSound = new Sound
        {
            Source = audioSources[2],
            Sounds = Materials.Instance.MaterialList.FirstOrDefault(x => x.Type == Materials.Type.Metal)!.SlideOneShot.Sounds.Clone() as AudioClip[],
            Volume = 1f,
            VolumeRandom = 0f,
            Pitch = 0.6f,
            PitchRandom = 0f
        };

        anchorAttachSound = new Sound
        {
            Source = audioSources[3],
            Sounds = controller.deathHead.eyeFlashNegativeSound.Sounds.Clone() as AudioClip[],
            Volume = 0.5f,
            VolumeRandom = 0f,
            Pitch = 0.3f,
            PitchRandom = 0.03f
        };

        
        // FindObjectsOfTypeAll also finds assets that are not active in the scene, so the clips
        // can be read without a TrapTV in play.
        mouseTalkSound1 = new Sound
        {
            Source = audioSources[4],
            Sounds = Resources.FindObjectsOfTypeAll<TrapTV>().ToList().FirstOrDefault()!.mouseTalkSound1.Sounds.Clone() as AudioClip[],
            Volume = 0.1f,
            VolumeRandom = 0f,
            Pitch = 1f,
            PitchRandom = 0.05f
        };

        mouseTalkSound2 = new Sound
        {
            Source = audioSources[4],
            Sounds = Resources.FindObjectsOfTypeAll<TrapTV>().ToList().FirstOrDefault()!.mouseTalkSound2.Sounds.Clone() as AudioClip[],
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
    /// Meant to be called every frame while the condition holds. The cooldown only drops by the
    /// frame time during those calls, so it pauses when calls stop. It starts at 0, so the first
    /// call plays at once.
    /// </summary>
    internal void PlayMouseTalkSound()
    {
        mouseTalkCooldown -= Time.deltaTime;

        if (mouseTalkCooldown <= 0f)
        {
            // Either variant is picked with equal chance.
            if (Random.value > 0.5f)
            {
                mouseTalkSound1?.Play(transform.position);
            }
            else
            {
                mouseTalkSound2?.Play(transform.position);
            }

            // The next sound waits a random 1.5 to 6 seconds.
            mouseTalkCooldown = Random.Range(mouseTalkCooldownRange.x, mouseTalkCooldownRange.y);
        }
    }
}
