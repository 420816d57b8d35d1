/*
 * Swings an object back and forth along x around the local position it had at Start, using the
 * cosine term of a circle whose radius and angular speed are set by push. The y position is left
 * unchanged. Each frame the object is turned to a fixed angle, mirrored according to whether it
 * moved right or left in world space.
 */
using UnityEngine;

public class BulletCirclePath : MonoBehaviour
{
    Vector3 centerPos;

    float radius = 1;
    float angleSpeed = 10;

    float tempAngle = 0f;

    Vector3 tempPos;

    // Use this for initialization
    void Start()
    {
        centerPos = transform.localPosition;
    }

    public void push(float r, float speed)
    {
        radius = r;
        angleSpeed = speed;
    }

    void updatePos()
    {
        //二维的圆，只需要改变x 、y 
        tempAngle += angleSpeed * Time.deltaTime;
        //圆的方程  x=r*cos    y=r*sin
        tempPos.x = centerPos.x + Mathf.Cos(tempAngle) * radius;
        tempPos.y = transform.localPosition.y;

        Vector3 beforePos = transform.position;
        transform.localPosition = tempPos;
        Vector3 afterPos = transform.position;

        Vector2 dir = afterPos - beforePos;
        // When the object did not move, it keeps its previous rotation.
        if (dir.magnitude == 0)
        {
            return;
        }
        Quaternion rotaion;
        if (dir.x > 0)
        {
            rotaion = Quaternion.Euler(0, 0, -90);
        }
        else
        {
            rotaion = Quaternion.Euler(0, 180, -90);
        }
        transform.rotation = rotaion;
    }

    // Update is called once per frame
    void Update()
    {
        updatePos();
    }
}
