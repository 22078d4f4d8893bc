/*
 * Each frame turns the car object's rigidbody speed into the figure shown as Km/h: the speed in
 * metres per second times scale times 3.6.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class velocity_car : MonoBehaviour
{
    public float velocity;
    public GameObject car_Object;
    public float scale;
    
    public velocity_car()
    {
        scale = 0.7f;
    }

    public virtual void  Start()
    {
    }

    public virtual void  Update()
    {
        Calculate_Speed();
    }

    public virtual void  Calculate_Speed()
    {
        // At 10 m/s with scale 0.7 this gives 25.2.
        velocity = car_Object.GetComponent<Rigidbody>().velocity.magnitude * scale * 3.6f;
    }
}
