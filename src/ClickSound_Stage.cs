/*
 * Posts Wwise UI events for the stage controls on this GameObject: fire angle up and down, each
 * with a release event, power press and release, and two common click sounds.
 */
using UnityEngine;

public class ClickSound_Stage : MonoBehaviour
{
    public void FireAngel_Up()
    {
        AkSoundEngine.PostEvent("Ui_Angle_Up", gameObject);
    }

    public void FireAngel_Down()
    {
        AkSoundEngine.PostEvent("Ui_Angle_Down", gameObject);
    }

    /// <summary>
    /// The release methods post separate stop events; nothing here links a press to its release.
    /// </summary>
    public void FireAngel_Up_Release()
    {
        AkSoundEngine.PostEvent("Ui_Angle_Up_Stop", gameObject);
    }

    public void FireAngel_Down_Release()
    {
        AkSoundEngine.PostEvent("Ui_Angle_Down_Stop", gameObject);
    }

    public void Power_Click()
    {
        AkSoundEngine.PostEvent("Ui_Power_Click", gameObject);
    }

    public void Power_Release()
    {
        AkSoundEngine.PostEvent("Ui_Power_Release", gameObject);
    }

    public void ClickSound_Common()
    {
        AkSoundEngine.PostEvent("Ui_Click_Common", gameObject);
    }

    public void ClickSound_Cancel()
    {
        AkSoundEngine.PostEvent("Ui_Click_Cancel", gameObject);
    }
}
