/*
 * Holds one inspector reference to an Image for a UIInfoBase item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ItemImageInfo : UIInfoBase
{
    public Image _ItemImage = null ;

    #pragma warning restore CS0108
}
