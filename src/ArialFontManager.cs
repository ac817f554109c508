/*
 * Lazily creates one holder object and hands out Unity's built-in Arial font, which is loaded on
 * first request and cached afterwards.
 */
using UnityEngine;


public class ArialFontManager : MonoBehaviour 
{
    private static ArialFontManager _instance;
    private Font _arial;


    public static ArialFontManager Instance 
	{
		get 
		{
			if (_instance == null) 
			{
				GameObject go = new GameObject();
				go.transform.name = "ArialFontManager";
				_instance = go.AddComponent<ArialFontManager>();
			}
			return _instance;
		}
	}
    
    public Font GetFont()
    {
        if (_arial == null)
        {
            // The font comes from the engine's built-in resources, so no font asset is needed in
            // the project.
            _arial = (Font) Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
        }
        
        return _arial;
    }
}
