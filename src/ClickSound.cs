/*
 * Posts fixed Wwise UI click events on this GameObject. Each event has its own public
 * parameterless method, so each can be bound to a UI callback such as a Button click.
 */
using UnityEngine;

public class ClickSound : MonoBehaviour
{
    /// <summary>
    /// Posts the same event name as ClickSound_Stage.ClickSound_Common, so both components give the
    /// same sound.
    /// </summary>
    public void ClickSound_Common()
    {
        AkSoundEngine.PostEvent("Ui_Click_Common", gameObject);
    }

    public void ClickSound_Login()
    {
        AkSoundEngine.PostEvent("Ui_Click_Login", gameObject);
    }

    public void ClickSound_Switch()
    {
        AkSoundEngine.PostEvent("Ui_Click_Switch", gameObject);
    }
    
    public void ClickSound_Arrow_Up()
    {
        AkSoundEngine.PostEvent("Ui_Click_Arrow_Up", gameObject);
    }

    public void ClickSound_Arrow_Down()
    {
        AkSoundEngine.PostEvent("Ui_Click_Arrow_Down", gameObject);
    }

    public void ClickSound_SpaceOn()
    {
        AkSoundEngine.PostEvent("Ui_Click_SpaceOn", gameObject);
    }
    
    public void ClickSound_SpaceOff()
    {
        AkSoundEngine.PostEvent("Ui_Click_SpaceOff", gameObject);
    }

    public void ClickSound_GameStart()
    {
        AkSoundEngine.PostEvent("Ui_Click_GameStart", gameObject);
    }

    /// <summary>
    /// Ui_Click_Cancel is also posted by ClickSound_Stage.ClickSound_Cancel.
    /// </summary>
    public void ClickSound_Cancel()
    {
        AkSoundEngine.PostEvent("Ui_Click_Cancel", gameObject);
    }

    public void ClickSound_Confirm()
    {
        AkSoundEngine.PostEvent("Ui_Click_Confirm", gameObject);
    }

    public void ClickSound_Refresh()
    {
        AkSoundEngine.PostEvent("Ui_Click_Refresh", gameObject);
    }

    public void ClickSound_SelectTeam()
    {
        AkSoundEngine.PostEvent("Ui_Click_SelectTeam", gameObject);
    }

    /// <summary>
    /// The two SubMain event names, unlike the others, have no Click in them.
    /// </summary>
    public void ClickSound_SubMain_Close()
    {
        AkSoundEngine.PostEvent("Ui_SubMain_Close", gameObject);
    }

    public void ClickSound_SubMain_Open()
    {
        AkSoundEngine.PostEvent("Ui_SubMain_Open", gameObject);
    }

    public void ClickSound_WeaponSwitch()
    {
        AkSoundEngine.PostEvent("Ui_Click_WeaponSwitch", gameObject);
    }
}
