/*
 * Component holding only public data: a GameObject, parallel Transform, float and byte arrays,
 * integer counts and coordinates, and one flag.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class IA_area : MonoBehaviour
{
    public GameObject fake;
    public Transform[] next;
    public float[] next_st;
    public float[] next_siz;
    public byte[] next_dir;
    public int nexts;
    public int stx;
    public int stz;
    public int px;
    public int pz;
    public bool jahpassei;
    
    public IA_area()
    {
    }
}
