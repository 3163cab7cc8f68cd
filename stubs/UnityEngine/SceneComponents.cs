// Stand-in for Unity's UnityEngine.Canvas, AudioSource and ParticleSystem components (engine not available here):
// their state only, nothing is drawn, sounded or simulated.
using System;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private Camera m_Camera;

        public bool overrideSorting
        {
            get => m_OverrideSorting;
            set => m_OverrideSorting = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private float m_Volume = 1f;

        public AudioClip clip
        {
            get => m_audioClip;
            set => m_audioClip = value;
        }

        // Kept within 0..1, as in Unity.
        public float volume
        {
            get => m_Volume;
            set => m_Volume = Math.Clamp(value, 0f, 1f);
        }

        public bool isPlaying { get; private set; }

        // Without a clip there is nothing to play.
        public void Play() => isPlaying = !(m_audioClip == null);

        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        // A particle system plays from the start (play on awake) until stopped.
        public bool isPlaying { get; private set; } = true;

        public void Stop() => isPlaying = false;
    }
}
