// 子弹逻辑的命名空间 (Bullet*.cs 引用, 其中的类型都在全局命名空间)
namespace gamelogic { }
