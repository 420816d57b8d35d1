using KBEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

// Role 角色类
// 可控制的角色类

public class ManualPlayer : Player
{
}
