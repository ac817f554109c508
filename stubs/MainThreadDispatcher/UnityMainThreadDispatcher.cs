// Stand-in for UnityMainThreadDispatcher (a script of the community plug-in): work queued from any thread runs on the
// main thread in the component's next Update; a queued IEnumerator is started as a coroutine there.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
	static UnityMainThreadDispatcher _instance;
	static readonly Queue<Action> _queue = new Queue<Action>();

	public static UnityMainThreadDispatcher Instance()
	{
		if (_instance == null) throw new Exception("UnityMainThreadDispatcher could not find the UnityMainThreadDispatcher object. Please ensure you have added it to your scene.");
		return _instance;
	}

	public void Enqueue(IEnumerator action)
	{
		lock (_queue) _queue.Enqueue(() => StartCoroutine(action));
	}

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			lock (_queue) _queue.Clear();  // work queued for a dispatcher of an earlier world (tests restart the world)
			DontDestroyOnLoad(gameObject);
		}
	}

	private void Update()
	{
		lock (_queue)
		{
			while (_queue.Count > 0) _queue.Dequeue().Invoke();
		}
	}

	private void OnDestroy()
	{
		if (_instance == this) _instance = null;
	}
}
