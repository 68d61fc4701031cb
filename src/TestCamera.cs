/*
 * A test control whose two buttons each add ten copies of the Switcher prefab under this object.
 * Each frame, Update pumps mouse input, keeps the camera at the origin and reruns layout.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;



public class TestCamera : Control
{ 
	public Button btnInstantiateResource;
	public Button btnInstantiateGameObject;

	GameObject resLoaded;
	List<GameObject> go = new List<GameObject>(20);	

	void Start () 
	{
		btnInstantiateGameObject.OnButtonClick = goClick;
		btnInstantiateResource.OnButtonClick = resClick;

		resLoaded = Resources.Load("Prefabs/Interface/Switcher") as GameObject;
	}

	Camera testCamera;

	void Update () 
    {
        Evrerel.Interface.MouseManager.Update();

		if(null == testCamera)
			testCamera = GetComponent<Camera>();

		// Integer division gives half the screen height, e.g. 1081 pixels gives 540, so one world
		// unit is about one pixel.
		testCamera.orthographicSize = Screen.height / 2;
		testCamera.transform.position = new Vector3(0,0,0);
		ProceedLayout();
	}

	void goClick(Button who) 
	{
		GameObject b = null;

		for(int i = 0; i < 10; i++)
		{
			// Only the first copy comes from the prefab; the other nine are clones of that first
			// instance.
			if(null == b)
			{
				b =	 GameObject.Instantiate(resLoaded);
				b.transform.parent = this.transform;

				go.Add(b);
				continue;
			}

			var btn = GameObject.Instantiate(b);
			btn.transform.parent = this.transform;

			go.Add(btn);
		}
	}

	void resClick(Button who) 
	{
		for(int i = 0; i < 10; i++)
		{
			var b = GameObject.Instantiate(resLoaded);
			b.transform.parent = this.transform;
			
			go.Add(b);
		}
	}
}
