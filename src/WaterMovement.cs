/*
 * Animates this object's material each frame: it scrolls the texture diagonally and applies the
 * alpha and tiling set in the fields.
 */
using UnityEngine;

[System.Serializable]
public class WaterMovement : MonoBehaviour {
	public float speed=0.7f;
	public float alpha=0.5f;
	public float waveScale=3;

	// Update is called once per frame
	public virtual void Update() {
		float t = Time.time;
     	// PingPong runs t*speed up to 100 and back, so the offset swings between 0 and 15; at
     	// speed 0.7 after 10 seconds it is 7*0.15=1.05.
     	float  offset = Mathf.PingPong(t * speed, 100) * 0.15f;
     	gameObject.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(offset, offset);
     	
     	Color waterColor = gameObject.GetComponent<Renderer>().material.color;
     	waterColor.a = alpha;
     	gameObject.GetComponent<Renderer>().material.color = waterColor;
		gameObject.GetComponent<Renderer>().material.mainTextureScale = new Vector2(waveScale, waveScale);
	}
	
	public virtual void Main () { }
}
