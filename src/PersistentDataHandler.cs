/*
 * Holds settings and music playback that outlive scene changes: Awake marks the object
 * DontDestroyOnLoad, requires a UIInteractivePanel on the same GameObject and applies the graphics
 * quality. Music fades are tied to that panel. Fading in starts the AudioSource and reveals the
 * panel; fading out hides it, and when the hide transition reports done, playback stops and the
 * queued track is swapped in. It also creates the level pack and toggles a static auto-orientation
 * flag.
 */
using System;
using System.Collections;

using UnityEngine;

public class PersistentDataHandler : MonoBehaviour
{
    public  bool    musicEnabled        = false;
    public  QualityLevel    graphicsQuality       = QualityLevel.Good;
	public	UIInteractivePanel musicPlayer	= null;

    public  bool musicPaused
    {
        get { return _musicPaused; }
    }

    public bool titleScreenShown = false;
    public bool gotoLevelSelect  = false;
    public bool onlineAccepted   = false;
    public AudioClip musicInMenuTrackToPlay  = null;
    public AudioClip musicInGameTrackToPlay  = null;

    private LevelPack _gameLevels       = null;
    /// <summary>
    /// Static, so all instances share one orientation flag.
    /// </summary>
    private static bool _autoOrientationActive = false;

	private AudioClip nextTrack		 = null;
	private float nextVolume;
    private bool  _musicPaused       = false;

    void Awake()
    {
        DontDestroyOnLoad(this);
        musicPlayer = gameObject.GetComponent<UIInteractivePanel>();
        if(musicPlayer == null)
        {
            throw new Exception("EternalFlame: Musicplayer pseudopanel not found !!!");
        }
        QualitySettings.currentLevel = graphicsQuality;
    }

    public LevelPack gameLevels
    {
        get { return _gameLevels; }
    }

    /// <summary>
    /// Replaces any previous pack and builds its level list at once.
    /// </summary>
    public void InitLevelPack(string packname)
    {
        _gameLevels = new LevelPack(packname);
        _gameLevels.BuildLevelList();
    }

    public AudioClip musicTrack
    {
        get
        {
            return audio.clip;
        }
        set
        {
            audio.clip = value;
        }
    }

    /// <summary>
    /// Pauses only a track that is playing, so MusicUnpause resumes only what this method paused.
    /// </summary>
    public void MusicPause()
    {
        if (audio.isPlaying == true)
        {
            _musicPaused = true;
            audio.Pause();
        }
    }
    public void MusicUnpause()
    {
        if (_musicPaused == true)
        {
            _musicPaused = false;
            audio.Play();
        }
    }
	
	public void MusicFadeIn()
	{
        // Does nothing while paused by MusicPause, when there is no clip, or when a track is
        // already playing; any queued next track is cleared.
        if ((_musicPaused == false) && (audio.clip != null) && (audio.isPlaying == false))
		{
			nextTrack = null;
			MusicFade(true);
		}
	}
	
	public void MusicFadeOut()
	{
        if ((audio.clip != null) && (audio.isPlaying == true))
		{
            MusicFade(false);
		}
	}
	
	void MusicFade(bool fadeIn)
	{
		if(fadeIn)
		{
			audio.Play();
			musicPlayer.Reveal();
		}
		else
		{
			// The delegate is set before Hide so that OnMusicFadeOutDone runs when the hide
			// transition ends.
			musicPlayer.SetTempTransitionDelegate(this.OnMusicFadeOutDone);
			musicPlayer.Hide();
		}
	}
	
	void OnMusicFadeInDone(UIPanelBase panel, EZTransition trans)
	{
	}
	
	/// <summary>
	/// Stops playback and loads nextTrack as the clip, which may be null; a non-null track is then
	/// faded in.
	/// </summary>
	void OnMusicFadeOutDone(UIPanelBase panel, EZTransition trans)
	{
		audio.Stop();
		audio.clip	= nextTrack;
		if(nextTrack != null)
		{
			MusicFade(true);
		}
	}
	public bool enableAutoOrientation
	{
		get { return _autoOrientationActive;}
		// Only a change from false to true starts the coroutine; setting false just clears the
		// flag.
		set
		{
			if(value != _autoOrientationActive)
			{
				if(value==true)
				{
                    _autoOrientationActive = true;
                    StartCoroutine(AdjustScreenOrientation(OrientationCheckInterval));
				}
				else
				{
                    _autoOrientationActive = false;
				}
			}
		}
	}

    private const float OrientationCheckInterval = 0.5f;
    /// <summary>
    /// Yields one frame and ends.
    /// </summary>
    private static IEnumerator AdjustScreenOrientation(float checkinterval)
	{
        yield return null;
	}

	/// <summary>
	/// Lets the on-screen keyboard rotate only between the two landscape orientations.
	/// </summary>
	static void LockKeyboardOrientationLandscape ()
	{
		iPhoneKeyboard.autorotateToPortraitUpsideDown = false;
		iPhoneKeyboard.autorotateToPortrait = false;
		iPhoneKeyboard.autorotateToLandscapeRight = true;
		iPhoneKeyboard.autorotateToLandscapeLeft = true;
	}
	
	static void LockKeyboardOrientation ()
	{
		// The chained assignment turns off keyboard autorotation for all four orientations.
		iPhoneKeyboard.autorotateToLandscapeRight 
            = iPhoneKeyboard.autorotateToLandscapeLeft 
            = iPhoneKeyboard.autorotateToPortraitUpsideDown
            = iPhoneKeyboard.autorotateToPortrait
            = false;
	}

    private static void TurnScreen()
	{
    }
}
