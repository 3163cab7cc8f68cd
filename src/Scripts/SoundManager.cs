/*
 * Plays background music loaded from Resources/BGM on one AudioSource and exposes its volume,
 * which SaveAndLoader reads when saving global data. Play returns early when a clip with the
 * requested name is already set, so repeated calls keep the track running instead of restarting
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSourceBGM;
    [SerializeField]
    private AudioSource audioSourceSE1;
    [SerializeField]
    private AudioSource audioSourceSE2;

    // SEテーブル
    private Dictionary<string, AudioClip> sePool;

    private int currentSESlot;

    private void Awake()
    {
        var audioSources = GetComponents<AudioSource> ();

        // The serialized references are replaced by the first three AudioSource components on this
        // GameObject, in component order; with fewer than three components this throws.
        audioSourceBGM = audioSources[0];
        audioSourceSE1 = audioSources[1];
        audioSourceSE2 = audioSources[2];

        sePool = new Dictionary<string, AudioClip>();
    }

    /// <summary>
    /// BGMをセットして流す
    /// </summary>
    /// <param name="bgmName"></param>
    public void Play(string bgmName)
    {
        // 同じ曲の場合は演奏を止めない
        if (audioSourceBGM.clip != null && audioSourceBGM.clip.name == bgmName)
        {
            return;
        }

        // A name with no matching resource yields a null clip.
        AudioClip clip = Resources.Load<AudioClip>("BGM/" + bgmName);
        audioSourceBGM.clip = clip;
        audioSourceBGM.Play();
    }

    /// <summary>
    /// BGM stop
    /// </summary>
    public void StopBGM()
    {
        audioSourceBGM.Stop();
    }

    /// <summary>
    /// SEセット
    /// </summary>
    /// <returns></returns>
    public void PlaySE(string seName)
    {
    }

    /// <summary>
    /// 音量変更
    /// </summary>
    /// <returns></returns>
    public void SetBGMVolume(float num)
    {
        audioSourceBGM.volume = num;
    }

    /// <summary>
    /// 音量取得
    /// </summary>
    /// <returns></returns>
    public float GetBGMVolume()
    {
        return audioSourceBGM.volume;
    }

    /// <summary>
    /// BGMを続きから再生する
    /// </summary>
    /// <returns></returns>
    public void ContinueBGM()
    {
        audioSourceBGM.Play();
    }
}
