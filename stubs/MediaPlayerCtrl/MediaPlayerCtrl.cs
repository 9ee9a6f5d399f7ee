// Stand-in for the EasyMovieTexture video player: there is no video here, so a started video ends on the next frame.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_ERROR
	{
		MEDIA_ERROR_UNKNOWN
	}

	public delegate void VideoEnd();
	public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);

	public VideoEnd OnEnd;
	public VideoError OnVideoError;

	bool playing;

	public void Play()
	{
		playing = true;
	}

	public void Stop()
	{
		playing = false;
	}

	public void UnLoad()
	{
		playing = false;
	}

	void Update()
	{
		if (!playing) return;
		playing = false;
		OnEnd?.Invoke();
	}
}
