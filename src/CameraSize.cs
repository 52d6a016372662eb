/*
 * Each frame eases the main camera's orthographic size toward a size chosen from the map index of
 * the GameRuntime on the same object.
 */
using UnityEngine;

public class CameraSize : MonoBehaviour 
{
	private GameRuntime gameRuntime;
	private int map_index;
	private Camera camera;
	private float size;

	// Use this for initialization
	void Start () 
	{
		gameRuntime = GetComponent<GameRuntime>();
		camera = Camera.main;
	}
	
	// Update is called once per frame
	void Update () 
	{
		map_index = gameRuntime.GetMapsIndex();
		size = get_size(map_index);
		// Each frame closes a fraction deltaTime × 3.5 of the gap; at 60 fps that is about 0.058,
		// so roughly 6% per frame.
		camera.orthographicSize = Mathf.Lerp(camera.orthographicSize , size , Time.deltaTime * 3.5f);
	}	
	private float get_size( int index )
	{
		switch( index )
		{
			case 1:
				return 6.5f;
			case 2:
				return 5.0f;
			case 3:
				return 4.0f;
				// Index 1 and any unlisted index share the widest size.
				default:
					return 6.5f;
		}
	}
}
