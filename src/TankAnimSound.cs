/*
 * Posts Wwise events whose names are set in string fields in the inspector, all on this
 * GameObject. Each field has its own method, and both stop events are posted when the object is
 * destroyed.
 */
using UnityEngine;

public class TankAnimSound : MonoBehaviour
{
    /// <summary>
    /// Each field's string is passed straight to PostEvent as the event name.
    /// </summary>
    public string fireSound;
    public string hitSound;
    public string deathSound;
    public string moveSound;
    public string moveStopSound;
    public string holdSound;
    public string holdStopSound;

    void OnDestroy()
    {
        stopSound();
    }

    public void PlayFireSound()
    {
        AkSoundEngine.PostEvent(fireSound, gameObject);
    }

    public void PlayHitSound()
    {
        AkSoundEngine.PostEvent(hitSound, gameObject);
    }
	
	public void PlayDeathSound()
	{
		AkSoundEngine.PostEvent(deathSound,gameObject);
	}

    public void PlayMoveSound()
    {
        AkSoundEngine.PostEvent(moveSound, gameObject);
    }

    public void PlayMoveStopSound()
    {
        AkSoundEngine.PostEvent(moveStopSound, gameObject);
    }

    public void PlayHoldSound()
    {
        AkSoundEngine.PostEvent(holdSound, gameObject);
    }

    public void PlayHoldStopSound()
    {
        AkSoundEngine.PostEvent(holdStopSound, gameObject);
    }

    public void stopSound()
    {
        // Posts the move-stop event, then the hold-stop event; it does not check whether either
        // sound was started.
        PlayMoveStopSound();
        PlayHoldStopSound();
    }
}
