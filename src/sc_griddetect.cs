using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Short-lived grid probe: a trigger hit marks its slot false, surviving past framemax frames marks
/// it true; either way it destroys itself.
/// </summary>
[Serializable]
public class sc_griddetect : MonoBehaviour
{
    public Transform origin;
    public int id;
    /// <summary>
    /// A byte counter, so framemax must stay below 255 or the probe never expires.
    /// </summary>
    public byte framecount;
    public int framemax;
    
    public sc_griddetect()
    {
        id = - 1;
        framemax = 3;
    }

    public virtual void  OnTriggerEnter(Collider collider)
    {
        origin.GetComponent<sc_gridgen>().refs_b[id] = false;
        // Destroy waits for the end of the frame; no Update may mark the cell free before then.
        enabled = false;
        UnityEngine.Object.Destroy(gameObject);
    }

    public virtual void  Update()
    {
        framecount++;
        if (framecount > framemax)
        {
            origin.GetComponent<sc_gridgen>().refs_b[id] = true;
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
