/*
 * Serializable x and y pair for an icon ad position.
 */
using UnityEngine;

[System.Serializable]
public class IconAdPos  {
    
    public float x;
    
    public float y;
}
