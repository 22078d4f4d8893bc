/*
 * Sets the public touching flag from trigger contacts; carroscript reads it for drive force, drag
 * and steering. Also scales an optional particle system's emission with the root car's speed.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class sc_suspension : MonoBehaviour
{
    public bool touching;
    public bool trassao;
    public bool rotavel;
    public GameObject rootcar;
    public ParticleSystem part;
    
    public sc_suspension()
    {
        trassao = true;
    }

    public virtual void  OnTriggerStay(Collider other)
    {
        touching = true;
    }

    public virtual void  OnTriggerExit(Collider other)
    {
        touching = false;
    }

    public virtual void  Start()
    {
    }

    public virtual void  Update()
    {		
        if (part != null)
        {
            part.startSize = 60;
            if (touching)
            {
                // A speed of 40 or more clamps the share to 1, giving 20 particles per second. At
                // 20 it gives 10.
                float SpeedShare = rootcar.GetComponent<velocity_car>().velocity / 40;
                if (!(SpeedShare <= 1))
                    SpeedShare = 1;
                part.emissionRate = SpeedShare * 20;
            }
            else
            {
                part.emissionRate = 0;
            }
        }
    }
}
