using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A ScriptableObject data asset holding an icon, a title, text sections with links, and a layout
/// flag.
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
