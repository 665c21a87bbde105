/*
 * Serializable chat entry holding text, category, speaker, sprite name, index and a callback flag.
 */
using System;

[Serializable]
public class Chat
{
    public string text;
    public ChatCategory category;
    public Speaker speaker;
    public string NPCSprite;
    public int index;
    public bool callbackType;

    public string Text
    {
        get
        {
            return text;
        }
    }

}
