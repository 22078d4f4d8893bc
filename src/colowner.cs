/*
 * Data-only component keeping one GameObject reference in its owner field.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class colowner : MonoBehaviour
{
    public GameObject owner;
    
    public colowner()
    {
    }
}
