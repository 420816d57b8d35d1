/*
 * Plays sounds from animation. Anim_Sound finds a child with the given name under this object's
 * Anim_Sound child and fires that child's AkEvent. AnimationStateSound calls it when an Animator
 * state is entered or left, using a name set for each state.
 */
using UnityEngine;

public class AnimationSound : MonoBehaviour
{
    public void Anim_Sound(string soundName)
    {
        GameObject soundParent = transform.Find("Anim_Sound").gameObject;
        Transform soundTrans = soundParent.transform.Find(soundName);
        if (soundTrans == null)
        {
            return;
        }

        GameObject soundObj = soundTrans.gameObject;
        if (soundObj == null)
        {
            return;
        }

        AkEvent akEvent = soundObj.GetComponent<AkEvent>();
        if (akEvent == null)
        {
            return;
        }

        // With useOtherObject set, the AkEvent posts its event on the object passed to
        // HandleEvent, which is the Anim_Sound parent, and not on the child that holds the
        // component.
        akEvent.useOtherObject = true;
        akEvent.HandleEvent(soundParent);
    }
}

public class AnimationStateSound : StateMachineBehaviour
{
    /// <summary>
    /// Name of a child under Anim_Sound that is looked up on state enter; if no child has that
    /// name, or the child has no AkEvent, nothing plays.
    /// </summary>
    public string StateEnterEvent = string.Empty;
    public string StateExitEvent = string.Empty;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationSound animationSound = animator.GetComponent<AnimationSound>();
        if(animationSound != null)
        {
            animationSound.Anim_Sound(StateEnterEvent);
        }
    }
    
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationSound animationSound = animator.GetComponent<AnimationSound>();
        if (animationSound != null)
        {
            animationSound.Anim_Sound(StateExitEvent);
        }
    }
}
