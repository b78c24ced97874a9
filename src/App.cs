using DG.Tweening;
using UnityEngine;

/// <summary>
/// The game as a whole: its sounds and music, and the saved progress (the cleared stage and the
/// ends reached).
/// </summary>
public class App : MonoBehaviour
{
    const string ClearedStageKey = "ClearedStageNumber";

    public static App instance;

    /// <summary>
    /// Sound effects and music play only while this is on.
    /// </summary>
    public static bool enabledAudio = true;

    public static int clearedStageNumber;

    /// <summary>
    /// A scene setting, off unless the scene turns it on.
    /// </summary>
    public bool showDebugMenu;

    public Ends ends = new Ends();

    public AudioClip kendeKiruSE;
    public AudioClip naguruSE;
    public AudioClip poisonSE;
    public AudioClip penkiSE;
    public AudioClip kaifukuSE;
    public AudioClip manukeSE;
    public AudioClip kengaOretatokiSE;
    public AudioClip taositaSE;
    public AudioClip yadoyaSE;
    public AudioClip hirateSE;
    public AudioClip bodyblowSE;
    public AudioClip okorareruSE;
    public AudioClip takeruKakuseiSE;
    public AudioClip lastKenSE;
    public AudioClip lastKen2SE;
    public AudioClip maouKoeSE;
    public AudioClip chantSE;
    public AudioClip kigaeSE;
    public AudioClip itemGetSE;
    public AudioClip posiBtnSE;

    public AudioClip kaiketuBGM;
    public AudioClip sentouBGM;
    public AudioClip hanyouBGM;

    AudioSource seSource;
    AudioSource bgmSource;

    void Awake()
    {
        instance = this;
        seSource = gameObject.AddComponent<AudioSource>();
        bgmSource = gameObject.AddComponent<AudioSource>();
        bgmSource.loop = true;
        clearedStageNumber = PlayerPrefs.GetInt(ClearedStageKey, 0);
    }

    public void PlaySE(AudioClip clip)
    {
        if (!enabledAudio) return;
        seSource.PlayOneShot(clip);
    }

    public void PlayBGM(AudioClip clip)
    {
        if (!enabledAudio) return;
        bgmSource.clip = clip;
        bgmSource.volume = 1f;
        bgmSource.Play();
    }

    public void StopBGM()
    {
        bgmSource.Stop();
    }

    public Tween FadeoutBGM(float seconds)
    {
        return bgmSource.DOFade(0f, seconds);
    }

    public Tween FadeinBGM(float seconds)
    {
        return bgmSource.DOFade(1f, seconds);
    }

    public void SaveClearedStage(int stageNumber)
    {
        clearedStageNumber = stageNumber;
        PlayerPrefs.SetInt(ClearedStageKey, stageNumber);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Records that the end was reached, the first time only, and saves.
    /// </summary>
    public void SaveEnd(Ends.EndType type, bool isFirstTime)
    {
        if (isFirstTime) ends.SetReached(type);
        PlayerPrefs.Save();
    }
}
