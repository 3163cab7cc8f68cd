// Stand-in for Unity's UnityEngine.Canvas, AudioSource and ParticleSystem components (engine not available here):
// their state only, nothing is drawn, sounded or simulated.
using System;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] private bool ownSorting;
        [SerializeField] private int order;
        [SerializeField] private Camera canvasCamera;

        public bool overrideSorting
        {
            get => ownSorting;
            set => ownSorting = value;
        }

        public int sortingOrder
        {
            get => order;
            set => order = value;
        }

        public Camera worldCamera
        {
            get => canvasCamera;
            set => canvasCamera = value;
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip audioClip;
        [SerializeField] private float level = 1f;

        public AudioClip clip
        {
            get => audioClip;
            set => audioClip = value;
        }

        // Kept within 0..1, as in Unity.
        public float volume
        {
            get => level;
            set => level = Math.Clamp(value, 0f, 1f);
        }

        public bool isPlaying { get; private set; }

        // Without a clip there is nothing to play.
        public void Play() => isPlaying = !(audioClip == null);

        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        // A particle system plays from the start (play on awake) until stopped.
        public bool isPlaying { get; private set; } = true;

        public void Stop() => isPlaying = false;
    }
}
