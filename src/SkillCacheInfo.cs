/*
 * Groups three scene objects for one skill so destroy() removes them together.
 */
using UnityEngine;

public class SkillCacheInfo 
{
    public GameObject bulletObj;
    public GameObject destroyObj;
    public GameObject effectObj;


    public SkillCacheInfo()
    {
    }

    //清除资源
    public void destroy()
    {
        // Unity removes each object after the current frame, and the fields keep their references.
        Object.Destroy(bulletObj);
        Object.Destroy(destroyObj);
        Object.Destroy(effectObj);
    }

}
