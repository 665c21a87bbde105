/*
 * Typed messages send themselves from their constructors. Each subclass stores its payload first,
 * then calls SendMessage, which sets a listener type and a handler name built from the class name
 * before passing the message to Messenger.Send.
 */
using UnityEngine;

public class Message
{	
	public string listenerType;
	public string functionName;
	
	public Message () 
	{	
	}
	
	public void SendMessage(string type)
	{
		this.listenerType = type;
		this.functionName = "_";
		// Substring(7) drops the seven-character "Message" prefix, so MessageChooseMonster gives
		// functionName "_ChooseMonster".
		this.functionName += this.GetType().ToString().Substring(7);
		Messenger.Send(this);
	}
}

public class MessageChooseMonster : Message 
{
	public int index;
	
	public MessageChooseMonster (int index) 
	{
		this.index = index;
		SendMessage("chooseMonster");
	}
}

public class MessageChoosePlayer : Message 
{
	public int index;
	
	public MessageChoosePlayer (int index) 
	{
		this.index = index;
		SendMessage("choosePlayer");
	}
}

public class MessageTest : Message
{
	public int id;
	
	public MessageTest (int id)
	{
		this.id = id;
		SendMessage("test");
	}	
}
