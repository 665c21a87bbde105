/*
 * Routes messages by a string channel: GameObjects register under a listener type in one static
 * table shared by all callers, and Send calls the message's named method on each object registered
 * under its type, passing the message itself as the argument.
 */
using UnityEngine;
using System;
using System.Collections;
 
public class Messenger 
{
	static Hashtable listeners = new Hashtable();
	
	public static void Listen(string listenerType, GameObject go)
	{
	    if (listeners[listenerType] == null)
	        listeners[listenerType] = new ArrayList();
		
		ArrayList list = (ArrayList)listeners[listenerType];
		if (!list.Contains(go))
			list.Add(go);
	    
	}	
	
	public static void Listen(string listenerType, Component component)
	{
		Listen(listenerType, component.gameObject);
	}
	
	public static void StopListen(string listenerType, GameObject go)
	{
		ArrayList list = (ArrayList)listeners[listenerType];
		if (list != null)
			list.Remove(go);
	}

	public static void Send(Message msg)
	{
	    if (listeners[msg.listenerType] != null)
	    {
	        foreach (GameObject go in (ArrayList)listeners[msg.listenerType])
	        {
				// Destroyed objects stay in the list but test false here, so they are skipped
				// instead of being sent to.
				if (go)
	            	go.SendMessage(msg.functionName, msg, SendMessageOptions.DontRequireReceiver);
	        }
	    }
	}	
	
}
