/*
 * Chooses which Spine animation a tank plays and plays the matching sound for moves, holds, hits,
 * attacks, death and revival. All animation changes go through playSkeletonAnimation, which
 * ignores requests while the tank is dead or while an attack has not yet reached its
 * "attack_event" key. Low health picks the second idle or move clip. Finished hit or attack clips
 * return the tank to idle.
 */
using UnityEngine;
using Spine.Unity;

public class TankAnim : MonoBehaviour {

    [SpineAnimation]
    public string idle1AnimationName;

    [SpineAnimation]
    public string idle2AnimationName;

    [SpineAnimation]
    public string move1AnimationName;

    [SpineAnimation]
    public string move2AnimationName;

    [SpineAnimation]
    public string holdAnimationName;

    [SpineAnimation]
    public string hit1AnimationName;

    [SpineAnimation]
    public string hit2AnimationName;

    [SpineAnimation]
    public string deathAnimationName;

    [SpineAnimation]
    public string attackAnimationName;

    [SpineAnimation]
    public string forbidMoveAnimationName;

    private SkeletonAnimation skeletonAnimation;
    /// <summary>
    /// Set by Die and cleared by Relive; in between every animation request is ignored.
    /// </summary>
    private bool forbidPlay = false;
    /// <summary>
    /// Cleared when an attack starts and set again when its "attack_event" Spine event fires. While
    /// it is false, every other animation request is dropped, so the attack is not cut off before
    /// it fires.
    /// </summary>
    private bool hasFired = true;
    private TankAnimSound tankAnimSound;

    [HideInInspector]
    private Player _player;
    public Player player
    {
        // Looks up Player on first use and caches it; the setter ignores any value given.
        get
        {
            if (_player != null)
            {
                return _player;
            }
            _player = GetComponent<Player>();
            return _player;
        }
        set { }
    }
        

    void Start()
    {
        skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        // Idle starts before the handlers are attached, and only the skeleton's state events drive
        // later changes.
        playSkeletonAnimation(idle1AnimationName, true);
        skeletonAnimation.state.Event += eventCallBack;

        skeletonAnimation.state.Complete += State_Complete;

        tankAnimSound = GetComponent<TankAnimSound>();
    }

    void State_Complete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        string name = state.ToString();
        // Compares the completed state's string form with the hit and attack names; on a match it
        // returns to the idle clip.
        if (name == this.hit1AnimationName || name == this.hit2AnimationName || name == this.attackAnimationName)
        {
            playIdle();
        }
    }

    private void eventCallBack(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (e.Data.Name == "attack_event")
        {
            // The shot is announced to listeners at the moment of this event, tagged with the
            // tank's player ID, not when the attack starts.
            KBEngine.Event.fireOut("eventCallBack", player.playerID);
            hasFired = true;
        }
    }

    void Update()
    {

    }

    public void playAnim(string animName)
    {
        // "idle" is the only name handled here; any other name does nothing.
        if (animName == "idle")
        {
            playIdle();
        }
    }


    public void MoveBegin()
    {
        string animationName = this.move1AnimationName;
        if (player.isLowBlood())
        {
            animationName = this.move2AnimationName;
        }

        if (tankAnimSound != null)
        {
            tankAnimSound.PlayMoveSound();
        }

        playSkeletonAnimation(animationName, true);
    }

    public void ForbidMove()
    {
        playSkeletonAnimation(this.forbidMoveAnimationName, true);
    }

    public void MoveEnd()
    {
        if (tankAnimSound != null)
        {
            tankAnimSound.PlayMoveStopSound();
        }

        playIdle();
    }

    public void PlayHold()
    {
        if (tankAnimSound != null)
        {
            tankAnimSound.PlayHoldSound();
        }

        playSkeletonAnimation(holdAnimationName, true);
    }

    public void Die()
    {
        if (tankAnimSound != null)
        {
            tankAnimSound.PlayDeathSound();
        }

        playSkeletonAnimation(deathAnimationName, false);
        // The flag is set after the death clip starts, so the death clip itself still plays; later
        // requests are ignored until Relive.
        forbidPlay = true;
    }

    public void Relive()
    {
        // The flag must be cleared before playIdle, or the idle request would be dropped.
        forbidPlay = false;
        playIdle();
    }

    public void PlayHit()
    {
        if (tankAnimSound != null)
        {
            tankAnimSound.PlayHitSound();
        }
        playSkeletonAnimation(hit1AnimationName, false);
    }

    public void PlayAcuteHit()
    {


        if (tankAnimSound != null)
        {
            tankAnimSound.PlayHitSound();
        }

        playSkeletonAnimation(hit2AnimationName, false);

    }

    public void playIdle()
    {
        string animationName = this.idle1AnimationName;
        if (player.isLowBlood())
        {
            animationName = this.idle2AnimationName;
        }

        playSkeletonAnimation(animationName, true);
    }
    public void playSkillAction(int attackType)
    {
        if (tankAnimSound != null)
        {
            tankAnimSound.PlayHoldStopSound();
            tankAnimSound.PlayFireSound();
        }

        playSkeletonAnimation(attackAnimationName, false);

        // Cleared after the attack clip is requested, so the attack itself passes the check and
        // later requests wait for "attack_event".
        hasFired = false;
    }

    private void playSkeletonAnimation(string animationName, bool loop)
    {

        if (forbidPlay)
        {
            return;
        }

        if (!hasFired)
        {
            return;
        }

        // Loop is set before the name because assigning AnimationName is what starts the clip.
        skeletonAnimation.loop = loop;
        skeletonAnimation.AnimationName = animationName;
    }

}
