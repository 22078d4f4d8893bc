/*
 * Data-only component keeping one GameObject reference in its real field.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class sc_fakearea : MonoBehaviour
{
    public GameObject real;
    
    public sc_fakearea()
    {
    }
}
